/*
 * Exposes a COM-visible object that forwards the Midas IAppServer calls and the IKgnmoned calls to
 * a sessionful WCF service through the single channel held in com. Set_Appserver must run first to
 * build that channel and record both addresses. ProgramLogin records its input so that the login
 * can later be replayed. Each method turns COM-style input (DBNull, single values) into the
 * object[] arrays the contract expects, calls the channel, and wraps first-attempt failures in
 * COMException. Several methods meet a CommunicationException by calling InicializaServer, which
 * rebuilds the channel, logs in again with the stored input, and then repeats the call once;
 * Dispose finally closes or aborts the channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KgnmonedBD
{
    [Guid("C4D392D2-F84D-40FE-B7F0-432446EAC752")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KgnmonedBD.Kgnmoned")]
    [ComVisible(true)]
    public class Kgnmoned : IKgnmoned, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The current channel to the service, created and replaced only by Set_Appserver; it is
        /// cast to IClientChannel to abort or close it, and it stays null until Set_Appserver has
        /// run.
        /// </summary>
        ServiceReference.IKgnmonedWCF com;

        /// <summary>
        /// Login input kept by ProgramLogin and replayed by InicializaServer, so a reconnect
        /// restores the session with the same data; g_data_out and g_Txterror only receive that
        /// replayed login's results.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;
        private string g_address;
        private string g_fallbackAddress;
        /// <summary>
        /// Text appended after the exception type name when a timeout or communication error is
        /// reported without a retry.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Builds no channel, so Set_Appserver must be called before any forwarding method; until
        /// then com is null and every call fails.
        /// </summary>
        public Kgnmoned()
        {
        }

        /// <summary>
        /// Rebuilds the session after a broken connection, relying on the addresses and login data
        /// stored by earlier Set_Appserver and ProgramLogin calls. Only a login result of exactly 1
        /// throws; any other value counts as success.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_address, g_fallbackAddress);

            // A login result of 1 is treated as failure. If this login hits a communication or
            // timeout error, ProgramLogin returns 1 too, so that case throws here as well.
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Stores both values so a later reconnect can rebuild the channel, then replaces the
        /// current channel, aborting the old one so that it and its session are released.
        /// </summary>
        public void Set_Appserver(string valueA, string valueB)
        {
            g_address = valueA;
            g_fallbackAddress = valueB;
            // The wrapper is built from both addresses and its Channel becomes the new com, so
            // every later call goes through whichever endpoint that wrapper provides.
            KactusDiscovery.ServiceWrapper<ServiceReference.IKgnmonedWCF> discovery = new KactusDiscovery.ServiceWrapper<ServiceReference.IKgnmonedWCF>(valueA, valueB);
            if (com != null)
                ((IClientChannel)com).Abort();
            com = discovery.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        #region Implementation of Midas.IAppServer

        /// <summary>
        /// Applies a delta through the service; a communication error reconnects and resends the
        /// same delta once, while a timeout is reported without a retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null reply is returned as DBNull.Value, so the COM caller receives a null
                // variant instead of a null reference.
                if (data == null)
                    return DBNull.Value;
                else
                    return data;
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so catching it first keeps
                // server-side faults from triggering the reconnect below; they are reported with
                // the server's message alone.
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // The retried call sits inside the catch block, so an exception it raises is not
                // caught by the sibling handlers and reaches the caller unwrapped.
                InicializaServer();

                object data = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (data == null)
                    return DBNull.Value;
                else
                    return data;
            }
            catch (TimeoutException ex)
            {
                // A timeout does not prove the first update failed on the server, so it is reported
                // with the inactivity message and not retried, lest the same delta apply twice.
                throw new COMException(ex.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                // Any other error is reported as the exception's full type name followed directly
                // by its message, with no separator.
                throw new COMException(ex.GetType().FullName + ex.Message);
            }            
        }

        /// <summary>
        /// Fetches records; unlike the other IAppServer methods, it reconnects and retries once on
        /// a timeout as well as on a communication error.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";
            
            // DBNull is turned into "" here, so the array test below only ever sees an array or a
            // single value.
            if (Params is DBNull)
                Params = "";

            object[] args;

            // The contract takes object[], so a single value is wrapped: Params = 5 gives args =
            // {5}, and DBNull, already turned into "", gives args = {""}; an existing array is
            // passed unchanged.
            if (Params is object[])
                args = (object[])Params;
            else
            {
                args = new object[1];
                args[0] = Params;
            }
            
            try
            {
                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref args, ref OwnerData);

                // After a successful call, Params goes back to the caller as "", not as the array
                // the service may have returned through args.
                Params = "";
                return data;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                InicializaServer();

                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref args, ref OwnerData);

                Params = "";
                return data;
            }
            catch (TimeoutException)
            {
                // Same reconnect-and-retry path as for a communication error, with the same args
                // and OwnerData.
                InicializaServer();

                object data = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref args, ref OwnerData);

                Params = "";
                return data;
            }
            catch (Exception ex)
            {                
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Sends a data request; Data must be DBNull or an object[], and DBNull is sent as the
        /// one-element array {""}.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] args;

            // This cast runs before the try, so a value that is neither DBNull nor an array raises
            // InvalidCastException directly, without the COMException wrapping.
            if (!(Data is DBNull))
                args = (object[])Data;
            else
            {
                args = new object[1];
                args[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, args);
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // Reconnects and repeats the request once with the same args; a timeout is not
                // retried.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, args);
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
        /// Takes no input, so a retry after reconnecting just repeats the call.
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
            catch (CommunicationException)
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
        /// OwnerData is passed by reference straight through, so the caller sees whatever value the
        /// service writes back, including on the retry.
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
            catch (CommunicationException)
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
        /// Row and OwnerData go to the service unchanged; there is no DBNull or array conversion
        /// here.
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
            catch (CommunicationException)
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
        /// Runs a command with no reconnect: a communication error is reported as a COMException
        /// with its own message, and Params and OwnerData return whatever the service wrote into
        /// them.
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

        #endregion

        #region IKgnmoned Members

        /// <summary>
        /// Performs the service login and returns the service's result code; communication and
        /// timeout errors are returned as 1 instead of being thrown, while other errors throw
        /// COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Stored before the cast and the call, so the input is kept even when the login
                // fails; InicializaServer replays this same object.
                this.g_data_in = p_data_in;
                object[] args = (object[])p_data_in;
                object[] loArgs;

                int retorno = com.ProgramLogin(args, out loArgs, out p_txtError);

                p_data_out = loArgs;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication and timeout errors do not throw. They return 1 with the error
                // text, the value InicializaServer treats as failure.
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
        /// Forwards a generic request; DBNull input becomes {""} and any other value must be an
        /// object[], since this cast also runs outside the try.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] args;

            if (pDataIN is DBNull)
            {
                args = new object[1];
                args[0] = "";
            }
            else
                args = (object[])pDataIN;

            try
            {
                object[] loArgs;

                int retorno = com.Generic(args, out loArgs);

                pDataOUT = loArgs;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new COMException(ex.Message);
            }
            catch (CommunicationException ex)
            {
                // Communication errors are not retried here; they and timeouts are both reported
                // with the inactivity message.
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
        /// Returns the server's date and time. Errors other than service faults are reported as the
        /// exception type name, two spaces, then the text; nothing is retried.
        /// </summary>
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
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the program code as given; it has the same no-retry error mapping as
        /// BuscarFechaServidor.
        /// </summary>
        public void ActualizarSalidas(string pStCodProg)
        {
             try
            {
                  com.ActualizarSalidas(pStCodProg);
             }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName+ "  "+ Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]; the service's output array is returned through
        /// pDataOUT only when the call succeeds.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma,string pStParams,string pStTipUsua,string pStCodUsua,out object pDataOUT)
        {
            try
            {
                object[] args = (object[])pArrPrograma;
                object[] loArgs;
                com.BuscarPathProgramaArreglo(args, pStParams, pStTipUsua, pStCodUsua, out loArgs);
                pDataOUT = loArgs;                
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result; a non-array input fails the cast and is wrapped by
        /// the general handler.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] args = (object[])pDataIN;
                return com.GenerarRMT(args);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the array to the service and returns nothing; every error is turned into a
        /// COMException without a retry.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] args = (object[])pDataIN;
                com.AsignaEmpresa(args);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (System.ServiceModel.CommunicationException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + Message);
            }
            catch (System.Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Executes SQL through the service, returning its result code with the output array and
        /// error text from the same call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] loInData = (object[])pDataIN;
                object[] loOutData;
                int retorno = com.EjecutarSQL(loInData, out loOutData, out pStError);
                pDataOUT = loOutData;
                return retorno;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException)
            {
                // SQL execution reconnects and retries once on a communication error. After a
                // timeout the statement may already have run on the server, so it is not retried.
                InicializaServer();

                // Variables declared in the try block are not in scope in this handler, so the
                // input is cast again here before the single retry.
                object[] loInData = (object[])pDataIN;
                object[] loOutData;
                int retorno = com.EjecutarSQL(loInData, out loOutData, out pStError);
                pDataOUT = loOutData;
                return retorno;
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

        #endregion


        /// <summary>
        /// Releases the channel when the object is disposed, and does nothing if Set_Appserver
        /// never ran.
        /// </summary>
        public void Dispose()
        {
            if (this.com != null)
            {
                // Close on a faulted channel would throw, so a faulted channel is aborted and any
                // other channel is closed normally.
                if (((IClientChannel)this.com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((IClientChannel)this.com).Abort();
                else
                    ((IClientChannel)this.com).Close();
            }
        }
    }
}
