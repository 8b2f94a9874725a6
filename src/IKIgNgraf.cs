/*
 * Declares the COM-visible contract, under a fixed GUID, through which COM clients choose a
 * server, log in and pass object arrays to remote operations.
 */
using System;

namespace KIgNgrafBD
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.GuidAttribute("A544E76A-CD8B-40BD-B295-CF58444D4F52")]
    public interface IKIgNgraf
    {
        void Set_Appserver(string host, string port);


        /// <summary>
        /// The implementing class treats a non-zero result as failure and uses p_txtError as its
        /// message.
        /// </summary>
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
