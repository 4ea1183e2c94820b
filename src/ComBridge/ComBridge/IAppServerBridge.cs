/*
 * Declares the dual COM interface, with a fixed GUID, for setting up the connection and for the
 * array-based operations; AppServerBridge implements it by forwarding each member to its WCF
 * channel.
 */
using System;
using System.Runtime.InteropServices;

namespace ComBridge
{
    [Guid("F8D1D1D0-D028-4D89-A7F7-F59A10C53038")]
    [ComVisible(true)]
    public interface IAppServerBridge
    {
        /// <summary>
        /// Must be called first, because it creates the channel that all other members use.
        /// </summary>
        void Set_Appserver(string host, string port);
        #region Metodos

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out Object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        int CalBase(object pDataIn, out object pDataOut, out string pStError);
        #endregion
    }
}
