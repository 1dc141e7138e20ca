/*
 * Declares the COM-visible interface, under a fixed GUID, through which COM callers set the
 * server, log in and make the business calls. Array arguments are typed as plain object here; the
 * implementation casts them to the typed arrays the service contract needs.
 */
using KRlMotsoBD.ServiceReference;
using System;
using System.Runtime.InteropServices;

namespace KRlMotsoBD
{
    [ComVisible(true)]
    [Guid("4A6321C8-4EBB-4C3C-9272-F0B508DD336B")]
    public interface IRemoteBridge
    {
        void Set_Appserver(string servidor, string servicio);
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
