/*
 * Android implementation of the app's file service, registered with the Xamarin.Forms dependency
 * service so shared code can resolve it. Most paths go through GetFileName and GetFilePath. A name
 * that already exists as a path is used as given; otherwise it is flattened to one sanitized file
 * name inside the app's Personal folder. Downloads, database backups and email attachments are
 * stored and looked up there. Documents and attachments go to other apps through FileProvider
 * content URIs whose authority is the package name plus ".fileprovider", so a provider with that
 * authority must cover these paths.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using CRM;
using CRM.CrossDevice;
using CRM.Services;
using System.IO;
using Path = System.IO.Path;
using Plugin.CurrentActivity;
using System.Text;

[assembly: Xamarin.Forms.Dependency(typeof(CRM.Droid.Services.FileSystem))]
namespace CRM.Droid.Services
{
    public class FileSystem : IFileSystem
    {
        /// <summary>
        /// True when the name exists as given, or when its sanitized form exists in the Personal
        /// folder. These are the same two places GetFilePath resolves.
        /// </summary>
        public bool FileExists(string fileName)
        {
            if (System.IO.File.Exists(fileName))
                return true;

            var localAppDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), GetFileName(fileName));
            return System.IO.File.Exists(localAppDataPath);
        }


        /// <summary>
        /// Returns the local path of the file for this URL, downloading it only when no file with
        /// the derived name is present yet, so a second call with the same URL returns the stored
        /// copy without a request. Returns null for a blank URL or when the download or save fails.
        /// </summary>
        public async Task<string> DownloadAndSaveFile(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return await Task.FromResult<string>(null);

            // The local name is the sanitized last URL segment, so two URLs that end alike map to
            // the same local file.
            if (System.IO.File.Exists(GetFilePath(GetFileName(url))))
                return await Task.FromResult<string>(GetFilePath(GetFileName(url)));

            using (var httpClient = new HttpClient())
            {
                try
                {
                    var data = await httpClient.GetStreamAsync(url);

                    // The network stream is copied straight to disk; a failure partway leaves a
                    // partial file, which the catch below removes.
                    SaveBinaryFile(GetFileName(url), data);
                    return await Task.FromResult<string>(GetFilePath(GetFileName(url)));
                }
                catch (Exception)
                {
                    try
                    {
                        // Deletion errors are ignored so the method still returns null rather than
                        // throwing.
                        System.IO.File.Delete(GetFilePath(GetFileName(url)));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return await Task.FromResult<string>(null);
        }

        /// <summary>
        /// FileMode.Create truncates any existing file of that name. Returns true once the copy
        /// finishes; a failing copy throws rather than returning false.
        /// </summary>
        public bool SaveBinaryFile(string fileName, Stream data)
        {
            FileMode fileMode = FileMode.Create;
            FileAccess fileAccess = FileAccess.Write;

            var stream = new FileStream(GetFilePath(fileName), fileMode, fileAccess, FileShare.ReadWrite);

            return SaveBinaryResource(stream, data);
        }

        /// <summary>
        /// Closes the target stream even if the copy throws; the source stream stays open and
        /// remains the caller's to dispose.
        /// </summary>
        private bool SaveBinaryResource(Stream stream, Stream data)
        {
            try
            {
                data.CopyTo(stream);
            }
            finally
            {
                stream.Close();
            }
            return true;
        }

        /// <summary>
        /// Unlike GetFilePath, the fallback joins the name to the Personal folder without
        /// sanitizing it. Any read error, including a missing file, yields null.
        /// </summary>
        public byte[] LoadBinary(string fileName)
        {
            try
            {
                if (System.IO.File.Exists(fileName))
                    return System.IO.File.ReadAllBytes(fileName);

                return System.IO.File.ReadAllBytes(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), fileName));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Existing paths pass through untouched, so callers may hand in a bare name, a URL or a
        /// full path.
        /// </summary>
        public string GetFilePath(string fileName)
        {
            if (System.IO.File.Exists(fileName))
                return fileName;

            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), GetFileName(fileName));
        }

        /// <summary>
        /// Path.GetFileName keeps only the text after the last directory separator, so a URL's
        /// query string stays attached, and the replacements turn it into a usable name. Example:
        /// "files/doc.pdf?id=5&amp;v=2" becomes "doc.pdf-id-5-v-2".
        /// </summary>
        public string GetFileName(string fileName)
        {
            fileName = Path.GetFileName(fileName);
            fileName = fileName.Replace('?', '-');
            fileName = fileName.Replace('/', '-');
            fileName = fileName.Replace('=', '-');
            fileName = fileName.Replace('&', '-');
            return fileName;
        }

        /// <summary>
        /// Asks Android to show the file in whichever app handles its type. Returns false if any
        /// step throws, for example when FileProvider cannot map the path or no activity accepts
        /// the intent. True only means the view intent was started.
        /// </summary>
        public bool OpenDocument(string filePath)
        {

            try
            {
                Activity currentActivity = CrossCurrentActivity.Current.Activity;

                var file = new Java.IO.File(filePath);
                file.SetReadable(true);

                // The authority string must match the declared FileProvider; otherwise
                // GetUriForFile throws and the method returns false.
                var uri = (global::AndroidX.Core.Content.FileProvider.GetUriForFile(
             currentActivity, currentActivity.ApplicationContext.PackageName
                + ".fileprovider", file));

                var resolver = currentActivity.ContentResolver;
                // The MIME type comes from the provider's answer for the content URI, which lets
                // the receiving app decide how to open it.
                var type = resolver.GetType(uri);

                Intent promptIntent = new Intent(Intent.ActionView);
                promptIntent.SetDataAndType(uri, type);
                promptIntent.SetFlags(ActivityFlags.ClearWhenTaskReset | ActivityFlags.NewTask);
                // Read permission on the content URI lets the viewer app open a file held in this
                // app's private folder.
                promptIntent.SetFlags(ActivityFlags.GrantReadUriPermission);
                currentActivity.StartActivity(promptIntent);
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Package lookup throws NameNotFoundException when the package is absent. That exception
        /// and any other one both give false.
        /// </summary>
        bool IsAppInstalled(string packageName)
        {
            PackageManager pm = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.PackageManager;
            bool ret = false;
            try
            {
                pm.GetPackageInfo(packageName, PackageInfoFlags.Activities);
                ret = true;
            }
            catch (PackageManager.NameNotFoundException)
            {
                ret = false;
            }
            catch { }
            return ret;
            
        }

        /// <summary>
        /// Copies the live SQLite file at CRMApp.dbPath to LiveCommerce.db in the Personal folder,
        /// overwriting any earlier backup. Returns that path, or null if the copy fails.
        /// </summary>
        public async Task<string> BackupDatabase()
        {
            try
            {
                // The short delay makes the method yield before doing its synchronous copy.
                await Task.Delay(10);
                var context = global::Android.App.Application.Context;

                string backupPath = GetFilePath("LiveCommerce.db");

                var sqlitePath = CRMApp.dbPath;

                // File.Create truncates the previous backup before copying, and CopyFile deletes
                // the target on failure, so a failed attempt leaves no backup file.
                CopyFile(sqlitePath, backupPath);

                return backupPath;
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Copies in 4 KB chunks. The last Read can return fewer bytes, so only bytesRead bytes are
        /// written. A copy that fails partway is deleted and the error rethrown, so no truncated
        /// file is left.
        /// </summary>
        private static void CopyFile(string sourcePath, string targetPath)
        {
            byte[] buffer = new byte[4096];
            var bytesRead = 0;

            // The source is opened before the try, so a missing source throws before any target
            // file is created or truncated.
            FileStream input = System.IO.File.OpenRead(sourcePath);

            FileStream output = null;
            try
            {
                output = System.IO.File.Create(targetPath);
                while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, bytesRead);
                }
                // The later Dispose calls on these already closed streams have no further effect.
                input.Close();
                output.Flush();
                output.Close();
            }
            catch
            {
                if (output != null)
                {
                    output.Dispose();
                    System.IO.File.Delete(targetPath);
                }
                throw;
            }
            finally
            {
                input.Dispose();
            }
            output.Dispose();
        }

        /// <summary>
        /// Restores the backup only when no database file exists at CRMApp.dbPath, so it never
        /// overwrites a live database. Returns false when a database is present, when the backup is
        /// missing, or on any copy error.
        /// </summary>
        public bool RestoreDatabase()
        {
            try
            {
                var context = global::Android.App.Application.Context;

                string backupPath = GetFilePath("LiveCommerce.db");

                var sqlitePath = CRMApp.dbPath;
                if (System.IO.File.Exists(sqlitePath))
                    return false;

                CopyFile(backupPath, sqlitePath);

                return true;
            }
            catch (System.Exception)
            {
            }
            return false;
        }


        /// <summary>
        /// Opens a send intent to one recipient, optionally attaching a file through FileProvider.
        /// Returns false if building or starting the intent throws; true means only that an
        /// activity was started.
        /// </summary>
        public bool SendEmail(string filePath, string email, string subject, string body)
        {
            try
            {
                Context context = global::Android.App.Application.Context;
                global::Android.Net.Uri fileUri = null;
                // filePath goes through GetFilePath, so a bare name is looked up in the Personal
                // folder.
                if (!String.IsNullOrEmpty(filePath))
                {
                    var file = new Java.IO.File(GetFilePath(filePath));
                    file.SetReadable(true);
                    fileUri = (global::AndroidX.Core.Content.FileProvider.GetUriForFile(
                        context, context.ApplicationContext.PackageName + ".fileprovider", file));
                }

                if (String.IsNullOrEmpty(subject))
                {
                    // The default subject embeds the app's display label.
                    subject = "App Backup (" + context.ApplicationInfo.LoadLabel(context.PackageManager) + ")";
                }
                StringBuilder sb = new StringBuilder();
                // A null body is replaced by a device report from AddInformation. An empty string
                // is sent as an empty body, without the report.
                if (body == null)
                {
                    sb.Append("\n\n")
                      .Append("Device Detail:").Append("\n");
                    AddInformation(sb);
                }
                else
                {
                    sb.Append(body);
                }


                var emailIntent = new Intent(Intent.ActionSend);
                emailIntent.SetFlags(ActivityFlags.NewTask);
                // message/rfc822 steers the choice toward mail apps when there is an attachment;
                // plain text is used otherwise.
                if (fileUri != null)
                {
                    emailIntent.SetType("message/rfc822");
                }
                else
                {
                    emailIntent.SetType("text/plain");
                }
                emailIntent.PutExtra(Intent.ExtraSubject, subject);
                // A null email falls back to a fixed report recipient.
                if (email == null)
                {
                    emailIntent.PutExtra(Intent.ExtraEmail, new String[] { "app.report@company.example" });
                }
                else
                {
                    emailIntent.PutExtra(Intent.ExtraEmail, new String[] { email });
                }
                if (sb.Length > 0)
                {
                    emailIntent.PutExtra(Intent.ExtraText, sb.ToString());
                }
                else
                {
                    emailIntent.PutExtra(Intent.ExtraText, "");
                }
                if (fileUri != null)
                {
                    emailIntent.PutExtra(Intent.ExtraStream, fileUri);
                }
                context.StartActivity(emailIntent);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

       /// <summary>
       /// Appends the stored workspace and user names, app label, version and package, build and
       /// hardware fields, locale and internal storage totals as "Label: value" lines.
       /// </summary>
       void AddInformation(StringBuilder message)
        {
            var context = global::Android.App.Application.Context;
            message.Append("Workspace: ").Append(CrossSettings.Current.GetValueOrDefault("Workspace", string.Empty)).Append("\n");
            message.Append("Username: ").Append(CrossSettings.Current.GetValueOrDefault("Username", string.Empty)).Append("\n");
            // If the version lookup fails, one notice replaces the three app lines and the report
            // continues.
            try
            {

                string applicationName = context.ApplicationInfo.LoadLabel(context.PackageManager);
                PackageInfo pi = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                message.Append("AppName: ").Append(applicationName).Append('\n');
                message.Append("Version: ").Append(pi.VersionName).Append('\n');
                message.Append("Package: ").Append(pi.PackageName).Append('\n');
            }
            catch (System.Exception)
            {
                message.Append("Could not get Version information for ").Append(context.PackageName);
            }
            message.Append("Phone Model: ").Append(Android.OS.Build.Model).Append('\n');
            message.Append("Android Version: ").Append(Android.OS.Build.VERSION.Release).Append('\n');
            message.Append("Board: ").Append(Android.OS.Build.Board).Append('\n');
            message.Append("Brand: ").Append(Android.OS.Build.Brand).Append('\n');
            message.Append("Device: ").Append(Android.OS.Build.Device).Append('\n');
            message.Append("DeviceId: ").Append(CrossDeviceInfo.Current.Id).Append('\n');
            message.Append("Host: ").Append(Android.OS.Build.Host).Append('\n');
            message.Append("ID: ").Append(Android.OS.Build.Id).Append('\n');
            message.Append("Model: ").Append(Android.OS.Build.Model).Append('\n');
            message.Append("Product: ").Append(Android.OS.Build.Product).Append('\n');
            message.Append("Type: ").Append(Android.OS.Build.Type).Append('\n');
            // Storage figures describe the data partition that holds app-private files.
            StatFs stat = getStatFs();
            message.Append("Locale: ").Append(Java.Util.Locale.Default).Append('\n');
            message.Append("Language: ").Append(Java.Util.Locale.Default.DisplayLanguage).Append('\n');
            message.Append("Total Internal memory: ").Append(String.Format("{0}", getTotalInternalMemorySize(stat))).Append('\n');
            message.Append("Available Internal memory: ").Append(String.Format("{0}", getAvailableInternalMemorySize(stat))).Append('\n');
        }

        StatFs getStatFs()
        {
            return new StatFs(Android.OS.Environment.DataDirectory.Path);
        }

        /// <summary>
        /// Bytes available = available blocks × block size. For example, 1,000,000 blocks of 4,096
        /// bytes gives 4,096,000,000. Returns 0 for a null StatFs.
        /// </summary>
        long getAvailableInternalMemorySize(StatFs stat)
        {
            if (stat != null)
            {
                long blockSize = stat.BlockSize;
                long availableBlocks = stat.AvailableBlocks;
                return availableBlocks * blockSize;
            }
            return 0;
        }

        /// <summary>
        /// Partition size in bytes, computed the same way from the total block count.
        /// </summary>
        long getTotalInternalMemorySize(StatFs stat)
        {
            if (stat != null)
            {
                long blockSize = stat.BlockSize;
                long totalBlocks = stat.BlockCount;
                return totalBlocks * blockSize;
            }
            return 0;
        }
    }
}
