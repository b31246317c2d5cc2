/*
 * Lets COM clients call a remote WCF service: each public method forwards its call over the
 * session channel kept in com. Set_Appserver must run first, because it builds that channel.
 * ProgramLogin then logs in and stores its input in g_data_in, which InicializaServer later
 * replays after rebuilding the channel. Most methods reshape COM variants such as DBNull and plain
 * objects into the object[] forms the service contract expects. They turn WCF failures into
 * COMException, and a few of them reconnect and retry once after a CommunicationException.
 */
using System;
using System.Runtime.InteropServices;
using KactusDiscovery;
using System.ServiceModel;

namespace Gateway
{
    /// <summary>
    /// COM clients bind to this interface through its fixed GUID. It is dual by default, so its
    /// slots follow the declaration order, and reordering or changing these members breaks clients
    /// compiled against it.
    /// </summary>
    [Guid("B4DA237C-8F6B-4594-9BC2-D8C9F732D583"), ComVisible(true)]
    public interface IAppServerGateway
    {
        /// <summary>
        /// Must be called before any other member, because every other call goes through the
        /// channel it creates.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);
        /// <summary>
        /// InicializaServer treats a return of 1 as a failed login. This method also returns 1 when
        /// the network fails or times out.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// DBNull is accepted as input and sent as a one-element array holding an empty string.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        /// <summary>
        /// Retries once after a reconnect when the channel fails. The Generic and procesar calls do
        /// not retry.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int procesar(object pDataIn, out object pDataOut, out string pStError);
    }

    /// <summary>
    /// AutoDual publishes a class interface holding every public member, including the
    /// Midas.IAppServer ones. Dispose releases the channel.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("AE7CB33F-0A9A-4431-B6E7-BB7DB2BE3E75"), ProgId("KNmIcpjtBD.KNmIcpjt"), ComVisible(true)]
    public class AppServerGateway : IAppServerGateway, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs, and is replaced with a new channel on every
        /// reconnect. Dispose casts it to IClientChannel to close it.
        /// </summary>
        private ServiceReference.IGatewayWcf com;
        /// <summary>
        /// Input of the most recent ProgramLogin call. InicializaServer sends it again, so it is
        /// null if no login was ever attempted.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Out targets for the replayed login in InicializaServer. g_Txterror becomes the
        /// COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port saved by Set_Appserver so that InicializaServer can rebuild the channel
        /// with the same endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Leaves com null. A forwarding call made before Set_Appserver fails inside its try, and
        /// the general catch reports it as a COMException that starts with the
        /// NullReferenceException type name.
        /// </summary>
        public AppServerGateway()
        {
        }

