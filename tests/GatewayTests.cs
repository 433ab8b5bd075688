/*
 * Runs xUnit tests of ServerGateway against an in-process GatewayService hosted over net.tcp on a
 * loopback port. xUnit builds a new instance for each test, so each test gets its own setup. The
 * constructor picks a free port, seeds a clients table, opens the host, points the gateway at it
 * and logs in as ana; Dispose closes the gateway, then the host. Assertions read both the
 * gateway's results and the service's public fields, because the host serves that same object.
 * DropConnection restarts the host on the same port to cut the gateway's open channel.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerClient;
using GatewayServer;
using Xunit;

namespace Tests
{
    public class GatewayTests : IDisposable
    {
        private readonly GatewayService service = new GatewayService(new Dictionary<string, string> { { "ana", "secret" } });
        private readonly ServerGateway gateway = new ServerGateway();
        private readonly int port;
        private ServiceHost host;
        private object ownerData;

        public GatewayTests()
        {
            // Binding to port 0 makes the system choose a free port; the listener is stopped after
            // reading it, so the host can bind that number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Seeded before the host opens; later tests expect exactly these two rows.
            service.Tables["clients"] = new List<object> { "Ana", "Luis" };
            host = GatewayService.Open(service, port);
            gateway.Set_Appserver("localhost", port.ToString());
            object user;
            string error;
            // Logs in once so that later calls run after a login; the result is not asserted here.
            gateway.ProgramLogin(new object[] { "ana", "secret" }, out user, out error);
        }

        public void Dispose()
        {
            gateway.Dispose();
            host.Close();
        }

        private object GetRecords(string provider)
        {
            int recsOut;
            object parameters = DBNull.Value;
            // A Count of -1 takes the service's whole-table branch, and CommandText is null here.
            return gateway.AS_GetRecords(provider, -1, out recsOut, 0, null, ref parameters, ref ownerData);
        }

        private void DropConnection()
        {
            // Closing the host breaks the gateway's session. Reopening with the same service
            // object on the same port keeps tables and users, so only the connection is lost.
            host.Close();
            host = GatewayService.Open(service, port);
        }

        [Fact]
        public void LogsIn()
        {
            object user;
            string error;
            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "secret" }, out user, out error));
            // The service answers with a one-element array holding the user name.
            Assert.Equal(new object[] { "ana" }, user);
            Assert.Equal(1, gateway.ProgramLogin(new object[] { "ana", "wrong" }, out user, out error));
            Assert.Equal("Wrong user or password", error);
        }

        [Fact]
        public void StoresAndReadsProviderData()
        {
            Midas.IAppServer dataSets = gateway;
            int errorCount, recsOut;
            object parameters = new object[] { "filter" };
            // The service returns null, but the test expects DBNull.Value back through the
            // gateway.
            Assert.Equal(DBNull.Value, dataSets.AS_ApplyUpdates("orders", new object[] { "o1", "o2" }, 0, out errorCount, ref ownerData));
            Assert.Equal(0, errorCount);
            // Names arrive as one comma-joined string such as "clients,orders", so Contains checks
            // a substring.
            Assert.Contains("orders", (string)dataSets.AS_GetProviderNames());
            Assert.Equal(new object[] { "o1", "o2" }, dataSets.AS_GetRecords("orders", -1, out recsOut, 0, "", ref parameters, ref ownerData));
            Assert.Equal(2, recsOut);
            // The parameters passed in as an array are expected to come back as an empty string.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ExecuteStoresParams()
        {
            object parameters = new object[] { "p1", 5 };
            gateway.AS_Execute("clients", "update", ref parameters, ref ownerData);
            // AS_Execute stores the parameters per provider, and AS_GetParams returns them for
            // "clients".
            Assert.Equal(new object[] { "p1", 5 }, gateway.AS_GetParams("clients", ref ownerData));
        }

        [Fact]
        public void DataAndRowRequests()
        {
            // DBNull sent as data is expected back as a one-element array holding "".
            Assert.Equal(new object[] { "" }, gateway.AS_DataRequest("clients", DBNull.Value));
            Assert.Equal("Ana", gateway.AS_RowRequest("clients", "Ana", 0, ref ownerData));
        }

        [Fact]
        public void GenericSendsDBNullAsEmptyString()
        {
            object dataOut;
            // The service returns the input length; DBNull becomes a one-element array, giving 1.
            Assert.Equal(1, gateway.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void ReadsServerDate()
        {
            // The window runs from one minute ago to now, read on the same machine as the
            // in-process service.
            Assert.InRange(gateway.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void HandsInputToServer()
        {
            gateway.ActualizarSalidas("P1");
            gateway.AsignaEmpresa(new object[] { "E1" });
            // GenerarRMT returns the array length: 2 here.
            Assert.Equal(2, gateway.GenerarRMT(new object[] { "a", "b" }));
            Assert.Equal(new[] { "P1" }, service.Salidas);
            Assert.Equal("E1", service.Empresa);
            Assert.Equal(new object[] { "a", "b" }, service.Rmts[0]);
        }

        [Fact]
        public void FindsProgramPaths()
        {
            object paths;
            gateway.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "", "", out paths);
            // The service prefixes the current directory, so only the endings are checked.
            Assert.Collection((object[])paths, p => Assert.EndsWith("P1.exe", (string)p), p => Assert.EndsWith("P2.exe", (string)p));
        }

        [Fact]
        public void RunsSql()
        {
            object dataOut;
            string error;
            Assert.Equal(0, gateway.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
        }

        [Fact]
        public void ServerFaultsBecomeComExceptions()
        {
            // The service's fault text, "Provider missing does not exist", is expected as the
            // COMException message.
            Assert.Contains("missing", Assert.Throws<COMException>(() => GetRecords("missing")).Message);
            Assert.Equal("Empty program code", Assert.Throws<COMException>(() => gateway.ActualizarSalidas("")).Message);
        }

        [Fact]
        public void LoginWithDBNullThrows()
        {
            object user;
            string error;
            // DBNull as login data is expected to end in a COMException.
            Assert.Throws<COMException>(() => gateway.ProgramLogin(DBNull.Value, out user, out error));
        }

        [Fact]
        public void GetRecordsReconnectsAndLogsInAgainAfterDroppedConnection()
        {
            DropConnection();
            // After the first drop, the gateway is expected to reconnect and still return the
            // seeded rows.
            Assert.Equal(new object[] { "Ana", "Luis" }, GetRecords("clients"));
            DropConnection();
            // Changing the password after a second drop makes the gateway's repeated login fail,
            // and that login error becomes the COMException message. This shows the retry logs in
            // again with the credentials from construction.
            service.Users["ana"] = "changed";
            Assert.Equal("Wrong user or password", Assert.Throws<COMException>(() => GetRecords("clients")).Message);
        }

        [Fact]
        public void GenericIsNotRetriedAfterDroppedConnection()
        {
            DropConnection();
            object dataOut;
            // Generic after a drop is expected to fail with a message containing this text rather
            // than be retried.
            Assert.Contains("El tiempo de inactividad", Assert.Throws<COMException>(() => gateway.Generic(new object[] { "x" }, out dataOut)).Message);
        }

        [Fact]
        public void LoginOnDroppedConnectionReturnsTransportError()
        {
            DropConnection();
            object user;
            string error;
            // Login over a dropped connection is expected to return 0 while the error holds a
            // non-empty message.
            Assert.Equal(0, gateway.ProgramLogin(new object[] { "ana", "secret" }, out user, out error));
            Assert.NotEmpty(error);
        }
    }
}
