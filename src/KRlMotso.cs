/*
 * Exposes a session-based remote service to COM clients. Set_Appserver opens the channel and must
 * run before any other call. ProgramLogin sends the login array and keeps it so it can be sent
 * again later. Each other method casts its variant arguments to the array types of the service
 * contract, forwards the call over the shared channel field, and turns exceptions into
 * COMException so COM callers receive an error HRESULT. The AS_ methods implementing IAppServer,
 * except AS_Execute, and EjecutarSQL handle a dropped connection the same way: InicializaServer
 * rebuilds the channel from the stored server, service and login data, and the call is then
 * repeated once.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KRlMotsoBD.ServiceReference;
using Midas;
using KactusDiscovery;

namespace KRlMotsoBD
{
    /// <summary>
    /// AutoDual exposes the public methods through a dual interface, so both late-bound script
    /// callers and early-bound callers reach them. COM registration records the GUID and ProgId, so
    /// changing either one breaks clients that are already registered.
    /// </summary>
    [ComVisible(true)]
    [Guid("A11E67F8-E1D6-4857-85AC-7B5F1E0E661F")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KRlMotsoBD.KRlMotso")]
    public class KRlMotso : IRemoteBridge, IAppServer, IDisposable
    {
        /// <summary>
        /// Proxy for the session-required service contract. It is null until Set_Appserver runs and
        /// is replaced on each reconnect. The forwarding methods use it without a null check, so a
        /// call made before Set_Appserver ends in a COMException from the general handler.
        /// </summary>
        IKRlMotsoWCF com;

        /// <summary>
        /// Login array from the last ProgramLogin call, kept so InicializaServer can send it again.
        /// The next two fields only receive that replay's out values, and its error text is raised
        /// when the replay returns 1.
        /// </summary>
        object g_data_in;
        object g_data_out;
        string g_Txterror;

        /// <summary>
        /// Names from the last Set_Appserver call, kept so InicializaServer can open an identical
        /// channel after a communication failure.
        /// </summary>
        string g_servidor;
        string g_servicio;

        /// <summary>
        /// Appended to the exception type name when a timeout, and in some methods a communication
        /// failure, is reported. It says the inactivity time was exceeded and asks the user to log
        /// in again. Here it follows the type name with no separator, giving for example
        /// "System.TimeoutExceptionEl tiempo...".
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Forwards an update batch. On a communication failure it reconnects, logs in again and
        /// retries once. A second failure in the retry is not caught here and reaches COM unwrapped.
        /// A timeout is not retried, since the server may already have applied the batch.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object result;
            try
            {
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // Mapping null to DBNull.Value gives the COM caller a Null variant rather than an
                // Empty one.
                return result == null ? DBNull.Value : result;
            }
            catch (FaultException ex)
            {
                // A server fault passes on only its message, without the type-name prefix the
                // other handlers add.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // If the replayed login returns 1, InicializaServer throws its error text and the
                // batch is not sent again.
                InicializaServer();
                result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return result == null ? DBNull.Value : result;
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
        /// Normalises the COM arguments first: a null CommandText becomes an empty string and
        /// Params always becomes an object array. Unlike most other calls, a timeout here is
        /// retried after reconnecting, just like a dropped connection.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // A Null variant arrives as DBNull. It is replaced by an empty string, which then
            // falls into the wrapping branch below and is sent as new object[] { "" }.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] arrParams;
            // An object array passes through unchanged, and any scalar, for example 5, is wrapped
            // as new object[] { 5 }.
            if (Params is object[])
            {
                arrParams = (object[])Params;
            }
            else
            {
                arrParams = new object[1];
                arrParams[0] = Params;
            }
            object result;
            try
            {
                // The service may replace arrParams through ref, but that array is not copied
                // back. Params is set to an empty string instead, so the caller never receives
                // parameters returned by the server.
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException ex)
            {
                // A timeout is handled exactly like a dropped connection: reconnect, replay the
                // login, and repeat the read once.
                InicializaServer();
                result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParams, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrData;
            // Data must be Null or an object array. This cast runs before the try block, so an
            // InvalidCastException is not converted by the handlers below.
            if (!(Data is DBNull))
            {
                arrData = (object[])Data;
            }
            else
            {
                // Null becomes a one-element array holding an empty string, the same placeholder
                // Generic uses.
                arrData = new object[1];
                arrData[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, arrData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrData);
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

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData is passed straight through by ref, so values the service writes into
                // it reach the COM caller directly.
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

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded as is, without the DBNull or array normalisation that
                // AS_GetRecords and AS_DataRequest apply.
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
                // Unlike the other AS_ methods, a communication failure is not retried here. It is
                // reported with its message only, so the command is sent at most once per call.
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


        /// <summary>
        /// COM activation needs a public parameterless constructor. No channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KRlMotso()
        {

        }

        /// <summary>
        /// Rebuilds the channel and replays the stored login. A login result of 1 counts as failure
        /// and raises its error text. This method is called from inside catch blocks, so
        /// its exceptions replace the original one.
        /// </summary>
        private void InicializaServer()
        {
            // Passing the stored names back in leaves them unchanged, and it aborts the current
            // channel before the new one is built.
            Set_Appserver(g_servidor, g_servicio);
            // ProgramLogin turns a communication failure or timeout during the replay into a
            // return of 1. It therefore surfaces here as a COMException carrying that exception's
            // message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Crea la variable com para el uso del webservice
        /// </summary>
        public void Set_Appserver(string servidor, string servicio)
        {
            // The names are stored before the channel is built, so a later InicializaServer reuses
            // them even if building this channel fails.
            g_servidor = servidor;
            g_servicio = servicio;

            // The old channel is aborted rather than closed, so no close exchange is attempted on
            // a channel that may already be faulted.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            // The proxy comes from ServiceWrapper's Channel property. Both this method and Dispose
            // cast it to IClientChannel, so the returned object must implement that interface.
            com = new ServiceWrapper<IKRlMotsoWCF>(servidor, servicio).Channel;
        }


        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                // WCF throws when Close is called on a faulted channel, so a faulted channel is
                // aborted and any other state closes normally.
                if (channel.State == CommunicationState.Faulted)
                    channel.Abort();
                else
                    channel.Close();
            }
        }

        /// <summary>
        /// Método para realizar el login al programa c#
        /// </summary>
        /// <param name="p_data_in">arreglo con la inforamción para el inicio del programa c# </param>
        /// <param name="p_data_out">retorna la misma información enviada en el arreglo p_data_in </param>
        /// <param name="p_txtError">retorna algun mensaje de error si lo hubiera </param>
        /// <returns></returns>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is stored before the cast and the service call. A login that fails is
                // therefore still the one InicializaServer will replay.
                g_data_in = p_data_in;
                // p_data_in must be an object array; anything else throws InvalidCastException,
                // which the last handler turns into a COMException.
                object[] arrParamIn = (object[])p_data_in;
                object[] arrParamOut;
                int result = com.ProgramLogin(arrParamIn, out arrParamOut, out p_txtError);
                p_data_out = arrParamOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport failures and timeouts do not throw. The caller gets 1, the exception
                // text and p_data_out set to 0, and InicializaServer relies on that return of 1 to
                // detect a failed replay.
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (TimeoutException ex)
            {
                p_data_out = 0;
                p_txtError = ex.Message;
                return 1;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// Método para llamar los métodos genericos del webservice
        /// este metodo simplifica al desarollador al no llamar diferentes métodos genericos en c# desde VBscript
        /// solo los parametros cambian.
        /// </summary>
        /// <param name="pDataIN">arreglo con los parametros para enviar al programa c#</param>
        /// <param name="pDataOUT">Arreglo con el resultado de la ejecución del programa c#</param>
        /// <returns></returns>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arrParamIn;
            // A Null variant is sent as a one-element array holding an empty string. Any other
            // value must be an object array, and that cast runs outside the try block.
            if (pDataIN is DBNull)
            {
                arrParamIn = new object[1];
                arrParamIn[0] = "";
            }
            else
            {
                arrParamIn = (object[])pDataIN;
            }
            try
            {
                object[] arrParamOut;
                int result = com.Generic(arrParamIn, out arrParamOut);
                pDataOUT = arrParamOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No retry here: a communication failure is reported with the inactivity message,
                // just like a timeout.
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
        /// Método encargado de buscar la fecha actual del servidor, retorna un tipo Date (DateTime)
        /// </summary>
        /// <returns></returns>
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
                // From this method on, messages put two spaces between the exception type name and
                // the text, unlike the methods above.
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
        /// Metodo encargado de quitar la relación con más de 5 salidas del código del programa que entra por parametro
        /// </summary>
        /// <param name="pStCodProg"></param>
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // pStCodProg is forwarded unchanged, with no check for null or empty.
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

        /// <summary>
        /// Método encargado de buscar el path de un programa asociado a un menu especifico del programa ADV
        /// </summary>
        /// <param name="pArrPrograma">-> variable con los datos del programa</param>
        /// <param name="pStParams"></param>
        /// <param name="pStTipUsua"></param>
        /// <param name="pStCodUsua"></param>
        /// <param name="pDataOUT"></param>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // pArrPrograma must be an object array. The array the service returns is handed to
                // the caller unchanged.
                object[] arrParams = (object[])pArrPrograma;
                object[] arrParamOut;
                com.BuscarPathProgramaArreglo(arrParams, pStParams, pStTipUsua, pStCodUsua, out arrParamOut);
                pDataOUT = arrParamOut;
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
        /// Metodo encargado de generar las RMT y las respectivas historias para cada area asociada al empleado
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <returns></returns>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] arrParamIn = (object[])pDataIN;
                // The service's integer result is returned unchanged, and this wrapper does not
                // interpret it.
                return com.GenerarRMT(arrParamIn);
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
                // The cast is inside the try block, so a wrong argument type becomes a
                // COMException whose text starts with System.InvalidCastException.
                object[] arrParams = (object[])pDataIN;
                com.AsignaEmpresa(arrParams);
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
        /// Método encargado de ejecutar sentencias tipo DML desde VBscript
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <param name="pStError"></param>
        /// <returns></returns>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrParamIn = (object[])pDataIN;
                object[] arrParamOut;
                int result = com.EjecutarSQL(arrParamIn, out arrParamOut, out pStError);
                pDataOUT = arrParamOut;
                return result;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // After reconnecting, the input is cast again and the statement is sent a second
                // time. The out parameters come only from this second call.
                InicializaServer();
                object[] arrParamIn = (object[])pDataIN;
                object[] arrParamOut;
                int result = com.EjecutarSQL(arrParamIn, out arrParamOut, out pStError);
                pDataOUT = arrParamOut;
                return result;
            }
            catch (TimeoutException ex)
            {
                // A timeout is reported rather than retried, as in AS_ApplyUpdates.
                throw new COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
    }
}
