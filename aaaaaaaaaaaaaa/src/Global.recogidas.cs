using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Widget;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>The globals the pickup, delivery and notice screens read.</summary>
    public static partial class Global
    {
        /// <summary>Which end of a date range a date picker is choosing.</summary>
        public enum enum_TipoFecha { Desde = 1, Hasta = 2 }

        public static void OcultarProgressBar()
        {
            UIHelper.FinalizarProgressBar();
        }

        public static void MostrarMensaje(string pMensaje, string pTitulo)
        {
            Consola.MostrarMensaje(pMensaje, pTitulo);
        }

        /// <summary>The text between single quotes, for a filter: 12 gives '12'.</summary>
        public static string PonerComillaSimple(this string pTexto)
        {
            return "'" + pTexto + "'";
        }

        /// <summary>
        /// Shows the centre's notes to edit them, with the equipment types of the job (and of the
        /// centre) listed under them; Aceptar keeps the new notes in the centre.
        /// </summary>
        public static void EditarObservacionCentro(Activity pActivity, Centro pCentro, List<TipoEquipamiento> pEquiposCentro = null, List<TipoEquipamiento> pTiposEquipamiento = null, bool pMostrarTipos = false)
        {
            var oTexto = new EditText(pActivity) { Text = pCentro.Observacion, Id = Resource.Id.txtObservacionCentro };
            var oContenido = new LinearLayout(pActivity) { Orientation = Orientation.Vertical };
            oContenido.AddView(oTexto);
            if (pMostrarTipos)
                foreach (TipoEquipamiento oTipo in (pTiposEquipamiento ?? new List<TipoEquipamiento>()).Concat(pEquiposCentro ?? new List<TipoEquipamiento>()))
                    oContenido.AddView(new TextView(pActivity) { Text = oTipo.Descripcion });
            new AlertDialog.Builder(pActivity)
                .SetTitle("Observaciones de " + pCentro.Descripcion)
                .SetView(oContenido)
                .SetPositiveButton("Aceptar", delegate
                {
                    pCentro.Observacion = oTexto.Text;
                    new CentroNE().Guardar(ref pCentro);
                    GuardarCambiosLocalesGeneralDirecto(false);
                })
                .SetNegativeButton("Cancelar", delegate { })
                .Show();
        }
    }
}
