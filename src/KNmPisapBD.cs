/*
 * Declares, under a fixed interface GUID, the COM interface for the non-provider calls that
 * KNmPisap forwards to the service; the AS_ methods are not part of it. Set_Appserver must be
 * called first, since the other methods use the channel it creates.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmPisapBD
{
    #region "Interface KNmPisapBD"
    [Guid("5162DEB3-8CE9-4E6D-B55F-DF4B50C033AE"), ComVisible(true)]
    public interface IKNmPisap
    {
        void Set_Appserver(String valueA, String valueB);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int Procesar(object pDataIn, out object pDataOut, out string pStError);
        int Progreso(object pDataIn, out object pDataOut, out string pStError);
    }
    #endregion
}
