/*
 * Exposes a WCF gateway service to COM callers. Each public method forwards its arguments over a
 * session channel and turns service errors into COMException. Set_Appserver must run first, since
 * every other call goes through the channel it creates. ProgramLogin should run next, because it
 * saves the login data that InicializaServer replays. On a dropped connection or timeout, some
 * methods rebuild the channel, log in again with the saved host, port and login data, and repeat
 * the call once; the others only wrap the error. Several methods turn DBNull input into a
 * one-element array holding an empty string before sending it.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using KactusDiscovery;

namespace AppServerClient
{
    /// <summary>
    /// COM-visible contract with a fixed Guid, so COM clients bind to the same interface identity.
    /// Changing the Guid or the member order changes what those clients see.
    /// </summary>
    [ComVisible(true)]
    [Guid("39A8B87A-85B8-4AAB-9524-FFD26FD658AC")]
    public interface IServerGateway
    {
        /// <summary>
        /// Must be called before any other member; it stores host and port for later reconnects and
        /// replaces the channel.
        /// </summary>
        void Set_Appserver(string host, string port);
        /// <summary>
        /// InicializaServer treats a result of 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(String pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out Object pDataOUT);
        int GenerarRMT(Object pDataIN);
        void AsignaEmpresa(Object pDataIN);
        int EjecutarSQL(Object pDataIN, out Object pDataOUT, out String pStError);
    }

    /// <summary>
    /// The ProgId lets late-bound COM clients create this class by name, and AutoDual exposes its
    /// public members, including the AS_ methods, through a dual class interface.
    /// </summary>
    [ComVisible(true)]
    [Guid("FA3D7B30-4D66-45FE-B4A7-FE0D27191CE8")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmGtcotBD.KNmGtcot")]
    public class ServerGateway : IServerGateway, IDisposable, Midas.IAppServer
    {
        /// <summary>
        /// Null until Set_Appserver runs, and replaced on each reconnect. A call made while it is
        /// null raises NullReferenceException, which the general catch wraps in a COMException.
        /// </summary>
        private ServiceReference.IGatewayService com;

        /// <summary>
        /// Login input saved by ProgramLogin, so InicializaServer can log in again with the same
        /// data after a reconnect.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Receives the error text of the replayed login and becomes the message of the
        /// COMException when that replay returns 1.
        /// </summary>
        private string g_Txterror;
        private string g_host;
        private string g_port;
        /// <summary>
        /// Fixed text appended after the exception type name when a timeout or dropped connection
        /// is reported instead of retried.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        public ServerGateway()
        {
        }

        /// <summary>
        /// Rebuilds the channel and replays the last login, so a retried call runs in a fresh
        /// session. Only a result of 1 counts as failure. ProgramLogin returns 0 when the replay
        /// itself hits a communication error or timeout, so the retry still runs. Any exception
        /// from a retry reaches the caller as thrown, not wrapped, because it is raised inside a
        /// catch block.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // InicializaServer also calls this with the saved host and port to get a new channel.
            com = new ServiceWrapper<ServiceReference.IGatewayService>(host, port).Channel;
        }

        /// <summary>
        /// Retries once after reconnecting, on both communication errors and timeouts.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must come first.
            // Otherwise a fault reported by the service would trigger a reconnect and a repeated
            // update instead of reaching the caller.
            try
            {
                object data_out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result becomes DBNull.Value, which COM callers receive as a Null variant
                // rather than an Empty one.
                return (data_out == null ? DBNull.Value : data_out);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object data_out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (data_out == null ? DBNull.Value : data_out);
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object data_out = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return (data_out == null ? DBNull.Value : data_out);
            }
            catch(Exception ex)
            {
                // The full type name is prefixed with no separator, e.g.
                // System.InvalidCastException followed directly by its message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null) CommandText = "";
            // Params is normalized to the object[] the contract takes: DBNull becomes new object[]
            // { "" }, an existing array is passed as is, and any other value, for example 5, is
            // wrapped as new object[] { 5 }.
            if (Params is DBNull) Params = "";
            object[] param = (Params is object[]) ? (object[])Params : new object[1]{Params};
            try
            {
                object data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // The caller's Params is reset to an empty string; values the service writes back
                // into param are not returned.
                Params = "";
                return data_out;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return data_out;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object data_out = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return data_out;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            // This cast runs before the try block, so a Data value that is neither DBNull nor an
            // object[] raises InvalidCastException unwrapped.
            object[] param = (!(Data is DBNull)) ? (object[])Data : new object[1] { "" };

            try
            {
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                // Only a dropped connection is retried here.
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (TimeoutException ex)
            {
                // Timeouts are not retried; the caller gets the exception type name followed by
                // Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Like AS_DataRequest, retries only after a dropped connection and reports timeouts with
        /// Message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Retries only after a dropped connection; OwnerData is passed through by reference in
        /// both attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same retry rule as AS_GetParams: reconnect on communication errors, report timeouts with
        /// Message.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// Never retries. A communication error is wrapped with its own message, so a failed
        /// execute is not repeated in a new session.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
       
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call, even if the login then fails, so InicializaServer replays
                // the most recent login input.
                g_data_in = p_data_in;

                // A non-array input throws InvalidCastException, which the last catch wraps using
                // only its message.
                object[] parameters = (object[])p_data_in;

                object[] outparameters;
                int result = com.ProgramLogin(parameters, out outparameters, out p_txtError);
                p_data_out = outparameters;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication errors and timeouts do not throw. The caller gets 0, a boxed 0 as
                // output and the exception text, and InicializaServer, which checks only for 1,
                // goes on as if the login worked.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parameters;
            // A DBNull input is sent as a one-element array holding an empty string. This
            // conversion is outside the try, so a non-array input raises InvalidCastException
            // unwrapped.
            if (pDataIN is DBNull)
            {
                parameters = new object[1];
                parameters[0] = "";
            }
            else
                parameters = (object[])pDataIN;

            try
            {
                object[] outparameters;
                int result = com.Generic(parameters, out outparameters);
                pDataOUT = outparameters;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No retry: lost connections and timeouts both surface as the exception type name
                // plus Message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        
        /// <summary>
        /// This method and the four after it never reconnect. They separate the type name from the
        /// text with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object[]; otherwise the cast fails and is reported
                // through the last catch.
                object[] parameters = (object[])pArrPrograma;
                object[] outparameters;
                com.BuscarPathProgramaArreglo(parameters, pStParams, pStTipUsua, pStCodUsua, out outparameters);
                pDataOUT = outparameters;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The cast is inside the try, so a non-array input is wrapped by the last catch
                // with its type name.
                object[] parameters = (object[])pDataIN;
                return com.GenerarRMT(parameters);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // Same input rule as GenerarRMT: a non-array value ends in the general catch.
                object[] parameters = (object[])pDataIN;
                com.AsignaEmpresa(parameters);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after reconnecting, on communication errors and timeouts. The input is cast
        /// again in each retry because locals declared in the try block are not in scope in the
        /// catch blocks.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] parameters = (object[])pDataIN;
                object[] outparameters;
                int result = com.EjecutarSQL(parameters, out outparameters, out pStError);
                pDataOUT = outparameters;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object[] parameters = (object[])pDataIN;
                object[] outparameters;
                // pDataOUT and pStError are assigned by this second call, since out parameters
                // must be set on every path that returns.
                int result = com.EjecutarSQL(parameters, out outparameters, out pStError);
                pDataOUT = outparameters;
                return result;
            }
            catch (TimeoutException ex)
            {
                InicializaServer();
                object[] parameters = (object[])pDataIN;
                object[] outparameters;
                int result = com.EjecutarSQL(parameters, out outparameters, out pStError);
                pDataOUT = outparameters;
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
                
        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted channel throws. com is cast to
        /// IClientChannel, which WCF channel proxies implement.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }
    }
}
