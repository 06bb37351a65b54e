// Stands in for the parts of the Android platform the app asks about the device: the package
// manager (the installed package's version, the apps that answer an intent), the content resolver
// (a file's stream), Android.Provider (the secure settings' Android id, the settings' and media
// store's action names), the build (Android.OS.Build and its SDK version), the telephony service
// (Android.Telephony.TelephonyManager), Java.Util.UUID, and Android.Graphics' Bitmap and
// BitmapFactory (the captures the business layer shrinks before sending). The device here is this
// machine: it has no phone, its Android id is derived from the machine name, and the device
// stand-in installs the app's package with the version of its manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Android.StandIn;

namespace Android.Content
{
    public partial class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instancia = new ContentResolver();

        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(uri.Path);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags { Activities = 1, MatchDefaultOnly = 65536 }

    public partial class ResolveInfo : Java.Lang.Object { }

    public partial class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instancia = new PackageManager();
        static readonly Dictionary<string, PackageInfo> oInstalados = new Dictionary<string, PackageInfo>();

        /// <summary>Installs a package on the device (the device stand-in does it from the manifest).</summary>
        public static void Instalar(string packageName, string versionName, int versionCode)
        {
            lock (oInstalados)
                oInstalados[packageName] = new PackageInfo { VersionName = versionName, VersionCode = versionCode };
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            lock (oInstalados)
            {
                PackageInfo info;
                if (packageName != null && oInstalados.TryGetValue(packageName, out info))
                    return info;
            }
            throw new NameNotFoundException(packageName);
        }

        public partial class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        /// <summary>The device's other apps (camera, gallery, barcode scanner) answer the intents they take.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            Phone.HayAppPara(intent) ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
    }

    public partial class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }
}

namespace Android.Provider
{
    public partial class Settings
    {
        public partial class Secure
        {
            public const string AndroidId = "android_id";

            static readonly Dictionary<string, string> oValores = new Dictionary<string, string> {
                { AndroidId, IdDeEstaMaquina() }
            };

            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                lock (oValores)
                {
                    string valor;
                    return name != null && oValores.TryGetValue(name, out valor) ? valor : null;
                }
            }

            /// <summary>64 bits in hex, as Android ids are, taken from this machine's name.</summary>
            static string IdDeEstaMaquina()
            {
                using (SHA256 sha = SHA256.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(System.Environment.MachineName));
                    return BitConverter.ToString(hash, 0, 8).Replace("-", "").ToLowerInvariant();
                }
            }
        }

        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }

    public static partial class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Q = 29 }

    public partial class Build
    {
        /// <summary>What Android answers to apps without the phone-state permission.</summary>
        public static readonly string Serial = "unknown";

        /// <summary>The build of the system the device runs.</summary>
        public static readonly string Id = System.Environment.OSVersion.Version.ToString();

        /// <summary>The device runs Android 10 (API 29).</summary>
        public partial class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}

namespace Android.Telephony
{
    /// <summary>This device has no phone: no device id and no SIM.</summary>
    public partial class TelephonyManager : Java.Lang.Object
    {
        public virtual string DeviceId => null;
        public virtual string SimSerialNumber => null;
    }
}

namespace Java.Util
{
    public partial class UUID : Java.Lang.Object
    {
        readonly long lMostSigBits, lLeastSigBits;

        public UUID(long mostSigBits, long leastSigBits)
        {
            lMostSigBits = mostSigBits;
            lLeastSigBits = leastSigBits;
        }

        /// <summary>xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx, the high bits first.</summary>
        public override string ToString()
        {
            string h = lMostSigBits.ToString("x16") + lLeastSigBits.ToString("x16");
            return h.Substring(0, 8) + "-" + h.Substring(8, 4) + "-" + h.Substring(12, 4) + "-" + h.Substring(16, 4) + "-" + h.Substring(20, 12);
        }
    }
}

namespace Android.Graphics
{
    /// <summary>
    /// An encoded image. The stand-in keeps the encoded bytes: decoding takes a JPEG or PNG image
    /// (other bytes give null), scaling keeps the image as it is and compressing writes the image
    /// it holds.
    /// </summary>
    public partial class Bitmap : Java.Lang.Object
    {
        internal byte[] Datos;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap { Datos = src.Datos };
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(Datos, 0, Datos.Length);
            return true;
        }

        public sealed partial class CompressFormat : Java.Lang.Object
        {
            public static readonly CompressFormat Jpeg = new CompressFormat();
            public static readonly CompressFormat Png = new CompressFormat();
        }

        public void Recycle() { }
    }

    public static partial class BitmapFactory
    {
        /// <summary>null when the bytes are not a JPEG or PNG image, as Android answers.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            byte[] d = new byte[length];
            Array.Copy(data, offset, d, 0, length);
            if (!EsImagen(d))
                return null;
            return new Bitmap { Datos = d };
        }

        /// <summary>Whether the bytes are a PNG image, or a JPEG image with its frame header.</summary>
        static bool EsImagen(byte[] d)
        {
            if (d.Length > 24 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47)
                return true;
            if (d.Length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length && d[i] == 0xFF)
                {
                    byte marca = d[i + 1];
                    int largo = (d[i + 2] << 8) | d[i + 3];
                    if (marca >= 0xC0 && marca <= 0xCF && marca != 0xC4 && marca != 0xC8 && marca != 0xCC)
                        return true;
                    i += 2 + largo;
                }
            }
            return false;
        }

        /// <summary>The app's images are blank placeholders here: an empty bitmap.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap { Datos = new byte[0] };
        public static Bitmap DecodeStream(System.IO.Stream stream)
        {
            var ms = new System.IO.MemoryStream();
            stream.CopyTo(ms);
            byte[] d = ms.ToArray();
            return DecodeByteArray(d, 0, d.Length);
        }
    }
}
