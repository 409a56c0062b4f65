// Stand-in for Mono.Android's Java.IO.File: a path on this machine's file system.
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname) { Path = pathname; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);

        /// <summary>Gives the owner read access; false when the file is not there.</summary>
        public virtual bool SetReadable(bool readable)
        {
            if (!System.IO.File.Exists(Path)) return false;
            if (!System.OperatingSystem.IsWindows())
            {
                var mode = System.IO.File.GetUnixFileMode(Path);
                System.IO.File.SetUnixFileMode(Path, readable ? mode | UnixFileMode.UserRead : mode & ~UnixFileMode.UserRead);
            }
            return true;
        }

        public override string ToString() => Path;
    }
}
