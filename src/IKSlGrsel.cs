/*
 * Declares the COM-visible contract that clients call. Set_Appserver stores the endpoint values
 * and must run first, and ProgramLogin sends the login payload. The other methods pass object
 * arrays and strings through, and report results in return codes and out parameters.
 */
using System;
using System.Runtime.InteropServices;

namespace KSlGrselBD
{
    [ComVisible(true)]
    [Guid("B3054382-55FE-45EE-A6A9-9DFF7262E235")]
    public interface IKSlGrsel
    {
        void Set_Appserver(string valueA, string valueB);

        //Metodos comunes
        int ProgramLogin(Object p_data_in, out Object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(Object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
