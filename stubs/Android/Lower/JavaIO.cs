// Stands in for Java.IO: File (a path on the device's file system, here a path on this machine:
// its folder's files, deleting it, temp files in the app's cache folder) and FileOutputStream.
namespace Java.IO
{
    public partial class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public File(File parent, string child)
        {
            Path = System.IO.Path.Combine(parent.Path, child);
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        public string Name => System.IO.Path.GetFileName(Path);

        public bool IsDirectory => System.IO.Directory.Exists(Path);

        public bool Exists()
        {
            return System.IO.Directory.Exists(Path) || System.IO.File.Exists(Path);
        }

        public bool Mkdirs()
        {
            if (Exists()) return false;
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        public File[] ListFiles() => System.Array.ConvertAll(System.IO.Directory.GetFileSystemEntries(Path), p => new File(p));

        public bool Delete()
        {
            if (System.IO.Directory.Exists(Path)) System.IO.Directory.Delete(Path);
            else if (System.IO.File.Exists(Path)) System.IO.File.Delete(Path);
            else return false;
            return true;
        }

        /// <summary>A new empty file in the app's cache folder.</summary>
        public static File CreateTempFile(string prefix, string suffix) => CreateTempFile(prefix, suffix, null);

        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            string dir = directory?.Path ?? System.IO.Path.Combine(Android.OS.Environment.DataDir, "cache");
            System.IO.Directory.CreateDirectory(dir);
            string p = System.IO.Path.Combine(dir, prefix + System.Guid.NewGuid().ToString("N").Substring(0, 8) + (suffix ?? ".tmp"));
            System.IO.File.WriteAllBytes(p, new byte[0]);
            return new File(p);
        }
    }

    /// <summary>Writes bytes to a file of the device (a file of this machine).</summary>
    public partial class FileOutputStream : Java.Lang.Object
    {
        readonly System.IO.FileStream _flujo;

        public FileOutputStream(File file) => _flujo = new System.IO.FileStream(file.Path, System.IO.FileMode.Create);

        public void Write(byte[] buffer)
        {
            _flujo.Write(buffer, 0, buffer.Length);
            _flujo.Flush();
        }
    }
}
