/*
 * COM-visible interface that KBpSolpr implements alongside the Midas provider calls. Each member
 * forwards to the matching operation of the sessioned service contract, with object arguments cast
 * to object arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace KBpSolprBD
{
    /// <summary>
    /// COM clients bind to this fixed Guid, so changing it breaks clients built against the
    /// existing one.
    /// </summary>
    [ComVisible(true), Guid("ED659AF9-B4E7-4706-A15A-B7819FAE3F46")]
    public interface IKBpSolpr
    {
        void Set_Appserver(string server, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
