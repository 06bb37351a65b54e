using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Widget;
using Entidades;
using Negocio;

namespace aaaaaaaaaaaaaa
{
    /// <summary>
    /// The members of Global that the equipment screens (RevisionEquipos and its adapters) call.
    /// </summary>
    public static partial class Global
    {
        /// <summary>Raised when a code read on a screen finds an equipment of its list.</summary>
        public static event EventHandler EquipoEncontrado;

        public class EquipoEncontradoArgs : EventArgs
        {
            public Equipamiento Equipamiento { get; set; }
        }

        public static ConfigApp oConfig
        {
            get { return new ConfigNE().Get(); }
        }

        /// <summary>
        /// A barcode reader types the code into a dialog like a keyboard. The code is searched in
        /// the centre's equipment and, when it is one of pEquipos, EquipoEncontrado is raised.
        /// </summary>
        public static void LecturaCodigoPistola(Activity pActivity, int pIdCentro, TipoEquipamiento pTipoEquipamiento, List<Equipamiento> pEquipos)
        {
            FijarRotacion(pActivity);
            EditText txtCodigo = new EditText(pActivity);
            new AlertDialog.Builder(pActivity)
                .SetTitle("Lea el código del equipo")
                .SetView(txtCodigo)
                .SetPositiveButton("Buscar", async delegate
                {
                    int[] ids = await new EquipamientoNE().BuscarEquipoGlobalAsyc(txtCodigo.Text.Trim(), pIdCentro);
                    Equipamiento oEquipo = pEquipos.FirstOrDefault(e => ids != null && ids.Contains(e.IdObjeto));
                    if (oEquipo != null)
                    {
                        EquipoEncontrado?.Invoke(pActivity, new EquipoEncontradoArgs { Equipamiento = oEquipo });
                        return;
                    }
                    QuitarFijacionRotacion(pActivity);
                    Consola.MostrarMensaje("No se ha encontrado el equipo en la lista", "Telrator", 0, true);
                })
                .SetNegativeButton("Cancelar", delegate { QuitarFijacionRotacion(pActivity); })
                .Show();
        }

        /// <summary>Shows pCantidad on the icon as its badge.</summary>
        public static void CrearBurbujaEnIcono(Activity pActivity, ImageView pIcono, int pCantidad, int pFondo, int pTamano, int pMargenX, int pMargenY)
        {
            pActivity.RunOnUiThread(() => pIcono.ContentDescription = pCantidad.ToString());
        }

        /// <summary>The bytes of a photo taken with the media plugin.</summary>
        public static async Task<byte[]> getBytesMediaFileAsync(Plugin.Media.Abstractions.MediaFile pArchivo)
        {
            using (System.IO.Stream origen = pArchivo.GetStream())
            using (System.IO.MemoryStream destino = new System.IO.MemoryStream())
            {
                await origen.CopyToAsync(destino);
                return destino.ToArray();
            }
        }

        /// <summary>The bytes of the photo the camera left at pImageUri; null when there is none.</summary>
        public static byte[] CrearImagenCapturada(string pImageUri, Activity pActivity)
        {
            string ruta = Android.Net.Uri.Parse(pImageUri).Path;
            return System.IO.File.Exists(ruta) ? System.IO.File.ReadAllBytes(ruta) : null;
        }

        public static void EliminarArchivosDirectorio(Java.IO.File pDirectorio)
        {
            Negocio.Global.EliminarArchivosDirectorio(pDirectorio);
        }

        /// <summary>The equipment-type tables of the store.</summary>
        public static TablesManager GetTablesManager()
        {
            return new TablesManager();
        }

        /// <summary>The name of the detail view last shown (SetActiveView).</summary>
        public static string ActiveView { get; private set; }

        public static void SetActiveView(string pVista)
        {
            ActiveView = pVista;
        }

        /// <summary>Starts the data layer's timing clock (Negocio.Global.StartClock); the flag doesn't change that here.</summary>
        public static void StartClock(bool pFlag)
        {
            Negocio.Global.StartClock("");
        }
    }
}
