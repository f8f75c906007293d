/*
 * Exposes a remote WCF service to COM clients. Each public method forwards its call over the
 * channel held in com, converts COM variants such as DBNull or a lone value into the object[]
 * shapes the contract needs, and turns failures into COMException. Set_Appserver must run before
 * any other call, since com is null until then. ProgramLogin stores the login input, and
 * InicializaServer replays it with the saved endpoint values to rebuild the session. On a
 * CommunicationException or TimeoutException some methods reconnect and retry once, some reconnect
 * and then throw, and some only throw, while ProgramLogin and Procesar return 0 with the message
 * instead.
 */
using Microsoft.Win32;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KactusDiscovery;
using KNmPisapBD.ServiceReference;

namespace KNmPisapBD
{
    /// <summary>
    /// Registered for COM under this ProgID and CLSID. AutoDual builds a class interface from the
    /// public members, so renaming, reordering or changing their signatures changes what
    /// already-built COM clients bind to.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("7A79AEA7-D3C4-44C1-AC76-AC153546D1A4"), ProgId("KNmPisapBD.KNmPisap")]
    public class KNmPisap : IKNmPisap, IAppServer, IDisposable
    {
        /// <summary>
        /// Copia de la capa SERVICIO DE NEGOCIOS "KNmPisapServices.dll" deun proyecto VB6
        /// </summary>
        private IKNmPisapWCF com;
       
        /// <summary>
        /// Last input passed to ProgramLogin, which InicializaServer sends again after a reconnect.
        /// It stays null until the first ProgramLogin call.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Hold the outputs of the login that InicializaServer replays; when that login returns 1,
        /// g_Txterror becomes the COMException text.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Endpoint arguments from the last Set_Appserver call, reused by InicializaServer to build
        /// a fresh channel.
        /// </summary>
        private string g_valueA;
        private string g_valueB;
        /// <summary>
        /// Appended to the exception's type name when a dropped link or timeout is reported. For
        /// example, a timeout gives "System.TimeoutException" followed directly by this text, or
        /// with two spaces between them in the methods of the IKNmPisap region.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Left empty because COM activation needs a public parameterless constructor; the object
        /// cannot serve calls until Set_Appserver has created the channel.
        /// </summary>
        public KNmPisap()
        {
        }

        /// <summary>
        /// Rebuilds the session in two steps: a new channel from the saved endpoint values, then
        /// the saved login replayed on it. Only a login result of 1 counts as failure. If the login
        /// itself hits a dropped link or timeout, ProgramLogin returns 0 and this method returns
        /// normally.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_valueA, g_valueB);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);

        }

