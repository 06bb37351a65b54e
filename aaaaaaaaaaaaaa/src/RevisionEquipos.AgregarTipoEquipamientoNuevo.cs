// A copy of RevisionEquipos.AgregarTipoEquipamientoNuevo that has the server copy the equipment type
// to the centre (TipoEquipamiento.EjecutarProyectoCopiarTipoEquipamientoCentro, a server process that
// exists nowhere). RevisionEquipos.Manejadores.cs holds the version built, beside its handler class
// (AgregarTipoEquipamientoHandler). Left out of the build (see the csproj).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Datos;
using Entidades;
using Android.Views;
using System.Globalization;
using Negocio;
using Plugin.Media;
using Xamarin.Essentials;


namespace aaaaaaaaaaaaaa
{
	public partial class RevisionEquipos : Activity
    {
        /// <summary>
        /// Closes the confirmation, and if a connection is available, asks the server to copy the
        /// equipment type to this centre and zone. When the copy returns 1, the add screen opens.
        /// Any other result shows the message that came back.
        /// </summary>
        public void AgregarTipoEquipamientoNuevo(int pIdEquipo, TipoEquipamiento pTipoEquipamiento, Dialog pConfirmacion, int pRet = 0)
        {
            string mensaje = "";
            string mensaje_privolor = "";
            double dPorc = 0;

            try
            {
                pConfirmacion.Dismiss();

                // The connection is re-checked first, because the copy is done on the server. With
                // no connection the technician only gets a message.
                DataProvider.ResstablecerConexion(true);
                if (!DataProvider.Desconectado)
                {
                    string retorno = "";
                    int ret = 0;

                    UIHelper.CrearProgressBar("Telrator", "Agregando tipo de equipamiento a la revision, por favor espere...", 0, false, false, "Ocultar", false);

                    // The copy runs off the UI thread. The message is shown on the UI thread
                    // afterwards, and only when it is not empty.
                    Task.Factory.StartNew(async () =>
                    {
                        string texto_mensaje;
                        ret = await pTipoEquipamiento.EjecutarProyectoCopiarTipoEquipamientoCentro(pIdEquipo, oRevisionPlanificada.IdObjCentro, oZonaDetalleRevision.IdObjeto, oZonaDetalleRevision.IdObjZona, out texto_mensaje);

                        if (ret == 1)
                        {
                            AbrirPantallaAgregarEquipo(null, pIdEquipo, oTipoEquipamiento);
                        }
                        else
                        {
                            mensaje = texto_mensaje;
                        }
                    }).ContinueWith((task) =>
                    {
                        RunOnUiThread(() =>
                        {
                            if (mensaje != "")
                            {
                                Consola.MostrarMensaje(mensaje, "Telrator");
                            }
                        });

                    });
                }
                else
                {
                    Consola.MostrarMensaje("Se requiere conexion para agregar este tipo de equipamiento a la revision", "Telrator");
                }

            }
            catch (Exception)
            {
            }
        }
    }
}
