// Plays the desktop client: Example.exe <host> <port> <user> <password>
using System;
using AppServerClient;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServerGateway gateway = new ServerGateway();
            // Set_Appserver takes the host and the port as two strings; with fewer than four
            // arguments, the first missing args index throws IndexOutOfRangeException.
            gateway.Set_Appserver(args[0], args[1]);
            object user;
            string error;
            int result = gateway.ProgramLogin(new object[] { args[2], args[3] }, out user, out error);
            Console.WriteLine("Login: " + result + " " + error);
            // The login result and error text are printed first. A result of 1 ends the run, and
            // any other value goes on to the data-set calls.
            if (result == 1)
                return;

            // The assignment compiles only because ServerGateway implements Midas.IAppServer, so
            // the calls below go through that interface.
            Midas.IAppServer dataSets = gateway;
            int errorCount, recsOut;
            // Both values are passed by ref below, so each call may replace them for the next.
            object ownerData = null, parameters = DBNull.Value;
            dataSets.AS_ApplyUpdates("clients", new object[] { "Ana", "Luis" }, 0, out errorCount, ref ownerData);
            Console.WriteLine("Providers: " + dataSets.AS_GetProviderNames());
            object rows = dataSets.AS_GetRecords("clients", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            // The cast assumes AS_GetRecords returns an object array; any other result throws
            // InvalidCastException here.
            Console.WriteLine("Rows: " + string.Join(", ", (object[])rows));
            Console.WriteLine("Server date: " + gateway.BuscarFechaServidor());
            gateway.Dispose();
        }
    }
}
