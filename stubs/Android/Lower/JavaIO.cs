// Stands in for Java.IO.File: a path on the device's file system, here a path on this machine.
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
    }
}