        /// <summary>
        /// On a communication failure or timeout it reconnects for the next call but does not send
        /// the delta again, since the server may already have applied it: the caller gets a
        /// COMException.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object ret;
                ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // Null becomes DBNull.Value so the COM caller receives a null variant rather than
                // an empty one.
                if (ret == null)
                    return DBNull.Value;
                else
                    return ret;
            }
            catch (FaultException e)
            {
                // A fault sent by the service is also a CommunicationException, so this clause
                // must come before the next one. Its message passes through unchanged and no
                // reconnect happens.
                throw new COMException(e.Message);
            }
            catch (CommunicationException ce)
            {
                // The session is rebuilt before throwing so the next call finds a live one; if the
                // new login returns 1, its COMException replaces this one.
                InicializaServer();
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
                CommandText = "";
            if (Params is DBNull)
                Params = "";

            // For example, Params = DBNull became "", which is not an object[], so pms = {""}.
            // Params = {5, "A"} is passed as that same array, and a single value 5 becomes {5}.
            object[] pms;
            if ((Params is object[]) && !(Params is DBNull))
                pms = (object[])Params;
            else
            {
                pms = new object[1];
                pms[0] = Params;
            }

            try
            {
                object ret;

                // pms is passed by ref, but whatever the service writes back into it is not copied
                // to Params. On every successful path the caller gets Params back as an empty
                // string.
                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pms, ref OwnerData);

                Params = "";
                return ret;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // On a dropped link, and likewise on a timeout below, the session is rebuilt and
                // the read is sent once more with the same arguments.
                InicializaServer();
                object ret;

                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pms, ref OwnerData);

                Params = "";
                return ret;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                object ret;

                ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref pms, ref OwnerData);

                Params = "";
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] p;
            // A DBNull from COM is replaced with {""} so the contract's object[] parameter gets an
            // array. Any other value must already be an object[], and this cast runs outside the
            // try.
            if (!(Data is DBNull))
                p = (object[])Data;
            else
            {
                p = new object[1];
                p[0] = "";
            }
            try
            {
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Only a dropped link is retried, once, after rebuilding the session; a timeout is
                // reported without reconnecting.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, p);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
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
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Same single retry after rebuilding as AS_DataRequest; a timeout is not retried.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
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
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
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
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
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
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Unlike the other provider calls, a dropped link here neither reconnects nor
                // retries. The COMException carries the WCF message instead of the type name and
                // Message.
                throw new COMException(ce.Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public void Dispose()
        {
            if (com != null)
            {
                // Close throws on a faulted channel, so a faulted channel is aborted instead;
                // otherwise Close ends the session normally. com is not cleared, so a second
                // Dispose acts on the same channel again.
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
            }
        }

        public void Set_Appserver(String valueA, String valueB)
        {
            g_valueA = valueA;
            g_valueB = valueB;
            // Each call opens a new channel and aborts the one it replaces. The values are kept so
            // InicializaServer can reconnect.
            IKNmPisapWCF anterior = com;
            com = new ServiceWrapper<IKNmPisapWCF>(valueA, valueB).Channel;
            // The old channel is aborted only after the new one exists, so com holds a channel at
            // every point once first set.
            if (anterior != null)
                ((IClientChannel)anterior).Abort();
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {   
                // Stored before the call, so even a login that fails or throws is the one
                // InicializaServer replays later.
                g_data_in = p_data_in;
                int ret;
                // A non-array input throws InvalidCastException here, which the last clause turns
                // into a COMException with its message.
                object[] data_in = (object[])p_data_in;
                object[] data_out;
                ret = com.ProgramLogin(data_in, out data_out, out p_txtError);
                p_data_out = data_out;
                return ret;

            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce) 
            {   p_data_out = 0;
                // A dropped link or timeout is returned as data rather than thrown: p_data_out is
                // 0, the WCF message goes to p_txtError, and the result is 0, which
                // InicializaServer does not treat as failure.
                p_txtError = ce.Message;
                return 0;
            }
            catch(TimeoutException te)
            {   p_data_out = 0;
                p_txtError = te.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] gPDataIN;
            // DBNull is sent as {""}, as in AS_DataRequest; a non-array value fails the cast
            // before the try is entered.
            if (pDataIN is DBNull)
            {
                gPDataIN = new object[1];
                gPDataIN[0] = "";
            }
            else
                gPDataIN = (object[])pDataIN;
            try
            {
                int ret;
                object[] gPDataOUT;
                ret = com.Generic(gPDataIN, out gPDataOUT);
                pDataOUT = gPDataOUT;
                return ret;

            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // No reconnect is attempted; the channel is left as it is.
                throw new COMException(ce.GetType().FullName + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #region "Métodos implementados de IKNmPisap"

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // This method and the next four report a dropped link or timeout without
                // reconnecting, with two spaces between the type name and the text.
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try, so a non-array argument surfaces as a COMException
                // naming InvalidCastException.
                object[] arrPrograma = (object[])pArrPrograma;
                object[] lPDataOUT;
                com.BuscarPathProgramaArreglo(arrPrograma, pStParams, pStTipUsua, pStCodUsua, out lPDataOUT);
                pDataOUT = lPDataOUT;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
                object[] gDataIN = (object[])pDataIN;
                return com.GenerarRMT(gDataIN);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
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
                object[] pmDataIN = (object[])pDataIN;
                com.AsignaEmpresa(pmDataIN);
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] gDataIN = (object[])pDataIN;
                object[] gDataOUT;
                int retValor = com.EjecutarSQL(gDataIN, out gDataOUT, out pStError);
                pDataOUT = gDataOUT;
                return retValor;
            }
            catch(FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // The session is rebuilt for the next call, but the SQL is not sent again: it may
                // already have run on the server before the link dropped.
                InicializaServer();
                throw new COMException(ce.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                throw new COMException(te.GetType().FullName + "  " + Message);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int Procesar(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] lDataIn = (object[])pDataIn;
                object[] lDataOut;
               
                int ret = com.Procesar(lDataIn, out lDataOut, out pStError);
                pDataOut = lDataOut;
                return ret;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {   pDataOut=0;
                // As in ProgramLogin, a dropped link or timeout returns 0 with the message and no
                // reconnect, so the caller has to read pStError to notice it.
                pStError = ce.Message;
                return 0;
            }
            catch (TimeoutException te)
            {
                pDataOut = 0;
                pStError = te.Message;
                return 0;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        public int Progreso(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] lDataIn = (object[])pDataIn;
                object[] lDataOut;
                int ret = com.Progreso(lDataIn, out lDataOut, out pStError);
                pDataOut = lDataOut;
                return ret;
            }
            catch (FaultException fe)
            {
                throw new COMException(fe.Message);
            }
            catch (CommunicationException ce)
            {
                // Progreso is resent once on a rebuilt session after either a dropped link or a
                // timeout. The retry repeats the input cast and output copy from the try block.
                InicializaServer();
                object[] lDataIn = (object[])pDataIn;
                object[] lDataOut;
                int ret = com.Progreso(lDataIn, out lDataOut, out pStError);
                pDataOut = lDataOut;
                return ret;
            }
            catch (TimeoutException te)
            {
                InicializaServer();
                object[] lDataIn = (object[])pDataIn;
                object[] lDataOut;
                int ret = com.Progreso(lDataIn, out lDataOut, out pStError);
                pDataOut = lDataOut;
                return ret;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }
        #endregion

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }
        
    }
}
