using CRM.Droid.Services;
using CRM.Services;
using Xamarin.Forms;
using Xunit;
using Application = Android.App.Application;

namespace CRM.Tests
{
    /// <summary>The Droid services the jobs rest on: FileSystem's paths and files, on a new phone storage.</summary>
    [Collection("Phone")]
    public class DroidServicesTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test, so files saved here cannot make FileExists true in another
        /// test.
        /// </summary>
        readonly string storage = Path.Combine(Path.GetTempPath(), $"crm-phone-{Guid.NewGuid():N}");
        /// <summary>
        /// Kept so Dispose can restore the storage the other tests in the "Phone" collection run
        /// on.
        /// </summary>
        readonly string oldStorage = StandIn.Phone.StorageDir;
        readonly string personal;

        public DroidServicesTests()
        {
            StandIn.Phone.StorageDir = storage;
            // Read after the storage is switched, so this is the personal folder on the new
            // storage.
            personal = Application.Context.FilesDir.AbsolutePath;
        }

        public void Dispose()
        {
            StandIn.Phone.StorageDir = oldStorage;
            _ = Application.Context.FilesDir;
            // Recursive, because the tests leave saved files in it.
            Directory.Delete(storage, true);
        }

        [Fact]
        public void NamesResolveToThePersonalFolderFlattenedAndTheServicesAreRegistered()
        {
            Forms.Init(null, null);
            Assert.IsType<FileSystem>(DependencyService.Get<IFileSystem>());
            Assert.IsType<LocalFileProvider>(DependencyService.Get<ILocalFileProvider>());

            var fs = new FileSystem();
            Assert.Equal(personal, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            // The folders of the URL are dropped and '?', '&' and '=' become '-': "b.pdf?x=1&y=2"
            // gives "b.pdf-x-1-y-2".
            Assert.Equal("b.pdf-x-1-y-2", fs.GetFileName("http://h/a/b.pdf?x=1&y=2"));
            Assert.Equal(Path.Combine(personal, "Prompt.db"), fs.GetFilePath("Prompt.db"));
            Assert.False(fs.FileExists("docs/a.pdf"));
            Assert.Null(fs.LoadBinary("a.pdf"));

            // The "docs/" folder is dropped too: the file lands directly in the personal folder,
            // as the next checks show.
            Assert.True(fs.SaveBinaryFile("docs/a.pdf", new MemoryStream(new byte[] { 1, 2, 3 })));
            Assert.True(fs.FileExists("docs/a.pdf"));
            var saved = Path.Combine(personal, "a.pdf");
            // A path that exists is taken as it is.
            Assert.Equal(saved, fs.GetFilePath(saved));
            Assert.Equal(new byte[] { 1, 2, 3 }, fs.LoadBinary("a.pdf"));
        }
    }
}