        /// <summary>
        /// Inactivity notice appended to the exception type name for timeouts and, in several
        /// methods, for communication failures. Some callers join the two with no separator and
        /// others with two spaces.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Rebuilds the channel and logs in again with the saved input. Example: after a dropped
        /// session, AS_GetParams catches CommunicationException and calls this method. The new
        /// channel is built from g_servidor and g_puerto, then ProgramLogin(g_data_in) runs. If it
        /// returns 0, the caller retries its own call on the new com.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            // ProgramLogin turns a network failure or timeout into a return of 1 with the message
            // in g_Txterror. A failed reconnect therefore reaches the next line instead of
            // throwing.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // This exception leaves the caller's catch block unchanged, so the caller skips
                // its retry.
                throw new System.Runtime.InteropServices.COMException(g_Txterror);

            }
        }

        public void Set_Appserver(string servidor, string puerto)
        {
            g_servidor = servidor;
            g_puerto = puerto;
            // Every later call uses this channel. The one it replaces is not referenced again by
            // this class.
            com = new ServiceWrapper<ServiceReference.IGatewayWcf>(servidor, puerto).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead. A
        /// healthy channel is closed gracefully.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                    return;
                }
                channel.Close();
            }
        }

        /// <summary>
        /// Forwards the provider update. Only a CommunicationException leads to a reconnect and a
        /// retry. Faults, timeouts and other errors become COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (data == null)
                {
                    // A null result becomes DBNull.Value, which COM interop hands to the client as
                    // a Null variant.
                    return DBNull.Value;
                }
                else
                {
                    return data;
                }
            }
            catch (FaultException Er)
            {
                // This catch must come before the CommunicationException one, because
                // FaultException derives from CommunicationException. Otherwise a fault reported
                // by the server would start a reconnect.
                throw new System.Runtime.InteropServices.COMException(Er.Message);
            }
            catch (CommunicationException ex)
            {
                // Exceptions thrown here or in the retry below are not caught by the sibling catch
                // clauses. They reach the COM client unwrapped.
                InicializaServer();
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (data == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return data;
                }
            }
            catch (TimeoutException timeProblem)
            {
                // Timeouts are not retried here. The type name is joined straight to the notice
                // with no separator.
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Shapes Params into the object[] the contract needs. Example: DBNull becomes "" and then
        /// {""}, 5 becomes {5}, and an existing array is passed as is. Both communication failures
        /// and timeouts reconnect and retry once.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            // A null CommandText is replaced with an empty string before the call.
            if (CommandText == null)
            {
                CommandText = "";
            }

            if (Params is DBNull)
            {
                Params = "";
            }

            object[] p;

            // Any value that is not already an array is wrapped in a one-element array, so the
            // service always receives at least one element.
            if (Params is object[] && !(Params is DBNull))
                p = (object[])Params;
            else
            {
                p = new object[1];
                p[0] = Params;
            }

            try
            {
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);
                // Params is reset to "" after the call, so the caller never sees the array the
                // service may have changed in p.
                Params = "";
                return data;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);

                Params = "";
                return data;

            }
            catch (TimeoutException timeProblem)
            {
                // This method also reconnects and retries after a timeout, which most other
                // methods here do not do.
                InicializaServer();
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref p, ref OwnerData);

                Params = "";
                return data;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data is cast outside the try. A value that is neither DBNull nor object[] throws
        /// InvalidCastException directly to the client, not as a COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {

            object[] p;

            if (!(Data is DBNull))
                p = (object[])Data;
            else
            {
                p = new object[1];
                // DBNull is sent as a one-element array holding an empty string.
                p[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (FaultException Er)
            {
                throw new System.Runtime.InteropServices.COMException(Er.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (TimeoutException timeProblem)
            {

                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Asks the service for its provider names. A CommunicationException leads to one reconnect
        /// and a retry, and other failures become COMException.
        /// </summary>
        public object AS_GetProviderNames()
        {

            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException Exc)
            {
                throw new System.Runtime.InteropServices.COMException(Exc.Message);
            }

            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeProblem)
            {

                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards the parameter request with OwnerData passed by reference both ways. It retries
        /// once after reconnecting on a CommunicationException.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Exc)
            {
                throw new System.Runtime.InteropServices.COMException(Exc.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeProblem)
            {

                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Forwards a row request with the same error handling as AS_GetParams: one reconnect and
        /// retry on a CommunicationException only.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Exc)
            {
                throw new System.Runtime.InteropServices.COMException(Exc.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeProblem)
            {

                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Never retries. Faults and communication failures are passed on with their own message
        /// only, without the type name.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {

            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Er)
            {
                throw new System.Runtime.InteropServices.COMException(Er.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Sends the login and returns the service's result code. Network failures and timeouts are
        /// reported through a return of 1 and p_txtError instead of an exception, which
        /// InicializaServer depends on.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so even an input that fails is what later reconnects
                // will replay.
                g_data_in = p_data_in;
                // A non-array input throws InvalidCastException here. The general catch turns it
                // into a COMException carrying only the message.
                object[] x = (object[])p_data_in;
                object[] y;
                int Retorno = com.ProgramLogin(x, out y, out p_txtError);
                p_data_out = y;

                return Retorno;

            }
            catch (FaultException Er)
            {
                throw new System.Runtime.InteropServices.COMException(Er.Message);
            }
            catch (CommunicationException CommEx)
            {
                // p_data_out gets a boxed 0 rather than an array, so callers should check the
                // return code before using it.
                p_data_out = 0;
                p_txtError = CommEx.Message;
                return 1;

            }
            catch (TimeoutException timeProblem)
            {
                p_data_out = 0;
                p_txtError = timeProblem.Message;
                return 1;
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);

            }
        }

        /// <summary>
        /// Sends a generic request. DBNull input becomes {""}, and any other value must already be
        /// an object[], because this cast runs outside the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] g;
            if (pDataIN is DBNull)
            {
                g = new object[1];
                g[0] = "";
            }
            else
            {
                g = (object[])pDataIN;
            }

            try
            {
                object[] pData_Out;

                int retorno = com.Generic(g, out pData_Out);
                pDataOUT = pData_Out;
                return retorno;
            }
            catch (FaultException Er)
            {
                throw new System.Runtime.InteropServices.COMException(Er.Message);
            }
            catch (CommunicationException CommEx)
            {
                // Not retried. Communication failures report only the type name and the inactivity
                // notice, and the original message is dropped.
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's current date and time. Every failure becomes a COMException whose
        /// parts are joined with two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the program code to the service and returns nothing. Failures are wrapped the same
        /// way as in BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException Er)
            {
                throw new System.Runtime.InteropServices.COMException(Er.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// The cast runs inside the try, so a non-array pArrPrograma is reported as a COMException
        /// that starts with the InvalidCastException type name.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] g, y;
                g = (object[])pArrPrograma;
                com.BuscarPathProgramaArreglo(g, pStParams, pStTipUsua, pStCodUsua, out y);
                pDataOUT = y;
            }
            catch (FaultException Ex)
            {
                throw new System.Runtime.InteropServices.COMException(Ex.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result for the array input. There is no retry on
        /// communication failures.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {

            try
            {
                object[] g;
                g = (object[])pDataIN;
                return com.GenerarRMT(g);
            }
            catch (FaultException Er)
            {
                throw new System.Runtime.InteropServices.COMException(Er.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the array input with no result. Its error handling matches GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] g;
                g = (object[])pDataIN;
                com.AsignaEmpresa(g);
            }
            catch (FaultException Er)
            {
                throw new System.Runtime.InteropServices.COMException(Er.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Forwards the request and passes back the output array, the error text and the return
        /// code.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] g, y;
                g = (object[])pDataIN;
                int Retorno = com.EjecutarSQL(g, out y, out pStError);
                pDataOUT = y;
                return Retorno;
            }
            catch (FaultException Er)
            {
                throw new System.Runtime.InteropServices.COMException(Er.Message);
            }
            catch (CommunicationException CommEx)
            {
                // Reconnects and runs the request a second time. If the first attempt reached the
                // server before the channel failed, the statement may execute twice.
                InicializaServer();
                object[] g, y;
                g = (object[])pDataIN;
                int Retorno = com.EjecutarSQL(g, out y, out pStError);
                pDataOUT = y;
                return Retorno;

            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Same data shape as EjecutarSQL, but with no retry. Communication failures become
        /// COMException straight away.
        /// </summary>
        public int procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] g, y;
                g = (object[])pDataIn;
                int Retorno = com.procesar(g, out y, out pStError);
                pDataOut = y;
                return Retorno;
            }
            catch (FaultException Er)
            {
                throw new System.Runtime.InteropServices.COMException(Er.Message);
            }
            catch (CommunicationException CommEx)
            {
                throw new System.Runtime.InteropServices.COMException(CommEx.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException timeProblem)
            {
                throw new System.Runtime.InteropServices.COMException(timeProblem.GetType().FullName + "  " + Message);

            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
    }
}
