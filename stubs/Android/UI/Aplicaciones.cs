// Stands in for the barcode scanner app's screen (ZXing's SCAN intent, which the phone hands it)
// and for the camera library the app calls, Plugin.Media's CrossMedia (the camera through the
// plugin: the placeholder photo, Imagenes.Foto, saved in the app's pictures folder). The scanner
// stays on the screen until the device gives it a code (the command "scan") or the user goes back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Widget;

namespace Android.StandIn
{
    /// <summary>The barcode scanner app's screen: it waits for a code and answers the app that asked
    /// with it (the action SCAN, extras SCAN_RESULT and SCAN_RESULT_FORMAT), as ZXing does.</summary>
    public class Escaner : Activity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            Title = "Barcode scanner";
            SetContentView(new TextView(this) { Text = "Point the camera at a code (device: scan <code>)" });
            if (Phone.CodigoGuardado != null)
            {
                string c = Phone.CodigoGuardado;
                Phone.CodigoGuardado = null;
                Leer(c);
            }
        }

        internal void Leer(string codigo)
        {
            var r = new Intent(Phone.AccionEscanear);
            r.PutExtra("SCAN_RESULT", codigo);
            r.PutExtra("SCAN_RESULT_FORMAT", Formato(codigo));
            SetResult(Result.Ok, r);
            Finish();
        }

        /// <summary>The symbology a code of this shape is printed in.</summary>
        static string Formato(string c)
        {
            bool digitos = c.Length > 0 && c.TrimStart('0', '1', '2', '3', '4', '5', '6', '7', '8', '9').Length == 0;
            return digitos && c.Length == 13 ? "EAN_13" : digitos && c.Length == 8 ? "EAN_8" : digitos && c.Length == 12 ? "UPC_A" : "CODE_128";
        }
    }
}

namespace Plugin.Media
{
    public static partial class CrossMedia
    {
        public static Abstractions.IMedia Current { get; } = new Camara();

        /// <summary>The plugin over the device's camera: the shot is the placeholder photo, saved in
        /// the app's pictures folder (Android/data/&lt;package&gt;/files/Pictures/&lt;Directory&gt;/IMG_&lt;date&gt;.jpg).</summary>
        sealed class Camara : Abstractions.IMedia
        {
            public Task<Abstractions.MediaFile> TakePhotoAsync(Abstractions.StoreCameraMediaOptions options) => Task.Run(() =>
            {
                string dir = Path.Combine(Android.OS.Environment.DataDir, "external", "Android", "data", Application.Context.PackageName ?? "app", "files", "Pictures", options?.Directory ?? "");
                Directory.CreateDirectory(dir);
                string nombre = "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg";
                string ruta = Path.Combine(dir, nombre);
                for (int n = 1; File.Exists(ruta); n++)
                    ruta = Path.Combine(dir, Path.GetFileNameWithoutExtension(nombre) + "_" + n + Path.GetExtension(nombre));
                File.WriteAllBytes(ruta, Imagenes.Foto());
                return new Abstractions.MediaFile(ruta);
            });
        }
    }
}
