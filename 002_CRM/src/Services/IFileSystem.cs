using System.IO;
using System.Threading.Tasks;

namespace CRM.Services
{
    /// <summary>
    /// The app's files on the phone, given by the platform through DependencyService.
    /// </summary>
    public interface IFileSystem
    {
        bool FileExists(string fileName);
        bool SaveBinaryFile(string fileName, Stream data);
        byte[] LoadBinary(string fileName);
        string GetFilePath(string fileName);
        string GetFileName(string fileName);
        Task<string> BackupDatabase();
        bool RestoreDatabase();
        bool SendEmail(string filePath, string email, string subject, string body);
    }
}
