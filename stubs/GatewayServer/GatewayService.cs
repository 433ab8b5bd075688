// Plain stand-in for the application server, not the real back end: it keeps its data in memory
// and computes each answer from what the calls send, so that the gateway can run over net.tcp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using AppServerClient.ServiceReference;
using KactusDiscovery;

namespace GatewayServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class GatewayService : IGatewayService
    {
        public readonly Dictionary<string, string> Users;
        public readonly Dictionary<string, List<object>> Tables = new Dictionary<string, List<object>>();
        public readonly Dictionary<string, object> Params = new Dictionary<string, object>();
        public readonly List<string> Salidas = new List<string>();
        public readonly List<object[]> Rmts = new List<object[]>();
        public readonly List<string> Statements = new List<string>();
        public object Empresa;

        public GatewayService(Dictionary<string, string> users)
        {
            Users = users;
        }

        /// <summary>
        /// Opens a host for the service on net.tcp://127.0.0.1:{port}/, loopback only.
        /// </summary>
        public static ServiceHost Open(GatewayService service, int port)
        {
            ServiceHost host = new ServiceHost(service);
            KnownTypes.Apply(host.AddServiceEndpoint(typeof(IGatewayService), new NetTcpBinding(SecurityMode.None),
                "net.tcp://127.0.0.1:" + port + "/"));
            host.Open();
            return host;
        }

        private List<object> Table(string ProviderName)
        {
            List<object> rows;
            if (!Tables.TryGetValue(ProviderName, out rows))
                throw new FaultException("Provider " + ProviderName + " does not exist");
            return rows;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            if (!Tables.ContainsKey(ProviderName))
                Tables[ProviderName] = new List<object>();
            Tables[ProviderName].AddRange((object[])Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            List<object> rows = Table(ProviderName);
            object[] records = (Count == -1 ? rows : rows.Take(Count)).ToArray();
            RecsOut = records.Length;
            return records;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Table(ProviderName);
            return Data;
        }

        // The contract gives this operation no known type for an array, so the names go as one string.
        public object AS_GetProviderNames()
        {
            return string.Join(",", Tables.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Table(ProviderName);
            object stored;
            Params.TryGetValue(ProviderName, out stored);
            return stored;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Table(ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Table(ProviderName);
            this.Params[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string password;
            if (Users.TryGetValue((string)pDataIN[0], out password) && password == (string)pDataIN[1])
            {
                pDataOUT = new object[] { pDataIN[0] };
                pStError = "";
                return 0;
            }
            pDataOUT = null;
            pStError = "Wrong user or password";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("Empty program code");
            Salidas.Add(pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(code => (object)Path.Combine(Environment.CurrentDirectory, code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Rmts.Add(pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string statement = (string)pDataIN[0];
            if (string.IsNullOrEmpty(statement))
            {
                pDataOUT = null;
                pStError = "Empty SQL statement";
                return 1;
            }
            Statements.Add(statement);
            pDataOUT = new object[] { statement };
            pStError = "";
            return 0;
        }
    }
}
