/*
 * Exposes a COM automation object that forwards each call to a session-based WCF service, turning
 * service errors into COMException for the COM caller. Set_Appserver must run first to build the
 * channel from a host and port, then ProgramLogin. Both keep their inputs so that InicializaServer
 * can rebuild the channel and replay the login after a communication error. The IAppServer
 * data-provider calls, except AS_Execute, and EjecutarSQL then resend the request once on the new
 * channel; the other calls only rethrow. Variant-style arguments arrive as object and are cast to
 * object[] before sending, and some calls first map DBNull to a one-element array holding an empty
 * string.
 */
namespace KNmEtsenBD
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using Midas;
    using System.ServiceModel.Channels;
    using System.Runtime.InteropServices;
    using KactusDiscovery;
   



    #region Necesario para el appserver
    /// <summary>
    /// Interfaz para los métodos a exponer por la DLL como un automation
    /// </summary>
    [ComVisible(true)]
    [Guid("D3CEABF9-0396-4450-9DBC-E31A0411FDFB")]
    public interface IKNmEtsen
    {

        //NmEtsen
        void Set_Appserver(string host, string port);
        /// <summary>
        /// With no InterfaceType attribute the interface is exposed to COM as dual, so clients bind
        /// by this GUID and by member order; reordering or inserting members changes the layout
        /// that existing clients use.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out System.String p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(System.String pStCodProg);
        void BuscarPathProgramaArreglo(System.Object pArrPrograma, System.String pStParams, System.String pStTipUsua, System.String pStCodUsua, out System.Object pDataOUT);
        int GenerarRMT(System.Object pDataIN);
        void AsignaEmpresa(System.Object pDataIN);
        int EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT, out System.String pStError);
    }
    /// <summary>
    /// Descrpción de la clase para manejar las variable de Appserver
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("E5577300-190A-43BD-A394-60894FB7F867")]
    [ProgId("KNmEtsenBD.KNmEtsen")]
    public class KNmEtsen : IKNmEtsen, IAppServer, IDisposable
    {
        /// <summary>
        /// Fixed text appended to the exception type name for timeouts, and for communication
        /// errors in the methods that do not reconnect.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM creation needs a public parameterless constructor. No channel exists until
        /// Set_Appserver is called, so an earlier call fails with a NullReferenceException, which
        /// the catch-all blocks rewrap as COMException.
        /// </summary>
        public KNmEtsen()
        {
 
          
        }
      
        /// <summary>
        /// Every call goes through this one channel, and Set_Appserver replaces it, including when
        /// InicializaServer reconnects. The contract requires a session, so a new channel starts a
        /// new session, and InicializaServer logs in again on it.
        /// </summary>
        ServiceReference.IKNmEtsenWCF com;

        /// <summary>
        /// Last input passed to ProgramLogin, kept so the login can be replayed on reconnect; null
        /// if ProgramLogin has never been called.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These only receive the outputs of the replayed login; g_Txterror becomes the
        /// COMException text when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Host and port from the last Set_Appserver call, reused by InicializaServer.
        /// </summary>
        private string g_host;
        private string g_port;
        /// <summary>
        /// Reconnects by rebuilding the channel and logging in again with the saved input. Only a
        /// result of 1 counts as failure. ProgramLogin itself returns 0 on communication or timeout
        /// errors, so those pass this check, and the caller's resend then runs on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

         
        /// <summary>
        /// The values are kept so that InicializaServer can rebuild the channel later. Each call
        /// replaces com with a new channel and closes the old one, or aborts it where Close fails,
        /// as it does on a faulted or dropped channel.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;

            // The wrapper is built before the old channel is touched, so if its construction
            // throws, com still holds the previous channel.
            ServiceWrapper<ServiceReference.IKNmEtsenWCF> builder = new ServiceWrapper<ServiceReference.IKNmEtsenWCF>(host, port);
            if (com != null)
            {
                try
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
                catch (Exception)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();
                }
            }
            com = builder.Channel;


        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
      
       
        /// <summary>
        /// Close throws on a faulted channel, so a faulted one is aborted instead. When
        /// Set_Appserver was never called there is nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                {
                    ((System.ServiceModel.IClientChannel)com).Abort();

                }
                else
                {
                    ((System.ServiceModel.IClientChannel)com).Close();
                }
            }
        }

        #region IAppServer Members
        //Metodos para el IAPPServer

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {

            // FaultException derives from CommunicationException, so its catch must stay first. A
            // fault sent by the server is reported as is, and only transport failures reach the
            // reconnect branch.
            try
            {
                object oRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null reply is returned as DBNull.Value, so the COM caller receives a Null
                // variant rather than an Empty one.
                if (oRetorno == null)
                {
                    return System.DBNull.Value;
                }
                else
                {

                    return oRetorno;
                }
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnect and resend once. This call runs outside the try, so if it fails again
                // the WCF exception leaves the method as is, not as a COMException. On this path
                // it is also the call that assigns ErrorCount.
                InicializaServer();
                object oRetorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);


                if (oRetorno == null)
                {
                    return System.DBNull.Value;
                }
                else
                {

                    return oRetorno;
                }
            }
            catch (TimeoutException ex)
            {
                // The server may have applied the delta and only its reply come too late, so the
                // delta is not sent again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Other exceptions keep their type name in the text, directly followed by the
                // message with no separator, e.g. "System.InvalidOperationException" then the
                // message.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }


        }
        /// <summary>
        /// Normalizes the variant arguments before the call: a null CommandText becomes empty, and
        /// Params always reaches the service as object[].
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {

            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull is replaced by an empty string, which the next step wraps. DBNull gives { ""
            // }, a scalar 5 gives { 5 }, and an object[] is passed through unchanged.
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] parametro;
            if (Params is object[] && !(Params is System.DBNull))
            {

                parametro = (object[])Params;
            }
            else
            {

                parametro = new object[1];
                parametro[0] = Params;
            }
            try
            {
                // Values the service writes back into parametro stay local. On every successful
                // path the caller's Params is reset to an empty string instead.
                object oRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametro, ref OwnerData);
                Params = "";
                return oRetorno;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                object oRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametro, ref OwnerData);
                Params = "";
                return oRetorno;
            }
            catch (TimeoutException ex)
            {
                // Only this method also reconnects and resends on a timeout. As in the
                // communication branch, a second failure escapes without being wrapped.
                InicializaServer();
                object oRetorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametro, ref OwnerData);
                Params = "";
                return oRetorno;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _Data;

            // These casts run before the try, so a Data value that is neither DBNull nor object[]
            // reaches the caller directly as InvalidCastException. DBNull becomes { "" }, and a
            // null Data is sent as a null array.
            if (!(Data is System.DBNull))
            {
                _Data = (object[])Data;
            }
            else
            {
                _Data = new object[1];
                _Data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Reconnect and resend once, the same way as in AS_ApplyUpdates.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _Data);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {

            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Unlike the other data-provider calls, a communication error is not retried here;
                // it is rethrown with its message only.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }


        }
        #endregion

        #region IKNmEtsen
        public int ProgramLogin
            (
            object p_data_in,
            out object p_data_out,
            out string p_txtError
            )
        {

            try
            {
                // The input is recorded before the cast, so g_data_in keeps it for
                // InicializaServer even if this call fails. A non-array input fails the cast
                // inside the try and comes back through the catch-all as COMException.
                this.g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;

                // The service's result is passed through unchanged; InicializaServer treats 1 as a
                // failed login.
                int iRetorno = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);

                p_data_out = pDataOUT;

                return iRetorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Transport failures and timeouts are not thrown. The caller gets 0, with the
                // exception message in p_txtError and p_data_out set to a boxed 0 rather than an
                // array.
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
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {

            object[] _pDataIN;
            // DBNull becomes { "" }. Any other non-array value fails the cast outside the try and
            // reaches the caller as InvalidCastException.
            if (pDataIN is System.DBNull)
            {
                _pDataIN = new object[1];
                _pDataIN[0] = "";
            }
            else
            {
                _pDataIN = (object[])pDataIN;
            }

            try
            {
                object[] _pDataOut;
                int iRetorno = com.Generic(_pDataIN, out _pDataOut);
                pDataOUT = _pDataOut;

                return iRetorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // No reconnect here: communication errors and timeouts both report the
                // session-expiry text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }
        public DateTime BuscarFechaServidor()
        {

            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Texts from here on put two spaces between the type name and the message, e.g.
                // "System.TimeoutException" then two spaces, then the session-expiry text.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        public void ActualizarSalidas(System.String pStCodProg)
        {

            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +  Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }


        }
        public void BuscarPathProgramaArreglo(System.Object pArrPrograma, System.String pStParams, System.String pStTipUsua, System.String pStCodUsua, out System.Object pDataOUT)
        {


            try
            {

                 // The cast is inside the try, so a non-array argument becomes a COMException
                 // naming InvalidCastException.
                 object[] _pArrPrograma = (object[])pArrPrograma;
        object[] _pDataOUT;

        com.BuscarPathProgramaArreglo(_pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out _pDataOUT);
        pDataOUT = _pDataOUT;


            }
            catch(FaultException ex)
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
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        
        }
        public int GenerarRMT(System.Object pDataIN)
        {
            try
            {
                // Casts are handled as in BuscarPathProgramaArreglo, and the service's integer
                // result is returned unchanged.
                object[] _pDataIN = (object[])pDataIN;

                return com.GenerarRMT(_pDataIN);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {

                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +  Message);
            }
            catch (TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        public void AsignaEmpresa(System.Object pDataIN)
        {
            try
            {
                // Nothing is returned, so a failure shows up only as the COMException.
                object[] _pDataIN = (object[])pDataIN;
            com.AsignaEmpresa(_pDataIN);


                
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
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }
        /// <summary>
        /// Together with the data-provider calls, this is one of the few methods that reconnects on
        /// communication errors. A timeout is not retried.
        /// </summary>
        public int EjecutarSQL(System.Object pDataIN, out System.Object pDataOUT, out System.String pStError)
        {


            object[] _pDataIN;
            object[] _pDataOUT;
            int iRetorno;

            
            
            try
            {
                 // A non-array input fails this cast and comes back through the catch-all as
                 // COMException.
                 _pDataIN = (object[])pDataIN;
                  iRetorno = com.EjecutarSQL(_pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;


                return iRetorno;
            }
            catch(FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                InicializaServer();
                 // C# treats variables assigned inside the try as unassigned in its catch blocks,
                 // so the array is cast again before the resend; pDataOUT and pStError come from
                 // the retry.
                 _pDataIN = (object[])pDataIN;
                 iRetorno = com.EjecutarSQL(_pDataIN, out _pDataOUT, out pStError);
                pDataOUT = _pDataOUT;
        
            
                return iRetorno;
            }
            catch (TimeoutException ex)
            {
                // The server may have run the statement and only its reply come too late, so the
                // statement is not sent again.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " +  ex.Message);
            }
        
        
        }

        #endregion

    }
    #endregion
}
