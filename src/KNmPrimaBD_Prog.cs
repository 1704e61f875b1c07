/*
 * Exposes a WCF service to COM clients. Each COM method converts its Variant arguments to the
 * object[] shapes the service contract expects, forwards the call over the shared channel in com,
 * and turns failures into COMException. Set_Appserver must run first, because the constructor
 * leaves com null. ProgramLogin should run next, because it stores the login input in g_data_in.
 * Several methods handle an inactivity timeout the same way: on CommunicationException, and in
 * some cases TimeoutException, they call InicializaServer, which rebuilds the channel and replays
 * that login, and then they retry the call once.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KNmPrimaBD.ServiceReference;
using KactusDiscovery;

namespace KNmPrimaBD
{
/// <summary>
/// COM contract for the operations outside Midas.IAppServer. Each member maps to the WCF operation
/// of the same name.
/// </summary>
[ComVisible(true)]
[Guid("FBF83B5D-846E-404D-832E-0A2D8F408C6C")]
public interface IKNmPrima
{
    void Set_Appserver(string pStServidor, string pStPuerto);
    int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
    int Generic(object pDataIN, out object pDataOUT);
    DateTime BuscarFechaServidor();
    void ActualizarSalidas(string pStCodProg);
    void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
    int GenerarRMT(object pDataIN);
    void AsignaEmpresa(object pDataIN);
    int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
}
    
/// <summary>
/// Client-side proxy registered for COM under a fixed ProgId and GUID. One instance owns one WCF
/// channel and the saved connection and login data needed to rebuild it.
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.AutoDual)]
[ProgId("KNmPrimaBD.KNmPrima")]
[Guid("0AB7D246-84CB-4CEC-AE94-29562945142D")]
public class KNmPrima : Midas.IAppServer, IKNmPrima, IDisposable
{

    /*definicion de variables globales como el response del server etc */
    private IKNmPrimaWCF com;

    /* Servicio global: NO BORRAR PARA VOLVER A INICIAR EL SERVIDOR*/
    private object g_data_in;
    /// <summary>
    /// Receives the output of the login replayed by InicializaServer; nothing else reads it.
    /// </summary>
    private object g_data_out;
    /// <summary>
    /// Error text from the replayed login; it becomes the COMException message when the relogin
    /// does not return 1.
    /// </summary>
    private string g_Txterror;
    /// <summary>
    /// Server and port from the last Set_Appserver call, reused by InicializaServer to open a fresh
    /// channel.
    /// </summary>
    private string g_Servidor;
    private string g_Puerto;
    /// <summary>
    /// Fixed user-facing text saying the inactivity time was exceeded. Several methods send it in
    /// place of the exception's own message for communication or timeout errors, after the
    /// exception type name.
    /// </summary>
    string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    #region "Interfaz Midas.IAppServer"
    #region "Funciones Delegadas para Midas.IAppServer"
    /// <summary>
    /// Forwards to the service and maps a null reply to DBNull.Value, so the COM caller receives a
    /// Variant null rather than a null reference. On CommunicationException or TimeoutException it
    /// rebuilds the session and retries once. An exception from that retry is not handled by the
    /// later catch clauses, so it leaves the method as thrown.
    /// </summary>
    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
        object Response;

        try
        {
            Response = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            if (Response == null)
                return DBNull.Value;
            else

                return Response;

        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException)
        {
            //Cuando pasa el tiempo de inactividad vuelvo a crear el servicio
            InicializaServer();
            Response = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            if (Response == null)
                return DBNull.Value;
            else
                return Response;
        }
        catch (System.TimeoutException)
        {
            //Cuando pasa el tiempo de inactividad vuelvo a crear el servicio
            InicializaServer();
            Response = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
            if (Response == null)
                return DBNull.Value;
            else
                return Response;
        }
        catch (Exception e)
        {
            // The type name and message are joined with no separator; a null com before
            // Set_Appserver surfaces here as a NullReferenceException name.
            throw new COMException(e.GetType().FullName + e.Message);
        }
    }

    /// <summary>
    /// Normalizes COM inputs before the call. A null CommandText becomes "". A DBNull Params
    /// becomes the one-element array {""}. An object[] is passed as is, and any other value is
    /// wrapped, so Params = 5 is sent as {5}.
    /// </summary>
    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
    {
        if (CommandText == null)
        {
            CommandText = "";
        }
        if (Params is DBNull)
        {
            Params = "";
        }
        object[] value;
        if ((Params is object[]) && !(Params is DBNull))
        {
            value = (object[])Params;
        }
        else
        {
            value = new object[1];
            value[0] = Params;
        }
        object Response;

        try
        {
            Response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref value, ref OwnerData);

            // The caller's Params is reset to "" after every successful call; changes the service
            // makes to value through its ref parameter are not copied back.
            Params = "";
            return Response;
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException)
        {
            //Cuando pasa el tiempo de inactividad vuelvo a crear el servicio
            InicializaServer();
            Response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref value, ref OwnerData);

            Params = "";
            return Response;
        }
        catch (System.TimeoutException)
        {
            //Cuando pasa el tiempo de inactividad vuelvo a crear el servicio
            InicializaServer();
            Response = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref value, ref OwnerData);

            Params = "";
            return Response;

        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName + e.Message);
        }
    }

    /// <summary>
    /// DBNull becomes {""}. Any other Data is cast to object[] outside the try, so a non-array
    /// value throws InvalidCastException directly rather than a COMException. Only
    /// CommunicationException triggers a relogin and retry; a timeout is reported with the fixed
    /// inactivity text.
    /// </summary>
    public object AS_DataRequest(string ProviderName, object Data)
    {
        object[] value;

        if (!(Data is DBNull))
        {
            value = (object[])Data;
        }
        else
        {
            value = new object[1];
            value[0] = "";
        }

        try
        {

            return com.AS_DataRequest(ProviderName, value);
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException)
        {
            //Cuando pasa el tiempo de inactividad vuelvo a crear el servicio
            InicializaServer();
            return com.AS_DataRequest(ProviderName, value);
        }
        catch (System.TimeoutException e)
        {
            throw new COMException(e.GetType().FullName + Message);
        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName + e.Message);
        }


    }


    /// <summary>
    /// Retries once after a relogin on CommunicationException; a timeout is raised as the type name
    /// followed by the inactivity text.
    /// </summary>
    public object AS_GetProviderNames()
    {

        try
        {
            return com.AS_GetProviderNames();
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException)
        {
            //Cuando pasa el tiempo de inactividad vuelvo a crear el servicio
            InicializaServer();
            return com.AS_GetProviderNames();
        }
        catch (System.TimeoutException e)
        {
            throw new COMException(e.GetType().FullName + Message);
        }
        catch (Exception e)
        {

            throw new COMException(e.GetType().FullName + e.Message);
        }
    }

    /// <summary>
    /// Same error handling as AS_GetProviderNames; OwnerData is passed by reference straight
    /// through to the service.
    /// </summary>
    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {

        try
        {

            return com.AS_GetParams(ProviderName, ref OwnerData);
        }
        catch (FaultException e)
        {

            throw new COMException(e.Message);
        }
        catch (CommunicationException)
        {
            //Cuando pasa el tiempo de inactividad vuelvo a crear el servicio
            InicializaServer();
            return com.AS_GetParams(ProviderName, ref OwnerData);
        }
        catch (System.TimeoutException e)
        {
            throw new COMException(e.GetType().FullName + Message);
        }
        catch (Exception e)
        {

            throw new COMException(e.GetType().FullName + e.Message);
        }
    }

    /// <summary>
    /// Same error handling as AS_GetProviderNames; Row is forwarded unconverted.
    /// </summary>
    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {

        try
        {

            return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException)
        {
            //Cuando pasa el tiempo de inactividad vuelvo a crear el servicio
            InicializaServer();
            return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
        }
        catch (System.TimeoutException e)
        {
            throw new COMException(e.GetType().FullName + Message);
        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName + e.Message);
        }


    }

    /// <summary>
    /// Unlike the other Midas calls, no error here triggers a relogin. A CommunicationException is
    /// raised as its own message, and a timeout as the type name followed by the inactivity text.
    /// </summary>
    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {

        try
        {
            com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException e)
        {
            throw new COMException(e.Message);
        }
        catch (System.TimeoutException e)
        {
            throw new COMException(e.GetType().FullName + Message);
        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName + e.Message);
        }


    }

    #endregion
    #endregion

    /// <summary>
    /// The input is saved in g_data_in before the call, so even a failed login becomes the data
    /// InicializaServer replays. Communication and timeout errors do not throw. They return 0, put
    /// the error text in p_txtError and set p_data_out to 0, and InicializaServer treats that 0 as
    /// a failed relogin.
    /// </summary>
    public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
    {
        try
        {
            g_data_in = p_data_in;
            object[] aDataIN = (object[])p_data_in;
            object[] pDataOUT;
            int liReturn = com.ProgramLogin(aDataIN, out pDataOUT, out p_txtError);
            p_data_out = pDataOUT;
            return liReturn;
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException e)
        {
            p_data_out = 0;
            p_txtError = e.Message;
            return 0;
        }
        catch (System.TimeoutException e)
        {
            p_data_out = 0;
            p_txtError = e.Message;
            return 0;
        }
        catch (Exception e)
        {
            throw new COMException(e.Message);
        }
    }

    /// <summary>
    /// A DBNull input becomes {""}, and anything else is cast to object[] before the try.
    /// Communication errors are not retried; both they and timeouts are reported with the
    /// inactivity text.
    /// </summary>
    public int Generic(object pDataIN, out object pDataOUT)
    {
        object[] aDataIN;
        if (pDataIN is DBNull)
        {
            aDataIN = new object[1];
            aDataIN[0] = "";
        }
        else
        {
            aDataIN = (object[])pDataIN;
        }

        try
        {
            object[] pDataOUT2;
            int liReturn = com.Generic(aDataIN, out pDataOUT2);
            pDataOUT = pDataOUT2;
            return liReturn;
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException e)
        {
            throw new COMException(e.GetType().FullName + Message);
        }
        catch (System.TimeoutException e)
        {
            throw new COMException(e.GetType().FullName + Message);
        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName + e.Message);
        }


    }

    /// <summary>
    /// Returns the service's date. The error messages here and in the following methods put two
    /// spaces between the type name and the text.
    /// </summary>
    public DateTime BuscarFechaServidor()
    {

        try
        {
            return com.BuscarFechaServidor();


        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException e)
        {
            throw new COMException(e.GetType().FullName + "  " + Message);
        }
        catch (System.TimeoutException e)
        {
            throw new COMException(e.GetType().FullName + "  " + Message);
        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName + "  " + e.Message);
        }


    }

    public void ActualizarSalidas(string pStCodProg)
    {

        try
        {
            com.ActualizarSalidas(pStCodProg);
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException e)
        {
            throw new COMException(e.GetType().FullName + "  " + Message);
        }
        catch (System.TimeoutException e)
        {
            throw new COMException(e.GetType().FullName + "  " + Message);
        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName + "  " + e.Message);
        }
    }

    /// <summary>
    /// The cast of pArrPrograma sits inside the try, so a non-array argument surfaces as a
    /// COMException naming InvalidCastException.
    /// </summary>
    public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
    {

        try
        {
            object[] aDataIN = (object[])pArrPrograma;
            object[] Data;
            com.BuscarPathProgramaArreglo(aDataIN, pStParams, pStTipUsua, pStCodUsua, out Data);
            pDataOUT = Data;
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException e)
        {
            throw new COMException(e.GetType().FullName + "  " + Message);
        }
        catch (System.TimeoutException e)
        {
            throw new COMException(e.GetType().FullName + "  " + Message);
        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName + "  " + e.Message);
        }
    }

    /// <summary>
    /// Returns the service's integer result unchanged. Communication and timeout errors are
    /// reported with the inactivity text instead of being retried.
    /// </summary>
    public int GenerarRMT(object pDataIN)
    {

        try
        {
            object[] aDataIN = (object[])pDataIN;
            return com.GenerarRMT(aDataIN);
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException e)
        {
            throw new COMException(e.GetType().FullName + "  " + Message);
        }
        catch (System.TimeoutException e)
        {
            throw new COMException(e.GetType().FullName + "  " + Message);
        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName + "  " + e.Message);
        }
    }

    /// <summary>
    /// Forwards the company data. The cast and the error handling match GenerarRMT.
    /// </summary>
    public void AsignaEmpresa(object pDataIN)
    {

        try
        {
            object[] aDataIN = (object[])pDataIN;
            com.AsignaEmpresa(aDataIN);
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch (CommunicationException e)
        {
            throw new COMException(e.GetType().FullName + "  " + Message);
        }
        catch (System.TimeoutException e)
        {
            throw new COMException(e.GetType().FullName + "  " + Message);
        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName + "  " + e.Message);
        }

    }


    /// <summary>
    /// On a communication or timeout error it relogs in through InicializaServer, then repeats the
    /// cast and the call once. The out parameters are set only by a call that completes; every
    /// other path throws.
    /// </summary>
    public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
    {

        try
        {
            object[] aDataIN = (object[])pDataIN;
            object[] pDataOUT2;
            int liResultado = com.EjecutarSQL(aDataIN, out pDataOUT2, out pStError);
            pDataOUT = pDataOUT2; // Castear objeto
            return liResultado;
        }
        catch (FaultException e)
        {
            throw new COMException(e.Message);
        }
        catch(CommunicationException) {
            // Cuando pasa el tiempo de inactividad vuelvo a crear el servicio

            InicializaServer();
            object[] aDataIN = (object[])pDataIN;
            object[] pDataOUT2;
            int liResultado = com.EjecutarSQL(aDataIN, out pDataOUT2, out pStError);
            pDataOUT = pDataOUT2; // Castear objeto
            return liResultado;
        }
        catch(TimeoutException) {
            // Cuando pasa el tiempo de inactividad vuelvo a crear el servicio

            InicializaServer();
            object[] aDataIN = (object[])pDataIN;
            object[] pDataOUT2;
            int liResultado = com.EjecutarSQL(aDataIN, out pDataOUT2, out pStError);
            pDataOUT = pDataOUT2; // Castear objeto
            return liResultado;
        }
        catch (Exception e)
        {
            throw new COMException(e.GetType().FullName +"  " + e.Message);
        }

    }
        

    /// <summary>
    /// Leaves com null, so any service call made before Set_Appserver fails with a
    /// NullReferenceException wrapped in a COMException.
    /// </summary>
    public KNmPrima() {
        //Constructor
    }
    
    /// <summary>
    /// Rebuilds the channel from the stored server and port, then replays the login. Both values
    /// come from earlier Set_Appserver and ProgramLogin calls on this instance.
    /// </summary>
    private void InicializaServer() {
        Set_Appserver(g_Servidor, g_Puerto);
       // The login is replayed with the input saved by the last ProgramLogin call; a return other
       // than 1 is treated as failure and its error text is raised to the COM caller, so the retried
       // operation never runs on a failed relogin. If ProgramLogin was never called, g_data_in is
       // null and the relogin fails before the retry.
       if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) != 1)
       {
          // The error text here comes from the replayed ProgramLogin, for example a communication
          // message when the new channel cannot reach the server either.
          throw new COMException(g_Txterror);
        }
    }

    /// <summary>
    /// Storing the server and port first lets InicializaServer recreate the same connection later
    /// without the caller.
    /// </summary>
    public void Set_Appserver(string pStServidor, string pStPuerto) {
        g_Servidor = pStServidor;
        g_Puerto = pStPuerto;
        // The previous channel is aborted before it is replaced; Dispose closes or aborts the
        // current channel.
        if (com != null)
        {
            ((IClientChannel)(com)).Abort();
        }
        // Only the Channel of the ServiceWrapper built for this server and port is kept; later
        // calls cast it to IClientChannel to abort or close it.
        com = new ServiceWrapper<KNmPrimaBD.ServiceReference.IKNmPrimaWCF>(pStServidor, pStPuerto).Channel;
    }

    private void OnChannelFaulted(object sender, EventArgs e) {
    }

    /// <summary>
    /// A faulted WCF channel cannot be closed gracefully, because Close on it throws, so it is
    /// aborted instead. Any other state gets an orderly Close.
    /// </summary>
    public void Dispose() {
        if (com != null)
        {
            if (((IClientChannel)(com)).State == CommunicationState.Faulted)
            {
                ((IClientChannel)(com)).Abort();
            }
            else
            {
                ((IClientChannel)(com)).Close();
            }
        }
    }
}
}
