// Stands in for the other apps on the phone that the app hands work to by intent, and for the
// camera library it calls: the camera app (android.media.action.IMAGE_CAPTURE), the gallery
// (GET_CONTENT / PICK of image/*), the barcode scanner app (ZXing's SCAN intent), the system's
// chooser (with one app for the job it opens that one), and Plugin.Media's CrossMedia (the camera
// through the plugin). The camera and the gallery answer by themselves with the placeholder
// photo (Imagenes.Foto) written where the app asked; the scanner stays on the screen until the
// device gives it a code (the command "scan") or the user goes back.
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
    public static partial class Phone
    {
        public const string AccionEscanear = "com.google.zxing.client.android.SCAN", PaqueteEscaner = "com.google.zxing.client.android";

        /// <summary>Whether an app of this device answers the intent (the package manager's answer).</summary>
        public static bool HayAppPara(Intent i)
        {
            switch (i.Action)
            {
                case "android.intent.action.CHOOSER": return i.Elegido != null && HayAppPara(i.Elegido);
                case Android.Provider.MediaStore.ActionImageCapture: return true;
                case Intent.ActionGetContent: case "android.intent.action.PICK": return i.Type != null && i.Type.StartsWith("image/");
                case AccionEscanear: return i.Package == null || i.Package == PaqueteEscaner;
                default: return false;
            }
        }

        /// <summary>Another app of the phone takes an intent no activity of the app answers (on the
        /// UI thread, as Iniciar does). False when none of them answers it.</summary>
        internal static bool OtraApp(Intent i, int peticion, Activity desde)
        {
            if (!HayAppPara(i)) return false;
            switch (i.Action)
            {
                case "android.intent.action.CHOOSER":
                    // One app for the job: the chooser opens it.
                    return OtraApp(i.Elegido, peticion, desde);
                case AccionEscanear:
                    Iniciar(new Intent(i).SetClass(null, typeof(Escaner)), peticion, desde);
                    return true;
                case Android.Provider.MediaStore.ActionImageCapture:
                    {
                        // The camera writes the shot where EXTRA_OUTPUT says and answers OK with no
                        // data; with no EXTRA_OUTPUT it answers a small bitmap in the extra "data".
                        var salida = i.Extra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                        byte[] foto = Imagenes.Foto();
                        Intent datos = null;
                        Result r = Result.Ok;
                        if (salida != null)
                        {
                            try { File.WriteAllBytes(salida.Path, foto); }
                            catch (Exception e) { Registrar("camera: can't write " + salida + ": " + e.Message); r = Result.Canceled; }
                        }
                        else datos = new Intent("inline-data").PonerExtra("data", Android.Graphics.BitmapFactory.DecodeByteArray(foto, 0, foto.Length));
                        Responder(desde, peticion, r, datos);
                        return true;
                    }
                default:
                    {
                        // The gallery: the user picks its one picture, a photo taken with the camera.
                        string dir = Path.Combine(Android.OS.Environment.DataDir, "external", "DCIM", "Camera");
                        Directory.CreateDirectory(dir);
                        string archivo = Path.Combine(dir, "IMG_0001.jpg");
                        if (!File.Exists(archivo)) File.WriteAllBytes(archivo, Imagenes.Foto());
                        Responder(desde, peticion, Result.Ok, new Intent { Data = Android.Net.Uri.FromFile(new Java.IO.File(archivo)) });
                        return true;
                    }
            }
        }

        /// <summary>The other app's screen came over the caller and went: the caller is paused and
        /// stopped, gets the result (if it asked for one) and comes back.</summary>
        static void Responder(Activity desde, int peticion, Result r, Intent datos)
        {
            bool arriba = desde != null && desde == Actual;
            if (arriba) { desde.Pausar(); desde.Detener(); }
            if (desde != null && peticion >= 0 && Pila.Contains(desde)) desde.Resultado_(peticion, r, datos);
            if (arriba && Pila.Contains(desde) && desde == Actual) { desde.Reiniciar(); desde.Iniciar(); desde.Reanudar(); }
        }

        /// <summary>A code the device was given with no scan waiting, kept for the next scan.</summary>
        internal static string CodigoGuardado;

        /// <summary>The device gives the scanner a code: the scan on the screen answers with it, else
        /// the code waits for the next scan. Returns whether a scan took it now.</summary>
        public static bool Escanear(string codigo)
        {
            if (Actual is Escaner e) { e.Leer(codigo); return true; }
            CodigoGuardado = codigo;
            return false;
        }
    }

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

namespace Android.Content
{
    public partial class Intent
    {
        /// <summary>An extra as it was put (a Uri, a bitmap...).</summary>
        internal object Extra(string k) => Leer<object>(k, null);
        internal Intent PonerExtra(string k, Java.Lang.Object v) => Poner(k, v);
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
