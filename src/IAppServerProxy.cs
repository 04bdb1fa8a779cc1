using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ClientGateway
{
    /// <summary>
    /// Define las acciones básicas del ApplicationServer COM AppServerProxy.
    /// Se debe hacer el mapeo a interfaz dual para el lenguaje Visual Basic.
    /// </summary>
    [ComVisible(true)]    
    [Guid("7a9f667a-dbe6-4615-a887-ae4f8c8be8c1")]
    public interface IAppServerProxy
    {

        //Métodos específicos del negocio

        void Set_Appserver(string valueA, string valueB);

        /// <summary>
        /// The input must be an object[]. Returns the server's result code, where 1 means failure
        /// for reconnects.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// DBNull input is allowed and sent as a single empty string.
        /// </summary>
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Reconnects once and retries on connection loss or timeout.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
