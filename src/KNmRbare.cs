/*
 * Exposes the application server's program and MIDAS provider operations to COM clients by
 * forwarding each call to a WCF channel. Set_Appserver must run first: it stores host and port and
 * builds the channel in com, which stays null until then. ProgramLogin keeps the login data it
 * receives, so that InicializaServer can later rebuild the channel from the stored host and port
 * and replay that login. Several methods reconnect and send the call once more after a
 * CommunicationException. On a timeout, a few reconnect and then either resend or only raise, and
 * the rest only raise. Every method turns server faults and unexpected errors into COMException.
 */
using Midas;
using System;
using System.ServiceModel;
using System.Runtime.InteropServices;
using KactusDiscovery;

namespace KNmRbareBD
{
    /// <summary>
    /// AutoDual exposes every public method of the class to COM through a dual class interface, and
    /// the ProgId is the name clients use to create it.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("B30B26EE-E07C-42D8-89BC-B91EA1AA180B")]
    [ProgId("KNmRbareBD.KNmRbare")]
    public class KNmRbare : IKNmRbare, IAppServer, IDisposable
    {
        #region Variables

        /// <summary>
        /// Null until Set_Appserver runs. Set_Appserver and InicializaServer replace it with a new
        /// channel, and Dispose closes only the channel held at that moment.
        /// </summary>
        private KNmRbareBD.ServiceReference.IProgramService com;
        /// <summary>
        /// This Spanish text tells the user that the inactivity time was exceeded and asks them to
        /// log in again. It is appended to the exception type name in timeout errors and in some
        /// communication errors.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        #endregion

        #region Constructors


        /// <summary>
        /// Does not connect. Until Set_Appserver runs, each forwarding call dereferences a null com
        /// inside its try, and that failure reaches the caller as COMException.
        /// </summary>
        public KNmRbare()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Holds the login data from the latest ProgramLogin call. It is stored before the server
        /// answers, so a refused or failing login also becomes the data that InicializaServer
        /// replays.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two receive only the outputs of the replayed login. When the replay returns 1,
        /// g_Txterror becomes the COMException text.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Stored by Set_Appserver so that a reconnect reaches the same endpoint.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Builds a fresh channel to the saved endpoint and logs in again with the saved data. Only
        /// a result of 1 counts as a refusal. ProgramLogin itself returns 0, with the error text,
        /// on communication failures and timeouts, so a replay that cannot reach the server does
        /// not throw here, and the caller's next call meets that failure instead.
        /// </summary>
        private void InicializaServer()
        { 
            Set_Appserver(g_host, g_port);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new COMException(g_Txterror);
            }            
        }

