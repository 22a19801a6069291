/*
 * Exposes a COM-visible object that forwards its provider and business calls to a remote service
 * channel and turns every service error into a COMException. Set_Appserver must run first to build
 * the channel, and ProgramLogin runs next; its payload is kept so that InicializaServer can
 * rebuild the channel and log in again. Some methods repeat the call once after that reconnect,
 * some only reconnect, and the rest just report the error. FaultException text is passed on as it
 * stands, while other errors carry the exception type name plus their own message or the stored
 * inactivity message.
 */
namespace KSlGrselBD
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// AutoDual gives COM clients a dual interface covering the class's public methods, and the
    /// ProgId is the name COM clients create it by.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual), Guid("774232D8-4B00-4CA9-B36D-75BDC9995430"), ProgId("KSlGrselBD.KSlGrsel")]
    public class KSlGrsel : IKSlGrsel, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// This is appended after an exception type name when a timeout, or in some methods a
        /// communication error, is reported. The client then sees a notice that the session expired
        /// and that the user must log in again, instead of the channel's own text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// This is null until Set_Appserver runs. A call made before that fails with a null
        /// reference inside the try and surfaces as a COMException from the general handler.
        /// </summary>
        private ServiceReference.IKSlGrselWCF com = null;
        /// <summary>
        /// Holds the login payload that ProgramLogin saves and InicializaServer replays. It is
        /// stored before the cast, so whatever was passed last is what gets replayed.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receives the output of a replayed login. g_Txterror becomes the message of the
        /// COMException thrown when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// These endpoint values are kept so that InicializaServer can build a fresh channel from
        /// the same arguments.
        /// </summary>
        private string g_valueA;
        private string g_valueB;

        /// <summary>
        /// COM creation by ProgId needs a public parameterless constructor. No channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KSlGrsel()
        {

        }

        #region Metodos Auxiliares

        /// <summary>
        /// Builds a new channel from the stored endpoint values and logs in again with the saved
        /// payload, and throws when the login returns 1, as it does when refused or when it fails
        /// by communication error or timeout.
        /// </summary>
        private void InicializaServer()
        {            
            // The contract requires sessions, so the fresh channel starts a new server session,
            // and the login has to be repeated on it before any retried call.
            Set_Appserver(g_valueA, g_valueB);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string valueA, string valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // The old channel is aborted before it is replaced, since after a fault Close throws.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // Only the wrapper's Channel is kept. It is typed as the service contract and cast to
            // IClientChannel wherever Abort, Close or State are needed.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKSlGrselWCF>(valueA, valueB).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
         
        }

        /// <summary>
        /// Close ends the session gracefully but throws on a faulted channel, so a faulted channel
        /// is aborted instead.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion

        #region Metodos Implementados

        /// <summary>
        /// Tries the call once more after reconnecting on a communication error. If the retry fails,
        /// that exception leaves the handler and is not wrapped as a COMException here. On a
        /// timeout it reconnects but does not repeat the update, which the server may have applied.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must stay first.
            // Otherwise an error reported by the service would trigger a reconnect and a retry
            // instead of being passed to the client.
            try
            {
                Object TmpData;
                TmpData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (TmpData == null)
                {
                    // A null result is returned as DBNull.Value, which COM interop marshals as a
                    // Null variant rather than an empty one.
                    return DBNull.Value;
                }
                else
                {
                    return TmpData;
                }
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                // InicializaServer throws a COMException when the new login returns 1, so the
                // retry below runs only on a channel whose login did not return 1.
                InicializaServer();
                Object TmpData;
                TmpData = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (TmpData == null)
                {
                    return DBNull.Value;
                }
                else
                {
                    return TmpData;
                }
            }
            catch (System.TimeoutException TimeOut)
            {
                InicializaServer();
                // The type name and the inactivity message are joined with no separator here,
                // unlike the methods further down that put two spaces between them.
                throw new COMException(TimeOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        /// <summary>
        /// Retries once after reconnecting on a communication error and also on a timeout, which
        /// differs from the update path.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A DBNull Params becomes an empty string, and the next step wraps it, so the service
            // receives a one-element array holding "".
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] parametros;
            // The contract takes object[], so any non-array value is sent as a one-element array;
            // for example, 5 is sent as { 5 }.
            if (Params is object[])
            {
                parametros = (object[])Params;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = Params;
            }

            try
            {
                object TmpData;
                TmpData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                // The caller's Params is reset to an empty string, so values the service writes
                // back into parametros do not reach the caller. OwnerData, by contrast, flows back
                // by ref.
                Params = "";
                return TmpData;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object TmpData;
                TmpData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return TmpData;
            }
            catch (System.TimeoutException)
            {
                InicializaServer();
                object TmpData;
                TmpData = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return TmpData;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] parametros;
            // The cast runs before the try, so Data that is neither DBNull nor an array throws
            // InvalidCastException to the caller directly rather than as a COMException. DBNull is
            // sent as { "" }.
            if (!(Data is DBNull))
            {
                parametros = (object[])Data;
            }
            else
            {
                parametros = new object[1];
                parametros[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                // Repeated once after reconnecting. A timeout, in contrast, is only reported, with
                // no reconnect.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, parametros);
            }
            catch (System.TimeoutException TimeOut)
            {
                throw new COMException(TimeOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                // Follows the same pattern as AS_DataRequest: one reconnect and repeat on a
                // communication error, while timeouts are only reported.
                return com.AS_GetProviderNames();
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException TimeOut)
            {
                throw new COMException(TimeOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                // OwnerData is passed by ref on both attempts, so whatever the service returns in
                // it reaches the caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException TimeOut)
            {
                throw new COMException(TimeOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }

        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row and RequestType are passed through unchanged.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException TimeOut)
            {
                throw new COMException(TimeOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Nothing here reconnects or retries. A communication error is reported with its
                // own message and without the type name, and the channel is left as it is.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException CommException)
            {
                throw new COMException(CommException.Message);
            }
            catch (System.TimeoutException TimeOut)
            {
                throw new COMException(TimeOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion
        #region Metodos Propios de la Solucion
        /// <summary>
        /// Stores the payload before the call so later reconnects can repeat the login. On a
        /// communication error or timeout it returns 1 with the error text, as a refused login
        /// does, and does not throw.
        /// </summary>
        public int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError)
        {
            
            try
            {
                g_data_in = p_data_in;
                // A non-array payload throws InvalidCastException here, and the general handler
                // reports it with its message only. g_data_in already holds that payload, so a
                // later reconnect would hit the same cast.
                object[] parametros = (object[])p_data_in;
                Object[] parametrosSalida;
                int retorno = com.ProgramLogin(parametros, out parametrosSalida, out p_txtError);
                p_data_out = parametrosSalida; 
                return retorno;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException CommException)
            {
                // Gets a boxed 0 instead of an array, so callers must check the return code before
                // reading the output.
                p_data_out = 0;
                p_txtError = CommException.Message;
                return 1;
            }
            catch (System.TimeoutException TimeOut)
            {
                p_data_out = 0;
                p_txtError = TimeOut.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] parametros;
            // DBNull is sent as { "" }. Any other non-array value fails the cast before the try
            // and reaches the caller without being wrapped.
            if (pDataIN is DBNull)
            {
                parametros = new object[1];
                parametros[0] = "";
            }
            else
            {
                parametros = (object[])pDataIN;
            }
            try
            {
                Object[] parametrosSalida;
                int retorno = com.Generic(parametros, out parametrosSalida);
                pDataOUT = parametrosSalida;
                return retorno;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException CommException)
            {
                // Nothing here reconnects. A communication error is reported as its type name
                // followed by the inactivity message, with no separator.
                throw new COMException(CommException.GetType().FullName + Message);
            }
            catch (System.TimeoutException TimeOut)
            {
                throw new COMException(TimeOut.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the service's date as given. Errors in this and the following methods
                // join the type name and the message with two spaces.
                return com.BuscarFechaServidor();
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException CommException)
            {
                throw new COMException(CommException.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeOut)
            {
                throw new COMException(TimeOut.GetType().FullName + "  " + Message);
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
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException CommException)
            {
                throw new COMException(CommException.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeOut)
            {
                throw new COMException(TimeOut.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT)
        {
            try
            {
                // Only the program array is cast; the three strings pass through unchanged, and
                // the output array is handed back boxed as an object.
                object[] parametros = (object[])pArrPrograma;
                Object[] parametrosSalida;
                com.BuscarPathProgramaArreglo(parametros, pStParams, pStTipUsua, pStCodUsua, out parametrosSalida);
                pDataOUT = parametrosSalida;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException CommException)
            {
                throw new COMException(CommException.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeOut)
            {
                throw new COMException(TimeOut.GetType().FullName + "  " + Message);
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

                // The cast sits inside the try here, so a non-array payload becomes a COMException
                // whose text starts with the InvalidCastException type name.
                object[] parametros = (object[])pDataIN;
                return com.GenerarRMT(parametros);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException CommException)
            {
                throw new COMException(CommException.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeOut)
            {
                throw new COMException(TimeOut.GetType().FullName + "  " + Message);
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
                // The service returns nothing, so a completed call is the only sign of success,
                // and any failure arrives as a COMException.
                object[] parametros = (object[])pDataIN;
                com.AsignaEmpresa(parametros);
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException CommException)
            {
                throw new COMException(CommException.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException TimeOut)
            {
                throw new COMException(TimeOut.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Retries once after reconnecting on a communication error. pDataIN is cast again for each
        /// attempt. On a timeout it reconnects but does not repeat the statement, which the server
        /// may have executed.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            // Declared outside the try so that the communication-error handler can assign it again
            // for the retry.
            object[] parametros;
            try
            {
                parametros = (object[])pDataIN;
                Object[] parametrosSalida;
                int retorno = com.EjecutarSQL(parametros, out parametrosSalida, out pStError);
                pDataOUT = parametrosSalida;
                return retorno;
            }
            catch (FaultException Fault)
            {
                throw new COMException(Fault.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                parametros = (object[])pDataIN;
                Object[] parametrosSalida;
                // A FaultException or another communication error raised by this retry is not
                // caught here and leaves the method unwrapped.
                int retorno = com.EjecutarSQL(parametros, out parametrosSalida, out pStError);
                pDataOUT = parametrosSalida;
                return retorno;
            }
            catch (System.TimeoutException TimeOut)
            {
                InicializaServer();
                // The inactivity message reaches the client only after InicializaServer returns.
                // If that login returns 1, its own COMException carrying the login error text is
                // thrown instead.
                throw new COMException(TimeOut.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion
    }
}
