using System;
using Android.App;
using Entidades;

namespace privoLor
{
    /// <summary>The client's credit-risk check against the ERP (privoLor), asked of the web service.</summary>
    public static class Global
    {
        /// <summary>Raised when a risk check ends.</summary>
        public static event EventHandler FinVerificaRiestgoCliente;

        /// <summary>
        /// Asks the server whether the centre's client may be worked for (pTipoEntidad: the kind of document).
        /// pBloquear says whether it is blocked and pMensaje why; returns false when the check could not be made.
        /// </summary>
        public static bool VerificarRiesgosCliente(Centro pCentro, string pTipoEntidad, Activity pActivity, out bool pBloquear, out string pMensaje)
        {
            bool bHecho = true;
            try
            {
                Sincronizacion.SyncroServiceCliente.GetRiesgoCliente(pCentro.IdObjCliente, pCentro.IdObjEmpresa, pTipoEntidad, out pBloquear, out pMensaje);
            }
            catch (Exception ex)
            {
                pBloquear = false;
                pMensaje = ex.Message;
                bHecho = false;
            }
            FinVerificaRiestgoCliente?.Invoke(pActivity, EventArgs.Empty);
            return bHecho;
        }
    }
}
