// Stands in for Java.IO.File's directory calls the corrective-action screens make (a folder's files, deleting one).
namespace Java.IO
{
    public partial class File
    {
        public bool IsDirectory => System.IO.Directory.Exists(Path);

        public File[] ListFiles() => System.Array.ConvertAll(System.IO.Directory.GetFileSystemEntries(Path), p => new File(p));

        public bool Delete()
        {
            if (System.IO.Directory.Exists(Path)) System.IO.Directory.Delete(Path);
            else if (System.IO.File.Exists(Path)) System.IO.File.Delete(Path);
            else return false;
            return true;
        }
    }
}