        #region IAppServer Members
        /// <summary>
        /// Sends a delta to a provider. A null result from the server is returned as DBNull.Value,
        /// so the COM caller always receives a variant.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object _return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_return == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return _return;
                }

            }
            catch (FaultException f)
            {
                // FaultException derives from CommunicationException, so this catch must stay
                // above the next one. Otherwise server faults would trigger a reconnect and a
                // second send.
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                // The reconnect and the second call both run outside the try, so an exception from
                // either leaves the method as thrown, not through the catches below.
                InicializaServer();
                object _return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_return == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return _return;
                }
            }
            catch (TimeoutException tex)
            {
                // Reconnects so that the next call starts on a fresh, logged-in channel, then
                // raises without resending the delta. The text is the type name followed directly
                // by Message, with no separator.
                InicializaServer();
                throw new COMException(tex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Normalizes the arguments before sending them. A null CommandText becomes "". DBNull
        /// Params becomes "" and is then wrapped, so {""} is sent. An object array is sent as it
        /// is, and any other value is wrapped as a one-element array, for example "x" is sent as
        /// {"x"}.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] paramArray;
            if ((Params is object[]) && !(Params is System.DBNull))
            {
                paramArray = (object[])Params;
            }
            else
            {
                paramArray = new object[1];
                paramArray[0] = Params;
            }
            try
            {
                object _return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                // On each successful return, including the retries below, the caller's Params is
                // set to "". Whatever the server writes into paramArray is discarded.
                Params = "";
                return _return;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                object _return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                Params = "";
                return _return;
            }
            catch (TimeoutException tex)
            {
                // Unlike AS_ApplyUpdates, a timeout here reconnects and reads again.
                InicializaServer();
                object _return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramArray, ref OwnerData);
                Params = "";
                return _return;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// DBNull becomes a one-element array holding "". Any other value must already be an object
        /// array: the cast runs before the try, so a failed cast leaves as InvalidCastException,
        /// not COMException.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] Arreglo;
            if (!(Data is System.DBNull))
            {
                Arreglo = (object[])Data;
            }
            else
            {
                Arreglo = new object[1];
                Arreglo[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, Arreglo);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, Arreglo);
            }
            catch (TimeoutException tex)
            {
                // Timeouts here only raise and keep the current channel. AS_GetProviderNames,
                // AS_GetParams and AS_RowRequest follow the same pattern.
                throw new COMException(tex.GetType().FullName + this.Message);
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
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + this.Message);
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
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + this.Message);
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
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Params and OwnerData pass by ref in both directions, so values the server writes into
        /// them reach the caller. No failure here reconnects: after a dropped connection the
        /// channel stays broken until a reconnecting method or Set_Appserver replaces it.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.Message);
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion

        #region IKNmRbare Members

        /// <summary>
        /// Returns the server's result code, where 1 means refused and p_txtError carries the
        /// server's text. p_data_in must be an object array, or the cast fails and a COMException
        /// follows. Communication failures and timeouts do not throw: they return 0, with a boxed 0
        /// in p_data_out and the exception text in p_txtError, so callers must check p_txtError to
        /// tell them from a successful login.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int _return = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return _return;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                p_data_out = 0;
                p_txtError = cex.Message;

                return 0;
            }
            catch (TimeoutException tex)
            {
                p_data_out = 0;
                p_txtError = tex.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        /// <summary>
        /// DBNull is sent as {""}, and any other value must be an object array. No failure
        /// reconnects here, so after a dropped session Generic keeps failing until something else
        /// rebuilds the channel.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] arreglo;
            if (pDataIN is System.DBNull)
            {
                arreglo = new object[1];
                arreglo[0] = "";
            }
            else
            {
                arreglo = (object[])pDataIN;
            }
            try {
                object[] generOUT;
                int _return = com.Generic(arreglo, out generOUT);
                pDataOUT = generOUT;
                return _return;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + this.Message);              
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }
                
        #endregion
        /// <summary>
        /// Returns the server's date and time. As in the methods below, no failure reconnects, and
        /// the error texts put two spaces between the type name and the message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);               
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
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
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);               
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object array. The array the server returns is handed back as
        /// pDataOUT.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] generOUT;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out generOUT);
                pDataOUT = generOUT;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);              
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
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
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);              
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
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
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                throw new COMException(cex.GetType().FullName + "  " + this.Message);              
            }
            catch (TimeoutException tex)
            {
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// A dropped connection reconnects and runs the statement once more. A timeout reconnects
        /// but raises without resending, so a statement that did reach the server is run only once.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] generOUT;
                int _return = com.EjecutarSQL((object[])pDataIN, out generOUT, out pStError);
                pDataOUT = generOUT;
                return _return;
            }
            catch (FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (CommunicationException cex)
            {
                this.InicializaServer();
                object[] generOUT;
                int _return = com.EjecutarSQL((object[])pDataIN, out generOUT, out pStError);
                pDataOUT = generOUT;
                return _return;             
            }
            catch (TimeoutException tex)
            {
                this.InicializaServer();
                throw new COMException(tex.GetType().FullName + "  " + this.Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #region Connection
        /// <summary>
        /// Only stores the endpoint and creates a channel. It does not log in, and WCF opens the
        /// new channel on its first call.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            com = new ServiceWrapper<KNmRbareBD.ServiceReference.IProgramService>(host, port).Channel;
        }



        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Close throws on a faulted channel, so a faulted channel is aborted instead. Calls made
        /// after this reach a closed channel and fail.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                IClientChannel channel = (IClientChannel)com;
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close();
                }
            }
        }
        #endregion
    }
}
