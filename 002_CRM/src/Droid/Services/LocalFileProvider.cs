/*
 * Writes a stream to a file under an AppData folder in the Personal directory and returns the
 * file's full path.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CRM.Services;
using Path = System.IO.Path;

[assembly: Xamarin.Forms.Dependency(typeof(CRM.Droid.Services.LocalFileProvider))]
namespace CRM.Droid.Services
{
    public class LocalFileProvider : ILocalFileProvider
    {
        /// <summary>
        /// Computed once per instance; the folder is created on the first save if it is missing.
        /// </summary>
        private readonly string _rootDir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "AppData");
        public async Task<string> SaveFileToDisk(Stream pdfStream, string fileName)
        {
            if (!Directory.Exists(_rootDir))
            {
                Directory.CreateDirectory(_rootDir);
            }

            var filePath = Path.Combine(_rootDir, fileName);

            using (var memoryStream = new MemoryStream())
            {
                // The whole stream is buffered in memory before writing, and File.WriteAllBytes
                // replaces any file with the same name.
                await pdfStream.CopyToAsync(memoryStream);
                File.WriteAllBytes(filePath, memoryStream.ToArray());
            }

            return $"{filePath}";
        }
    }
}
