/*
 * Exposes a session-based WCF application server to COM clients by forwarding each call to the
 * channel held in `com`. Set_Appserver has to run first to build that channel from a host and a
 * port. ProgramLogin keeps its input so that InicializaServer can rebuild the channel and log in
 * again after a connection failure. Service faults and other exceptions come back as COMException;
 * depending on the method, a connection loss or timeout either reconnects and repeats the call or
 * is only reported. COM-side DBNull or single values are turned into object arrays before the
 * contract is called, and Dispose closes or aborts the channel.
 */
using System;
using Midas;
using System.Runtime.InteropServices;
using ClientGateway.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace ClientGateway
{
    /// <summary>
    /// COM registration: the Guid and ProgId identify the class to COM clients, and AutoDual gives
    /// them both early-bound and late-bound access to the public members.
    /// </summary>
    [ComVisible(true)]   
    [Guid("070098f1-f8d1-46c6-aa93-8786bacf59a9")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KBpMafnvBD.KBpMafnv")] 
    public class AppServerProxy: IAppServerProxy, IAppServer, IDisposable
    {


        //Constructor de la Clase
        public AppServerProxy()
        {
        }

        /// <summary>
        /// Channel to the WCF service, replaced by Set_Appserver on each reconnect; until
        /// Set_Appserver runs it is null, so any call ends in the generic catch as a COMException
        /// wrapping a NullReferenceException.
        /// </summary>
        private IAppServerWcf com;

        /// <summary>
        /// Login input saved by ProgramLogin and replayed by InicializaServer, so every reconnect
        /// logs in with the same data as the last explicit login.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive the outputs of the replayed login; only g_Txterror is read, to build
        /// the exception when that login returns 1.
        /// </summary>
        private object g_data_out;
        private String g_Txterror;

        /// <summary>
        /// Endpoint kept so InicializaServer can rebuild the channel to the same host and port.
        /// </summary>
        private String g_host;
        private String g_port;

        /// <summary>
        /// Fixed Spanish text used instead of the exception's own message in several timeout and
        /// connection-loss reports, appended directly after the exception type name.
        /// </summary>
        private String Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // A CommunicationException or TimeoutException triggers one reconnect and a new login,
            // but no retry, because the server may already have applied the delta; the failure is
            // then reported as a COMException. A failure during the reconnect is not caught here
            // and reaches the caller as a raw exception.
            try
            {
                object returnObject = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result from the service is turned into DBNull.Value, so COM callers
                // receive a Null variant rather than an empty reference.
                if (returnObject == null)
                {
                    return DBNull.Value;
                }
                return returnObject;
            }
            catch (FaultException ex)
            {
                // FaultException is caught before CommunicationException because it derives from
                // it; with the order reversed, service-side faults would trigger a reconnect.
                // TimeoutException does not derive from CommunicationException, so it needs its
                // own catch.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                // Type name and message are joined with no separator, so the text reads as the
                // full type name immediately followed by the message.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes CommandText and Params, then calls the service. On a connection loss or
        /// timeout it reconnects and repeats the call once. An exception from that second call or
        /// from the relogin is not caught by the sibling catches and reaches the caller unwrapped.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            // Params normalization, for example: DBNull becomes "" and is then wrapped as {""}; a
            // single value 5 becomes {5}; an object[] is passed through unchanged.
            if (Params is DBNull)
            {
                Params = "";
            }
            object[] data;
            if (Params is object[])
            {
                data = (object[])Params;
            }
            else
            {
                data = new object[1] { Params };
            }
            try
            {
                object returnObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                // The caller always gets "" back in Params; the array returned by reference in
                // data is not copied back to it.
                Params = "";
                return returnObject;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                // The call is repeated with the same data array on the new channel, after
                // InicializaServer has logged in again.
                object returnObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return returnObject;
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                object returnObject = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                Params = "";
                return returnObject;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// DBNull becomes {""}; any other value is cast to object[], so a non-array value raises
        /// InvalidCastException inside the try and is reported through the generic catch. objData
        /// is declared outside the try so the reconnect branch can reuse it.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] objData = null;
            try
            {
                if (!(Data is DBNull))
                {
                    objData = (object[])Data;
                }
                else
                {
                    objData = new object[1] { "" };
                }
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Only a connection loss is retried here; an exception from the retry escapes
                // unwrapped.
                this.InicializaServer();
                return com.AS_DataRequest(ProviderName, objData);
            }
            catch (TimeoutException ex)
            {
                // A timeout is not retried; the caller gets the type name plus the fixed
                // inactivity text instead of the exception's own message.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);               
            }
        }

        /// <summary>
        /// Same pattern as AS_DataRequest: a connection loss reconnects and repeats the call once,
        /// and a timeout is only reported.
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
                this.InicializaServer();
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
        /// OwnerData is passed by reference straight through, and the retry after a reconnect
        /// reuses whatever value it holds at that point.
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
                this.InicializaServer();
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
        /// Row is forwarded as is, with no DBNull or array conversion, unlike AS_DataRequest.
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
                this.InicializaServer();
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
        /// No reconnect or retry here, and a connection loss is reported with its own message only,
        /// without the type name.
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


        /// <summary>
        /// Saves the login input before calling the service, so a later reconnect can replay it
        /// even if this login fails. A non-array input fails the cast inside the try and becomes a
        /// COMException. The service's return value is passed through unchanged; InicializaServer
        /// treats 1 as a failed login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                this.g_data_in = p_data_in;                
                object[] aux_p_data_out;
                var value = com.ProgramLogin((object[])p_data_in, out aux_p_data_out, out p_txtError);                
                p_data_out = aux_p_data_out;
                return value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // On connection loss or timeout, the failure code 1 is returned instead of throwing,
                // with p_data_out set to 0 and the exception text placed in p_txtError.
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
        /// Input normalization runs outside the try, so a non-array, non-DBNull input raises
        /// InvalidCastException directly to the caller rather than a COMException. Connection loss
        /// and timeout are both reported with the fixed text and are not retried.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objData;
            
            if (pDataIN is DBNull)
            {
                objData = new object[1] { "" };
            }
            else
            {
                objData = (object[])pDataIN;
            }

            try
            {
                object[] aux_pDataOut;
                var value = com.Generic(objData, out aux_pDataOut);
                // The typed out array is copied into the untyped COM out parameter.
                pDataOUT = aux_pDataOut;
                return value;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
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
        /// Returns the date reported by the server; the error messages here separate the type name
        /// from the text with two spaces.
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

        /// <summary>
        /// No result and no retry; any failure is reported as a COMException.
        /// </summary>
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

        /// <summary>
        /// The cast of pArrPrograma is inside the try, so a wrong input type is reported as a
        /// COMException; the output array is copied into the COM out parameter.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] auxpDataOUT;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out auxpDataOUT);
                pDataOUT = auxpDataOUT;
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
        /// Returns the service's integer result unchanged; the cast of pDataIN to object[] happens
        /// inside the try.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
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
        /// Same single-attempt pattern as GenerarRMT, with no result.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                com.AsignaEmpresa((object[])pDataIN);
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
        /// Both a connection loss and a timeout trigger a reconnect and one repeat of the call.
        /// Exceptions from that repeat or from the relogin escape unwrapped. pStError is whatever
        /// the service returns on the successful attempt.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] auxpDataOUT;
                var value = com.EjecutarSQL((object[])pDataIN, out auxpDataOUT, out pStError);
                pDataOUT = auxpDataOUT;
                return value;                
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                this.InicializaServer();
                object[] auxpDataOUT;
                var value = com.EjecutarSQL((object[])pDataIN, out auxpDataOUT, out pStError);
                pDataOUT = auxpDataOUT;
                return value;
            }
            catch (TimeoutException ex)
            {
                this.InicializaServer();
                object[] auxpDataOUT;
                var value = com.EjecutarSQL((object[])pDataIN, out auxpDataOUT, out pStError);
                pDataOUT = auxpDataOUT;
                return value;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Host and port are stored before the channel is built, so InicializaServer can later
        /// reuse them.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_host = valueA;
            g_port = valueB;
            // The old channel is aborted before it is replaced, so its connection is released.
            if (com != null)
            {
                ((IClientChannel)com).Abort();
            }
            com = new ServiceWrapper<IAppServerWcf>(valueA, valueB).Channel;
        }

        /// <summary>
        /// The channel has to be rebuilt before the login is replayed. The contract requires
        /// sessions, so the new channel starts a fresh session, and the login must be repeated on
        /// it before the caller's operation is retried. A login result of 1 is raised as a
        /// COMException carrying the server's error text.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(this.g_host,this.g_port);
            var value=this.ProgramLogin(this.g_data_in, out this.g_data_out, out this.g_Txterror);
            if (value == 1)
            {    
                throw new COMException(this.g_Txterror);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel is aborted because Close on a faulted WCF channel throws; otherwise it
        /// is closed normally, letting pending work finish.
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
    }
}
