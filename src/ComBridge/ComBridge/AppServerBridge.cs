/*
 * Exposes a WCF application-server client to COM callers. AppServerBridge implements the
 * COM-facing interfaces and forwards each call to the single channel field, turning COM values
 * such as DBNull and non-array variants into the object arrays the service contract expects.
 * Set_Appserver must run first, since it builds that channel from a host and port. ProgramLogin
 * records its input so that InicializaServer can later rebuild the channel and log in again.
 * Exceptions caught by a method's handlers are rethrown as COMException, and five of the AS_
 * methods reconnect and retry once after a CommunicationException.
 */
using System.Runtime.InteropServices;
using System;
using Midas;

using System.ServiceModel;
using ComBridge.ServiceReference;

namespace ComBridge
{
    /// <summary>
    /// Registered for COM under a fixed GUID and ProgId; AutoDual generates a class interface that
    /// exposes the public members to both early- and late-bound clients.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true),
    System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual),
    System.Runtime.InteropServices.Guid("8C1A16AA-3FE0-4D22-AB3D-DF0FD3F1172F"),
    System.Runtime.InteropServices.ProgId("KBpBeotoBD.KBpBeoto")]
    public class AppServerBridge : IAppServerBridge, IAppServer, IDisposable
    {        
        /// <summary>
        /// Proxy created by Set_Appserver and replaced on each reconnection. It is null until
        /// Set_Appserver runs, so a call made before that fails with NullReferenceException inside
        /// the try and reaches the caller as a COMException.
        /// </summary>
        private ServiceReference.IAppServerWcf channel;
        /// <summary>
        /// Fixed user-facing text placed after the exception type name when a call times out, and
        /// also on communication failures in Generic and the methods after it.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM activation through the ProgId needs a public parameterless constructor; no channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public AppServerBridge()
        {
        }

        /// <summary>
        /// Rebuilds the channel from the stored host and port and replays the stored login input on
        /// it. The contract declares SessionMode.Required, so each new channel opens a new session.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            // Calls the public ProgramLogin, which reassigns g_data_in to itself and writes the
            // service's output and error text into g_data_out and g_Txterror; a non-zero code
            // means the login failed.
            if (ProgramLogin( g_data_in, out  g_data_out, out g_Txterror) != 0)
            {
                // This COMException replaces whatever exception the calling method was handling.
                throw new COMException(g_Txterror);
            }
        }
       
 
        /// <summary>
        /// Sends a delta to the provider and returns the service's result; ErrorCount and OwnerData
        /// are filled by the service call.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;

            try
            {
                result = channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, so the COM caller receives a Null variant
                // instead of an empty one.
                if (result == null)
                {
                    return System.DBNull.Value;
                }
                return result;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so its handler has to come
                // first; only the fault text is passed on.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnects and logs in again but does not resend the delta, so the caller still
                // gets the error; if the re-login fails, InicializaServer's COMException is thrown
                // instead.
                InicializaServer();
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                // The type name and the fixed message are joined with two spaces here, whereas the
                // other AS_ methods join them directly.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
            
        }
        /// <summary>
        /// Fetches up to Count records from the provider after normalising the COM arguments: a
        /// null CommandText becomes empty, and Params is always sent as an object array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            object result;

            if (CommandText == null)
            {
                CommandText = "";
            }

            // A DBNull Params becomes an empty string, which the next step wraps, so the service
            // receives { "" } rather than a Null.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            

            Object [] param;
            // An object array is passed through as it is, and any other value is wrapped in a
            // one-element array; for example, 7 becomes { 7 }. A value-type array such as int[] is
            // not an object[], so it becomes the single element.
            if ((Params is Object[]) && (!(Params is System.DBNull)))
            {
                param = (object[])(Params);
            }
            else
            {
                param = new object[1];
                param[0] = Params;
            }
                
            try
            {
                result = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // The caller's Params is reset to an empty string, so values the service writes
                // back into param are not returned through it.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and retries once with the same arguments. The retry runs inside the
                // catch block, so a second failure leaves the method as the raw WCF exception, and
                // a failed re-login surfaces as InicializaServer's COMException.
                InicializaServer();
                result = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
 
        /// <summary>
        /// Sends a data request. Data must be an object array or DBNull, and DBNull is replaced by
        /// { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] udt;
            if (!(Data is System.DBNull))
            {
                // This cast runs before the try, so a non-array value escapes as
                // InvalidCastException rather than COMException; a null Data is not DBNull and is
                // sent as a null array.
                udt = (object[])(Data);
            }
            else
            {
                udt = new object[1];
                udt[0] = ""; 
            }

            try
            {
                return channel.AS_DataRequest(ProviderName, udt);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Uses the same reconnect-and-retry-once pattern as AS_GetRecords.
                InicializaServer();
                return channel.AS_DataRequest(ProviderName, udt);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's provider list unchanged and retries once after reconnecting, as in
        /// AS_GetRecords.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return channel.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
 
        /// <summary>
        /// OwnerData travels both ways through the service call; retries once after reconnecting on
        /// CommunicationException.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row and RequestType go to the service unchanged, with one reconnect and retry on
        /// CommunicationException.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
 
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // A communication failure here only becomes a COMException carrying its message;
                // no reconnection is attempted.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// Last login input, kept so InicializaServer can replay it on a new channel.
        /// </summary>
        object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror receive the output and error text of the login replayed by
        /// InicializaServer, which uses the error text in its exception.
        /// </summary>
        object g_data_out;
        string g_Txterror;
        /// <summary>
        /// Host and port from Set_Appserver, reused whenever the channel is rebuilt.
        /// </summary>
        string g_host;
        string g_port;
        /// <returns>0 Todo bien, otro valor Error</returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast, so the input is kept even if the cast or the call then
                // fails. A non-array input throws InvalidCastException, which the last handler
                // turns into a COMException with only its message.
                g_data_in = p_data_in;
                object[] Lo_datain = (object[])p_data_in;
                object[] Lo_dataout;

                // The service's code is returned as it is; per the doc comment, 0 means success,
                // and InicializaServer treats any other value as a failed login.
                int V_codi = channel.ProgramLogin(Lo_datain, out Lo_dataout, out p_txtError);
                p_data_out = Lo_dataout;

                return V_codi;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Both branches throw a COMException with the exception's message; no reconnection
                // is attempted here.
                if (((IClientChannel)channel).State != CommunicationState.Opened)
                {
                    throw new System.Runtime.InteropServices.COMException(ex.Message);
                }
                throw new COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.Message);
            }
        }

        /// <summary>
        /// Forwards pDataIN to the service's Generic operation and returns its integer code and
        /// output array.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] DataIN;

            // DBNull becomes { "" }; any other value is cast outside the try, so a non-array
            // escapes as InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                DataIN = new object[1];
                DataIN[0] = "";
            }
            else
            {
                DataIN = (object[])pDataIN;
            }

            try
            {
                object[] DataOUT;
                int v_Result = channel.Generic(DataIN, out DataOUT);
                pDataOUT = DataOUT;
                return v_Result;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // From this method on, nothing reconnects: a communication failure is reported as
                // the type name plus the fixed message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Retorna la hora del servidor
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            // Returns the service's DateTime. Here and in the methods below, each message is the
            // type name, two spaces, then the fixed message or the exception's text;
            // FaultException keeps only its own text.
            try
            {
                return channel.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Busca los datos del programa y asigna los PATH de las bases de datos de Kactus
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast is inside the try, so a non-array input reaches the caller as a
                // COMException naming InvalidCastException; pDataOUT is only set when the call
                // succeeds.
                object[] DataProg = (object[])pArrPrograma;
                object[] DataPath;
                channel.BuscarPathProgramaArreglo(DataProg, pStParams, pStTipUsua, pStCodUsua, out DataPath);
                pDataOUT = DataPath;
                return;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Casts the input to an object array inside the try and returns the service's integer
        /// result unchanged.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] DataIN = (object[])pDataIN;
                return channel.GenerarRMT(DataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends only the code string; the service returns nothing.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                channel.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Asigna una empresa
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] DataIN = (object[])pDataIN;
                channel.AsignaEmpresa(DataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        /// <summary>
        /// Ejecuta una consulta SQL.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Returns the service's result code; the output array and error text come straight
            // from the service's out parameters.
            try
            {
                object[] DataIN = (object[])pDataIN;
                object[] DataOUT;
                int result = channel.EjecutarSQL(DataIN, out DataOUT, out pStError);
                pDataOUT = DataOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <param name="pDataIn">Arreglo de argumentos</param>
        /// <param name="pDataOut">Arreglo de argumentos retornos</param>
        /// <param name="pStError">Mensaje de error, pasado como parámetro</param>
        public int CalBase(object pDataIn, out object pDataOut, out string pStError)
        {
            // Same shape as EjecutarSQL: the cast is inside the try, and the code, output array
            // and error text are passed through.
            try
            {
                object[] DataIN = (object[])pDataIn;
                object[] DataOUT;
                int result = channel.CalBase(DataIN, out DataOUT, out pStError);
                pDataOut = DataOUT;
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new System.Runtime.InteropServices.COMException(e.GetType().FullName + "  " + e.Message);
            }
        }


        /// <summary>
        /// Must be called before any other member. It stores the host and port for InicializaServer
        /// and sets the channel to a new proxy obtained from the discovery ServiceWrapper.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            channel = new KactusDiscovery.ServiceWrapper<ServiceReference.IAppServerWcf>(host, port).Channel;
        }
        private void OnChannelFaulted(object sender, EventArgs e)
        {
       
        }

        /// <summary>
        /// Close on a faulted WCF channel throws, so a faulted channel is aborted instead; any
        /// other state is closed normally.
        /// </summary>
        public void Dispose()
        {
            if (channel != null)
            {
                if (((IClientChannel)channel).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)channel).Abort();
                }
                else
                {
                    ((IClientChannel)channel).Close();
                }

            }
        }

    }
}
