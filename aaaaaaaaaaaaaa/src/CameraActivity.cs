/*
 * Captures a photo through an external camera app, shows a resized preview, and on save compresses
 * it to JPEG bytes that the business layer stores as a new capture for the current revision and
 * equipment. A client-server sync runs before the activity closes. OnCreate reads the ids from the
 * launching intent and wires the buttons. TakeAPicture picks a fresh path in _file, which
 * OnActivityResult and both save handlers read later. Saving runs on a background task behind the
 * dialog held in _progressDialog, and its continuation returns to the UI thread to close that
 * dialog and either show the error or finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using System.Collections;
using System.IO;
using Entidades;
using System.Threading.Tasks;
using Android.Graphics;
using SignaturePad;
using Camera = Android.Hardware.Camera;

namespace aaaaaaaaaaaaaa
{
	[Activity(Label = "TELRATOR - Capturar imagen")]
	public class CameraActivity : Activity
	{
		/// <summary>
		/// Used from background tasks in Guardar to persist each capture.
		/// </summary>
		Negocio.CapturaRevisionNE oCapturaNE = new Negocio.CapturaRevisionNE();
		/// <summary>
		/// Pictures/Telrator folder, set once in OnCreate. _file is replaced on every press of the
		/// capture button, so it always points at the latest capture.
		/// </summary>
		Java.IO.File _dir;
		Java.IO.File _file;
		ImageView _imageView;
		private PictureCallback callbackpicture = new PictureCallback();
		private ShutterCallback callbackShutter = new ShutterCallback();
		private Camera mCamera;
		/// <summary>
		/// These three ids come from intent extras and are 0 when the launching intent lacks them;
		/// they are passed unchanged to every saved capture.
		/// </summary>
		private int idRevision;
		private int idEquipo;
		private int IdAtributoRevisionActual;
		/// <summary>
		/// Holds at most one dialog at a time: CrearProgressBar assigns it and FinalizarProgressBar
		/// disposes and nulls it.
		/// </summary>
		private ProgressDialog _progressDialog;
		/// <summary>
		/// Neither requestCode nor resultCode is read here. Whether a usable photo exists is
		/// decided only by whether the file at _file decodes to a bitmap.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			//Guardar la captura en el telefono
			Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
			// Asks the media scanner to index the new file so it appears in the device gallery.
			Android.Net.Uri contentUri = Android.Net.Uri.FromFile(_file); mediaScanIntent.SetData(contentUri);
			this.SendBroadcast(mediaScanIntent);

			// The preview is bounded by the image view's current height and the full screen width.
			int height = _imageView.Height;
			int width = Resources.DisplayMetrics.WidthPixels;
			using (Bitmap bitmap = BitmapHelpers.LoadAndResizeBitmap(_file.Path, width, height))
			{
				// Dispose of the Java side bitmap.
				BitmapHelpers.RecycleBitmap(_imageView);

				_imageView.SetImageBitmap(bitmap);

				// Save is enabled only while the last capture's photo decodes; cancelling the
				// camera disables it.
				if (bitmap != null)
				{
					Button buttonGuardar = FindViewById<Button>(Resource.Id.btnGuardarImagen);
					(buttonGuardar as View).Enabled = true;
					buttonGuardar.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.Btn_green_seleccionada));
				}
				else
				{
					FindViewById<Button>(Resource.Id.btnGuardarImagen).Enabled = false;
				}
			}
		}
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			try
			{
				this.Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
				SetContentView(Resource.Layout.activity_camera);

				Consola.SetContext(this);

				// Read before any button is wired, so both save handlers see these values.
				IdAtributoRevisionActual = Intent.GetIntExtra("IdAtributoRevision", 0);
				idRevision = Intent.GetIntExtra("IdRevision", 0);
				idEquipo = Intent.GetIntExtra("IdEquipo", 0);

				Button buttonGuardar = FindViewById<Button>(Resource.Id.btnGuardarImagen);
				// Save stays disabled until OnActivityResult decodes a photo, so Guardar never
				// runs before _file has been set.
				buttonGuardar.Enabled = false;

				// When no app handles the capture intent, no click handlers are attached and the
				// buttons do nothing.
				if (IsThereAnAppToTakePictures())
				{
					CreateDirectoryForPictures();
					var button = FindViewById<Button>(Resource.Id.btnTomarFoto);

					_imageView = FindViewById<ImageView>(Resource.Id.imageView);
					button.Click += TakeAPicture;
					buttonGuardar.Click += Guardar;
					var buttonCancelar = FindViewById<Button>(Resource.Id.btnCancelar);
					buttonCancelar.Click += Cancelar;
				}
			}
			catch (Exception ex)
			{
				Consola.MostrarMensaje(ex.Message.ToString(), "Telrator", (int)ToastLength.Short, true, false, false, false);
			}
		}

		private void CreateDirectoryForPictures()
		{
			// Mkdirs also creates any missing parent folders.
			_dir = new Java.IO.File(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "Telrator");
			if (!_dir.Exists())
			{
				_dir.Mkdirs();
			}
		}

		private bool IsThereAnAppToTakePictures()
		{
			try
			{
				Intent intent = new Intent(MediaStore.ActionImageCapture);
				// True only when at least one activity can handle ActionImageCapture.
				IList<ResolveInfo> availableActivities = PackageManager.QueryIntentActivities(intent, PackageInfoFlags.Activities);
				return availableActivities != null && availableActivities.Count > 0;
			}
			catch (Exception ex)
			{
				Consola.MostrarMensaje(ex.Message.ToString(), "Telrator", (int)ToastLength.Short, true, false, false, false);
				return false;
			}
		}

		private void TakeAPicture(object sender, EventArgs eventArgs)
		{
			try
			{
				Intent intent = new Intent(MediaStore.ActionImageCapture);
				// A new GUID per capture gives each photo its own file name, so earlier captures
				// are never overwritten.
				_file = new Java.IO.File(_dir, String.Format("telrator_screenshot_{0}.jpg", System.Guid.NewGuid()));
				// ExtraOutput makes the camera app write the full-size image to _file instead of
				// returning only a thumbnail.
				intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(_file));
				StartActivityForResult(intent, 0);
			}
			catch (Exception ex)
			{
				Consola.MostrarMensaje(ex.Message.ToString(), "Telrator", (int)ToastLength.Short, true, false, false, false);
			}
		}
		/// <summary>
		/// Returns null when the camera cannot be opened, because the exception is swallowed.
		/// </summary>
		public Camera getInstanceCamera()
		{
			Camera c = null;
			try
			{
				c = Android.Hardware.Camera.Open();
			}
			catch (Exception)
			{
			}
			return c;
		}
		private void Cancelar(object sender, EventArgs eventArgs)
		{
			Finish();
		}
		/// <summary>
		/// Opens a dialog with two ways to save. The save button stores the typed observation at
		/// JPEG quality 40. The discard button still saves the photo, but with an empty observation
		/// and quality 50. Both then run the same sync.
		/// </summary>
		private void Guardar(object sender, EventArgs eventArgs)
		{
			try
			{
				// Both handlers capture these progress values and pass them by ref into the sync.
				double dPorcGeneral = 0;
				double dPorc = 0;

				Dialog dialogTexto = new TelratorDialog(this, (int)TelratorDialog.TipoDialogo.Cualquiera);
				dialogTexto.SetTitle("Observaciones de imagen");
				dialogTexto.SetCancelable(true);
				dialogTexto.SetContentView(Resource.Layout.DialogTextBoxGuardarImagen);

				dPorc = 0;


				((Button)dialogTexto.FindViewById(Resource.Id.dialogButtonGuardarDialogTexto)).Click += (a, b) => {
					try
					{
						// Decodes the full-size file written by the camera app, not the resized
						// preview bitmap.
						Android.Graphics.Bitmap bitmaptmp = BitmapFactory.DecodeStream(this.ContentResolver.OpenInputStream(Android.Net.Uri.FromFile(_file)));

						// convert the image to byte[]
						byte[] bitmapData = null;
						using (var ms = new System.IO.MemoryStream())
						{
							// Quality 40 on the 0 to 100 JPEG scale trades detail for a smaller
							// payload to store and sync.
							bitmaptmp.Compress(Bitmap.CompressFormat.Jpeg, 40, ms);
							bitmapData = ms.ToArray();
						}

						bitmaptmp.Dispose();

						// verificar si requiere sincronizar mapeo local
						bool bRequiereSincronizarZona = false;

						Android.Widget.TextView edValor = dialogTexto.FindViewById<Android.Widget.TextView>(Resource.Id.editText_observacion);

						// pMax is 0 and pMostrarAvance is false, so no horizontal bar is set up
						// and the dialog only shows the message.
						CrearProgressBar("Guardando imagen", "Por favor espere...", 0, false);
						Task.Factory.StartNew(() =>
						{
							// The capture is stored first; the sync that follows is then able to
							// include it.
							oCapturaNE.GuardarNuevaCapturaEquipo(idRevision, DataProvider.IdObjTecnico, idEquipo, edValor.Text, bitmapData, IdAtributoRevisionActual, 0, 0, "", "o");
							string sMensaje = "";
							string mensaje_privolor = "";
							DateTimeOffset? UltimaRevisionFechaHoraLocal = null;

							// Its ref outputs are not read afterwards; only an exception affects
							// the flow, by faulting the task.
							DataProvider.UpdateSincroClienteServidor("", 0, ref UltimaRevisionFechaHoraLocal,
								ref bRequiereSincronizarZona, false, ref dPorc, ref dPorcGeneral, ref sMensaje, ref mensaje_privolor, true);
						}).ContinueWith((task) =>
						{
							// ContinueWith runs off the UI thread, so the dialogs must be touched
							// through RunOnUiThread.
							RunOnUiThread(() =>
							{
								FinalizarProgressBar();
								// On failure the text dialog stays open and the activity stays
								// alive, so the user can press save again.
								if (task.IsFaulted)
								{
									Consola.MostrarMensaje(task.Exception.GetBaseException().Message, "Telrator", (int)ToastLength.Short, true, false, false, false);
									return;
								}
								dialogTexto.Dismiss();
								Finish();
							});

						});
					}
					catch (Exception ex)
					{
						// Catches only errors raised before the task starts, such as a failed
						// decode or compression. They are logged, not shown to the user.
						Consola.WriteLine(ex.Message);
					}
				};

				((Button)dialogTexto.FindViewById(Resource.Id.dialogButtonDescartar)).Click += (a, b) => {
					// Unlike the save button, this handler has no try block of its own. A decode
					// failure here propagates out of the click event.
					Android.Graphics.Bitmap bitmaptmp = BitmapFactory.DecodeStream(this.ContentResolver.OpenInputStream(Android.Net.Uri.FromFile(_file)));

					// convert the image to byte[]
					byte[] bitmapData = null;
					using (var ms = new System.IO.MemoryStream())
					{
						bitmaptmp.Compress(Bitmap.CompressFormat.Jpeg, 50, ms);
						bitmapData = ms.ToArray();
					}
					bitmaptmp.Dispose();

					string mensaje_privolor = "";
					bool bRequiereSincronizarZona = false;

					CrearProgressBar("Guardando imagen", "Por favor espere...", 0, false);
					Task.Factory.StartNew(() =>
					{
						oCapturaNE.GuardarNuevaCapturaEquipo(idRevision, DataProvider.IdObjTecnico, idEquipo, "", bitmapData, IdAtributoRevisionActual, 0, 0, "", "o");

						string sMensaje = "";
						DateTimeOffset? UltimaRevisionFechaHoraLocal = null;

						DataProvider.UpdateSincroClienteServidor("", 0, ref UltimaRevisionFechaHoraLocal,
							ref bRequiereSincronizarZona, false, ref dPorc, ref dPorcGeneral, ref sMensaje, ref mensaje_privolor, true);
					}).ContinueWith((task) =>
					{
						RunOnUiThread(() =>
						{
							FinalizarProgressBar();
							if (task.IsFaulted)
							{
								Consola.MostrarMensaje(task.Exception.GetBaseException().Message, "Telrator", (int)ToastLength.Short, true, false, false, false);
								return;
							}
							dialogTexto.Dismiss();
							Finish();
						});

					});
				};

				dialogTexto.Show();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// With pMostrarAvance true, the dialog shows a horizontal bar from 0 to pMax. Otherwise it
		/// keeps the default style with only the title and message.
		/// </summary>
		public void CrearProgressBar(string pTitulo, string pMensaje, int pMax, bool pMostrarAvance = true)
		{
			_progressDialog = new ProgressDialog(this) { Indeterminate = false };
			_progressDialog.SetTitle(pTitulo);
			_progressDialog.SetMessage(pMensaje);
			if (pMostrarAvance)
			{
				_progressDialog.Max = pMax; // Maximum value
				_progressDialog.Progress = 0; // Minimum value
				_progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
			}

			_progressDialog.Show();
		}

		// Actualiza el avance de la barra
		public void AvanzarProgressBar()
		{
			// Adds one step per call. It does nothing when no dialog is open.
			if (_progressDialog != null)
				_progressDialog.Progress = (_progressDialog.Progress + 1);
		}
		// Hide progress
		public void FinalizarProgressBar()
		{
			// The null check makes extra calls harmless. Resetting the field to null lets
			// CrearProgressBar create a new dialog later.
			if (_progressDialog != null)
			{
				_progressDialog.Dismiss();
				_progressDialog.Dispose();
				_progressDialog = null;
			}
		}

		/**
					* Handles the callback for when picture is taken
					*/
		private class PictureCallback : Java.Lang.Object, Camera.IPictureCallback
		{
			public void OnPictureTaken(byte[] data, Camera camera)
			{ }
		}
		private class ShutterCallback : Java.Lang.Object, Camera.IShutterCallback
		{
			public void OnShutter()
			{ }
		}
	}
}
