// Stands in for Android.OS.Environment: the device's shared (external) storage. Here it is a
// folder on this machine named by the setting TECNICOS_DATA_DIR (an environment variable),
// by default "tecnicos" under the system temp folder.
namespace Android.OS
{
    public partial class Environment
    {
        public static string DirectoryPictures = "Pictures";
        public static string DirectoryDownloads = "Download";

        internal static string DataDir
        {
            get
            {
                string dir = System.Environment.GetEnvironmentVariable("TECNICOS_DATA_DIR");
                return string.IsNullOrEmpty(dir) ? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tecnicos") : dir;
            }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(System.IO.Path.Combine(DataDir, "external", type));
        }
    }
}
