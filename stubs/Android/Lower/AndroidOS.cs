// Stands in for Android.OS.Environment: the device's shared (external) storage, here a folder on
// this machine named by the setting TECNICOS_DATA_DIR (an environment variable), by default
// "tecnicos" under the system temp folder; and for Android.OS.Process, the app's process (killing
// it closes the app on the device).
using Android.StandIn;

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

    public static partial class Process
    {
        public static int MyPid() => System.Environment.ProcessId;
        /// <summary>The app's process ends: its activities go without callbacks.</summary>
        public static void KillProcess(int pid) => Phone.Matar();
    }
}
