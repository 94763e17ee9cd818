/*
 * Declares a COM-visible interface whose methods match operations of the session-based service
 * contract below by name, taking plain object where that contract takes object arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmRbareBD
{
    /// <summary>
    /// COM clients bind to this fixed Guid, so changing it breaks existing callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("3DFEF5EF-B33F-44BF-BCFE-F40AF27EB466")]
    public interface IKNmRbare
    {
        void Set_Appserver(string host, string port);

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
