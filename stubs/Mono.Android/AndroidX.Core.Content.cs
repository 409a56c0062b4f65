// Stand-in for AndroidX's FileProvider: a content uri for a file of the app's own storage, which other apps may read.
using System;
using System.IO;
using Android.Content;

namespace AndroidX.Core.Content
{
    public class FileProvider : ContentProvider
    {
        /// <summary>content://AUTHORITY/files/PATH for a file under the app's files folder, content://AUTHORITY/external/PATH
        /// for one under the phone's shared storage; any other file is refused.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var path = file.AbsolutePath;
            foreach (var (name, root) in new[] { ("files", context.FilesDir.AbsolutePath), ("external", Android.OS.Environment.ExternalStorageDirectory.AbsolutePath) })
            {
                var relative = Path.GetRelativePath(root, path);
                if (relative.StartsWith("..") || Path.IsPathRooted(relative)) continue;
                return new Android.Net.Uri.StringUri($"content://{authority}/{name}/{Uri.EscapeDataString(relative).Replace("%2F", "/")}") { File = file };
            }
            throw new ArgumentException("Failed to find configured root that contains " + path);
        }
    }
}
