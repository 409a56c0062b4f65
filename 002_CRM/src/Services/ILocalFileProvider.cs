using System.IO;
using System.Threading.Tasks;

namespace CRM.Services
{
    public interface ILocalFileProvider
    {
        /// <summary>
        /// Writes the stream under fileName and returns a string for the saved file.
        /// </summary>
        Task<string> SaveFileToDisk(Stream pdfStream, string fileName);
    }
}
