using System;
using System.Runtime.InteropServices;

namespace KgnmonedBD
{
    /// <summary>
    /// Interfaz de comunicacion moned con kactus
    /// </summary>
    [Guid("CFA60D1B-3BC2-4334-A609-71D27B6F1957")]
    [ComVisible(true)]
    public interface IKgnmoned
    {
        /// <summary>
        /// Must be called before any other member: it builds the service channel and keeps the
        /// addresses used to reconnect later.
        /// </summary>
        void Set_Appserver(string valueA,string valueB);
        /// <summary>
        /// Genera el login del programa
        /// </summary>
        /// <param name="p_data_in"></param>
        /// <param name="p_data_out"></param>
        /// <param name="p_txtError"></param>
        /// <returns></returns>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        /// <summary>
        /// Invocador generico de metodos
        /// </summary>
        /// <param name="pDataIN"></param>
        /// <param name="pDataOUT"></param>
        /// <returns></returns>
        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Buscar fecha de servidor
        /// </summary>
        /// <returns></returns>
        DateTime BuscarFechaServidor();

        /// <summary>
        /// Actualizar registro en Salida
        /// </summary>
        /// <param name="pStCodProg"></param>
        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Buscar el path del programa y la key base de datos
        /// </summary>
        /// <param name="pArrPrograma"></param>
        /// <param name="pStParams"></param>
        /// <param name="pStTipUsua"></param>
        /// <param name="pStCodUsua"></param>
        /// <param name="pDataOUT"></param>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// Takes an object array. Any other type is rejected with a COMException.
        /// </summary>
        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Takes an object array. This call is never retried after a dropped connection.
        /// </summary>
        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Takes an object array. After a dropped connection or timeout it reconnects, logs in
        /// again with the last login data and runs the statement once more.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
}
