/*
 * Exposes a sessioned WCF service to COM clients by forwarding every call, including the Midas
 * IAppServer provider calls, over one channel. Set_Appserver must run first, because the channel
 * is null until then. ProgramLogin stores its input so that InicializaServer can rebuild the
 * channel from the stored server and port and replay that login. After a communication or timeout
 * failure, some methods rebuild and retry once, some rebuild and then report an error, and others
 * only report it. Service faults and other exceptions reach the caller as COMException.
 */
using System;
using Midas;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;
using KBpSolprBD.ServiceReference;

namespace KBpSolprBD
{
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("52EA8C18-D50B-4244-860C-27E0E1F4BD55"), ProgId("KBpSolprBD.KBpSolpr")]
	public class KBpSolpr : IKBpSolpr, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Every call and Dispose go through this field, and InicializaServer replaces it after a
        /// communication failure.
        /// </summary>
        IKBpSolprWCF channel;
        /// <summary>
        /// Input of the most recent ProgramLogin call, replayed by InicializaServer on each new
        /// channel; null until the first login.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        /// <summary>
        /// Error text from the replayed login, which becomes the COMException message when that
        /// replay returns 1.
        /// </summary>
        private string g_Txterror;
        /// <summary>
        /// Kept from the last Set_Appserver call so that InicializaServer can build a replacement
        /// channel to the same endpoint.
        /// </summary>
        private string g_server;
        private string g_port;

        public KBpSolpr() { }

        /// <summary>
        /// Called from catch blocks, so any retry or error that follows goes over the new channel.
        /// If the replayed login itself hits a communication failure, ProgramLogin returns 1, and
        /// the COMException thrown here replaces the exception the caller was handling.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(this.g_server, this.g_port);
            // A return code of 1 from the replayed login is treated as failure, and the text the
            // server sent back, or that of the communication failure, becomes the COM error message.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// All other members dereference channel, so this has to run before any of them.
        /// </summary>
        public void Set_Appserver(string server, string port)
        {
            this.g_server = server;
            this.g_port = port;
            // The channel being replaced is aborted, as it may be faulted.
            if (this.channel != null) ((IClientChannel)this.channel).Abort();
            this.channel = new KactusDiscovery.ServiceWrapper<IKBpSolprWCF>(server, port).Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e) { }

        /// <summary>
        /// The AS_ methods and Generic put this text straight after the exception type name with no
        /// separator, giving for example "System.TimeoutException" followed directly by the text.
        /// The later methods put two spaces between them.
        /// </summary>
        string TimeoutMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// A null result from the service is returned to COM as DBNull.Value. After a communication
        /// or timeout failure the channel is rebuilt but the delta is not sent again, so the caller
        /// gets a COMException and must apply the updates again.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch has to stay first;
            // otherwise service faults would trigger a reconnection.
            try
            {
                return channel.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData) ?? DBNull.Value;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); throw new COMException(ex.GetType().FullName + TimeoutMessage); }
            catch (TimeoutException ex) { InicializaServer(); throw new COMException(ex.GetType().FullName + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Adapts COM arguments to the contract. A null CommandText becomes empty, and a single
        /// value is wrapped, so Params = 5 is sent as new object[] { 5 }. An object[] passes
        /// through unchanged.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // DBNull is replaced before the wrap, so it reaches the service as new object[] { ""
            // }.
            if (Params is DBNull)
                Params = "";
            object[] parametros;
            if (Params is object[])
                parametros = (object[])Params;
            else
                parametros = new object[] { Params };

            try
            {
                // Changes the service makes to parametros through ref are not copied back, because
                // Params is reset to an empty string after every successful call, including a
                // retried one.
                var result = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData);
                Params = "";
                return result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) { InicializaServer(); var result = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData); Params = ""; return result; }
            catch (TimeoutException) { InicializaServer(); var result = channel.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref parametros, ref OwnerData); Params = ""; return result; }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }


        /// <summary>
        /// Data must be DBNull or an object[]. DBNull is sent as new object[] { "" }, while any
        /// other type fails the cast before the try and reaches the caller as InvalidCastException
        /// rather than COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] paramIN;
            if (!(Data is DBNull)) paramIN = (object[])Data; else paramIN = new object[] { "" };
            try { return channel.AS_DataRequest(ProviderName, paramIN); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) { InicializaServer(); return channel.AS_DataRequest(ProviderName, paramIN); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Same failure handling as AS_DataRequest: one retry after reconnecting on communication
        /// failure, none on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try { return channel.AS_GetProviderNames(); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) { InicializaServer(); return channel.AS_GetProviderNames(); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }


        /// <summary>
        /// Same failure handling as AS_DataRequest. OwnerData travels to the service and back by
        /// ref.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try { return channel.AS_GetParams(ProviderName, ref OwnerData); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) { InicializaServer(); return channel.AS_GetParams(ProviderName, ref OwnerData); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Same failure handling as AS_DataRequest, with OwnerData passed by ref.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try { return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException) { InicializaServer(); return channel.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Unlike the other provider calls, a communication failure neither reconnects nor retries,
        /// and only its message becomes the COMException text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try { channel.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.Message); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Communication and timeout failures do not throw. They return 1, set p_data_out to 0 and
        /// put the exception message in p_txtError, which is the failure code InicializaServer
        /// checks.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, so even input that fails the cast or the login becomes
                // what InicializaServer replays later.
                g_data_in = p_data_in;
                object[] paramOUT;
                int result = channel.ProgramLogin((object[])p_data_in, out paramOUT, out p_txtError);
                p_data_out = paramOUT;
                return result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { p_data_out = 0; p_txtError = ex.Message; return 1; }
            catch (TimeoutException ex) { p_data_out = 0; p_txtError = ex.Message; return 1; }
            catch (Exception ex) { throw new COMException(ex.Message); }
        }

        /// <summary>
        /// DBNull is sent as new object[] { "" }, and any other non-array input fails the cast
        /// outside the try. No failure here triggers a reconnection.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] paramIN;
            if (pDataIN is DBNull) paramIN = new object[] { "" }; else paramIN = (object[])pDataIN;

            try
            {
                object[] paramOUT;
                int result = channel.Generic(paramIN, out paramOUT);
                pDataOUT = paramOUT;
                return result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + TimeoutMessage); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + ex.Message); }
        }

        /// <summary>
        /// Returns the service's DateTime unchanged. From here on, message parts are joined with
        /// two spaces.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return channel.BuscarFechaServidor();
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            // No failure here triggers a reconnection.
            try { channel.ActualizarSalidas(pStCodProg); }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }

        }

        /// <summary>
        /// If pArrPrograma is not an object[], the cast fails inside the try and surfaces as a
        /// COMException whose text begins with System.InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] paramOUT;
                channel.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out paramOUT);
                pDataOUT = paramOUT;

            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Returns the service's integer unchanged. pDataIN must be an object[], as in
        /// BuscarPathProgramaArreglo.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return channel.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Same cast rule and failure handling as GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                channel.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (TimeoutException ex) { throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// Communication and timeout failures rebuild the channel and replay the login, then still
        /// throw. The statement is not resent, so the caller must repeat it. A replayed login
        /// returning 1 throws its own COMException instead.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] paramOUT;
                int result = channel.EjecutarSQL((object[])pDataIN, out paramOUT, out pStError);
                pDataOUT = paramOUT;
                return result;
            }
            catch (FaultException ex) { throw new COMException(ex.Message); }
            catch (CommunicationException ex) { InicializaServer(); throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (TimeoutException ex) { InicializaServer(); throw new COMException(ex.GetType().FullName + "  " + TimeoutMessage); }
            catch (Exception ex) { throw new COMException(ex.GetType().FullName + "  " + ex.Message); }
        }

        /// <summary>
        /// A faulted channel must be aborted, because calling Close on it throws. Channels replaced
        /// by Set_Appserver were aborted there.
        /// </summary>
        public void Dispose()
        {
            // Nothing needs releasing if Set_Appserver never ran.
            if (channel != null)
            {
                IClientChannel clientChannel = (IClientChannel)channel;
                if (clientChannel.State == CommunicationState.Faulted)
                    clientChannel.Abort();
                else
                    clientChannel.Close();
            }
        }
    }
}
