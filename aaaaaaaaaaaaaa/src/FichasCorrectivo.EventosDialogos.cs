/*
 * Handles events from the corrective-maintenance form's dialogs and pickers. It closes the
 * add-work dialog and releases the rotation lock, opens a gallery chooser, and takes a rear-camera
 * photo that is then passed to GuardarFoto on the UI thread. It also records the selected
 * technician's id. The handlers share the dialogAgregarTrabajo, documento_seleccionado and
 * IdObjTecnico fields and use oActivity as their host.
 */
using System;

using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Datos;
using Android.Content.Res;
using Entidades;
using Negocio;
using Plugin.Media.Abstractions;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;
using System.IO;
using Android.Provider;
using FlatUI;
using Android.Views;
using Java.Lang;
using Android.Views.InputMethods;

namespace aaaaaaaaaaaaaa
{
    public partial class FichasCorrectivo
    {
        #region Variables
        void CerrarDialogoAgregarTrabajo_Click(object a, EventArgs b)
        {
            // The null check makes repeated close clicks harmless, and clearing the field lets the
            // next open build a fresh dialog; the rotation unlock runs even when no dialog was
            // open.
            if (dialogAgregarTrabajo != null)
            {
                dialogAgregarTrabajo.Dismiss();
                dialogAgregarTrabajo = null;
            }
            Global.QuitarFijacionRotacion(oActivity);
        }

        void SeleccionarImagen_Click(object a, EventArgs b)
        {
            try
            {
                // Clears any earlier selection before the chooser opens; the picked image comes
                // back through the activity's result callback under request code 0.
                documento_seleccionado = null;
                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                oActivity.StartActivityForResult(Intent.CreateChooser(intent, "Seleccione imagen"), 0);
            }
            catch (System.Exception)
            {
            }
        }

        void TomarFoto_Click(object a, EventArgs b)
        {

            GuardarFotoActual();

        }
        /// <summary>
        /// Being async void, TomarFoto_Click returns before the capture finishes, and the caller
        /// cannot observe its exceptions.
        /// </summary>
        async void GuardarFotoActual()
        {
            Plugin.Media.Abstractions.MediaFile file = null;
            try
            {
                file =
                        await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            Directory = "Telrator",
                            SaveToAlbum = false,
                            CompressionQuality = 40,
                            CustomPhotoSize = 50,
                            PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium,
                            MaxWidthHeight = 2000,
                            DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Rear
                        });
            }
            catch (System.Exception ex)
            {
                // If the capture throws, file stays null, so the UI-thread block below does
                // nothing.
                Datos.Consola.WriteLine("Error al tomar foto de atributo:" + ex.Message);
            }
            oActivity.RunOnUiThread(() =>
            {
                try
                {
                    if (file != null)
                    {
                        int IdTipo = IDPrincipal;
                        Dialog dialog = null;
                        // IDPrincipal goes in as the type id, and a null dialog is passed by ref.
                        GuardarFoto(file, 0, IdTipo, 1002, ref dialog);
                    }
                }
                catch (System.Exception)
                {
                }
            });
        }

        void Tecnico_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                // Uses the item id as an index into oListTecnico; a bad index or a non-numeric
                // IdObjeto is swallowed, leaving IdObjTecnico unchanged.
                IdObjTecnico = Convert.ToInt32(oListTecnico[(int)e.Id].IdObjeto);
            }
            catch (System.Exception)
            {
            }
        }
        #endregion
        #region class
        /// <summary>
        /// Carries one arbitrary object, exposed read-only through Parameter.
        /// </summary>
        public class SelectItemComboEventArgs : EventArgs
        {
            private object _o;

            public SelectItemComboEventArgs(object o)
            {
                _o = o;
            }

            public object Parameter
            {
                get
                {
                    return _o;
                }
            }


        }

        /// <summary>
        /// Lista de equipos en el Correctivo
        /// </summary>
        [Activity()]
        class ListadoEquiposCorrectivo : ListadoCorrectivos<AccionCorrectivaEquipamiento>
        {
        }
        #endregion
    }
}
