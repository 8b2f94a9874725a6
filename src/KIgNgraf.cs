/*
 * Exposes a remote WCF service to COM clients through the app-server interface and the IKIgNgraf
 * operations. Set_Appserver must run first to build the channel from host and port, and calls made
 * earlier find the channel null. Each operation turns variant-style arguments into object arrays,
 * forwards them to the channel and turns WCF errors into COMException. On a CommunicationException
 * it rebuilds the channel with the saved host and port, replays the last ProgramLogin input and
 * retries the call once. Dispose closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;

namespace KIgNgrafBD
{
    /// <summary>
    /// AutoDual exposes every public member, the app-server methods included, through a generated
    /// dual class interface, and the ProgId lets late-bound COM clients create the object by name.
    /// </summary>
    [ComVisible(true)]
    [Guid("9BCD2CCF-7B6A-41B9-AAFB-FEA5A5DDFB01")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KIgNgrafBD.KIgNgraf")]
    public class KIgNgraf : IKIgNgraf, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs, then replaced on each reconnect; every forwarding method
        /// reads it at call time, so all calls use the newest channel.
        /// </summary>
        private KIgNgrafBD.ServiceReference.IKIgNgrafWCF com;
        /// <summary>
        /// Last input given to ProgramLogin; InicializaServer replays it so the rebuilt channel,
        /// whose contract requires a session, starts a new one with the same login data.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the reconnect login; of the two, only g_Txterror is read, as the
        /// exception message when that login returns non-zero.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Host and port from the last Set_Appserver call, which InicializaServer reuses to rebuild
        /// the channel.
        /// </summary>
        private string g_host;
        private string g_port;

        /// <summary>
        /// Session-expired text put directly after the exception type name, with no separator, for
        /// timeouts in every forwarding method except ProgramLogin.
        /// </summary>
        private string Message = "Su Sesión ha expirado, por favor ingrese nuevamente";

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so its catch must come first;
            // placed after, a server fault would trigger a reconnect instead of reporting the
            // server's message.
            try
            {
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null reply becomes DBNull.Value, which COM interop marshals as a Null variant
                // rather than an Empty one.
                if (retorno == null)
                    return DBNull.Value;

                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                // Server faults keep only the fault message, without the type-name prefix the
                // other branches add.
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // Rebuilds the channel, logs in again and repeats the call once. An exception from
                // the repeated call is not handled by the sibling catch clauses, since those only
                // cover the try block, so it leaves the method as thrown.
                InicializaServer();
                object retorno = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (retorno == null)
                    return DBNull.Value;

                return retorno;
            }
            catch (System.TimeoutException ex)
            {
                // For example, a timeout reaches the client as System.TimeoutException followed
                // directly by the session-expired text.
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a NullReferenceException when Set_Appserver has not
                // run, becomes the type name followed directly by the original message.
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        /// <summary>
        /// Adapts COM arguments to a contract that takes a string and an object array: a null
        /// CommandText becomes empty and Params is wrapped unless it already is an array.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            // A DBNull Params becomes an empty string before wrapping; for example DBNull gives
            // arrParam {""}, 5 gives {5}, and an object[] is passed as is.
            if (Params is System.DBNull)
                Params = "";

            object[] arrParam;

            if (Params is object[])
                arrParam = (object[])Params;
            else
            {
                arrParam = new object[1];
                arrParam[0] = Params;
            }

            try
            {
                // arrParam travels by ref, but the array the server returns is not copied back
                // into Params.
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParam, ref OwnerData);
                // After a successful call the caller's Params is always an empty string.
                Params = "";
                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The retry reuses the arrParam built before the first attempt.
                object retorno = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref arrParam, ref OwnerData);
                Params = "";
                return retorno;
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        /// <summary>
        /// Unlike AS_GetRecords, a non-DBNull Data is cast straight to object[] outside the try, so
        /// a scalar Data throws InvalidCastException without COMException wrapping; DBNull becomes
        /// the one-element array {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] arrParam;

            if (!(Data is System.DBNull))
                arrParam = (object[])Data;
            else
            {
                arrParam = new object[1];
                arrParam[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, arrParam);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, arrParam);
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                // The result passes through unchanged, null included, without the DBNull
                // substitution AS_ApplyUpdates applies.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                // OwnerData goes by ref, so any value the server writes back reaches the COM
                // caller.
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // Row is forwarded without conversion to an array, unlike the data arguments of
                // AS_GetRecords and AS_DataRequest.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // Params and OwnerData both travel by ref here, without the array wrapping
                // AS_GetRecords applies to Params.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the call, even when the login then fails, so the next reconnect
                // replays this input.
                this.g_data_in = p_data_in;
                // A non-array argument throws InvalidCastException, which the final catch turns
                // into a COMException holding only its message.
                object[] pDataIN = (object[])p_data_in;
                object[] pDataOUT;
                int retval = com.ProgramLogin(pDataIN, out pDataOUT, out p_txtError);
                p_data_out = pDataOUT;
                return retval;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                // Communication failures are not retried here, since InicializaServer calls this
                // method and a retry would recurse into it; in either channel state the error
                // becomes a COMException with only the message.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Opened)
                    throw new COMException(ex.Message);
                else
                    throw new COMException(ex.Message);
            }
            catch (System.TimeoutException ex)
            {
                // Timeouts keep only the original message, without the session-expired text the
                // other methods use.
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] objDataIn;

            // Same DBNull-to-{""} substitution as AS_DataRequest, with the cast to object[]
            // likewise outside the try, so a scalar argument throws InvalidCastException
            // unwrapped.
            if (pDataIN is System.DBNull)
            {
                objDataIn = new object[1];
                objDataIn[0] = "";
            }
            else
                objDataIn = (object[])pDataIN;

            object[] objDataOut;

            int retorno;
            try
            {
                retorno = com.Generic(objDataIn, out objDataOut);
                // The server's out array is handed on as it is, so a null from the server reaches
                // the COM caller as null.
                pDataOUT = objDataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                retorno = com.Generic(objDataIn, out objDataOut);
                pDataOUT = objDataOut;
                return retorno;
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's date rather than the local clock; the DateTime reaches COM
                // as a Date value.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                return com.BuscarFechaServidor();
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                // For void operations a completed retry is the whole result, and the caller is not
                // told that a reconnect took place.
                InicializaServer();
                com.ActualizarSalidas(pStCodProg);
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // Here the cast sits inside the try, so a wrong argument type reaches the caller
                // as a COMException prefixed with System.InvalidCastException.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // The cast is repeated because locals declared inside the try block are out of
                // scope in the catch.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] pDataOut;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out pDataOut);
                pDataOUT = pDataOut;
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        public int GenerarRMT(object pDataIN)
        {
            object[] pDataIn;
            try
            {
                // A non-array pDataIN fails inside the try and is wrapped like any other error;
                // the server's integer result is returned unchanged.
                pDataIn = (object[])pDataIN;
                return com.GenerarRMT(pDataIn);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                // pDataIn was assigned in the try, but it is not definitely assigned in the catch,
                // so it must be cast again before use.
                pDataIn = (object[])pDataIN;
                return com.GenerarRMT(pDataIn);
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        public void AsignaEmpresa(object pDataIN)
        {
            object[] pDataIn;
            try
            {
                pDataIn = (object[])pDataIN;
                // No result comes back; a failure shows up only as an exception.
                com.AsignaEmpresa(pDataIn);
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                pDataIn = (object[])pDataIN;
                com.AsignaEmpresa(pDataIn);
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] pDataIn;
            object[] pDataOut;
            int retorno;
            try
            {
                pDataIn = (object[])pDataIN;
                // The status code, pDataOUT and pStError all come from whichever attempt completes
                // and are not inspected here.
                retorno = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (System.ServiceModel.FaultException ex)
            {
                COMException exception = new COMException(ex.Message);
                throw exception;
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();
                pDataIn = (object[])pDataIN;
                retorno = com.EjecutarSQL(pDataIn, out pDataOut, out pStError);
                pDataOUT = pDataOut;
                return retorno;
            }
            catch (System.TimeoutException ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + this.Message);
                throw exception;
            }
            catch (Exception ex)
            {
                COMException exception = new COMException(ex.GetType().FullName + ex.Message);
                throw exception;
            }
        }

        /// <summary>
        /// Only the CommunicationException handlers call this, so any exception it throws leaves
        /// the public method unconverted by that method's other catch clauses.
        /// </summary>
        private void InicializaServer()
        {
            this.Set_Appserver(g_host, g_port);

            // Zero counts as success; any other result, for example 1, throws with the server's
            // error text. ProgramLogin rewrites g_data_in with the same value, so the saved input
            // stays unchanged.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 0)
            {
                throw new COMException(g_Txterror);
            }
        }
        /// <summary>
        /// Both values are saved so that InicializaServer can build the same channel again after a
        /// connection loss. The previous channel is closed, or aborted where Close fails on a lost
        /// connection.
        /// </summary>
        public void Set_Appserver(string host, string port)
        {
            g_host = host;
            g_port = port;
            // On the first call com is null and nothing is closed.
            if (com != null)
                try { ((System.ServiceModel.IClientChannel)com).Close(); }
                catch (System.ServiceModel.CommunicationException) { ((System.ServiceModel.IClientChannel)com).Abort(); }
            // From here on every forwarding method sends its calls over this channel, to this host
            // and port.
            com = new KactusDiscovery.ServiceWrapper<KIgNgrafBD.ServiceReference.IKIgNgrafWCF>(host, port).Channel;

        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        public void Dispose()
        {
            if (com != null)
            {
                // Close on a faulted WCF channel throws, so a faulted channel is aborted instead
                // of closed.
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

    }
}
