using Android.App.Job;
using Android.Content;
using Com.Google.Android.Play.Core.Appupdate;
using CRM.Droid;
using CRM.Droid.Services;
using CRM.Repositories;
using CRM.Services;
using CRM.Services.Api;
using CRM.Services.Database;
using StandIn;
using Xamarin.Forms;
using Xunit;
using Application = Android.App.Application;

namespace CRM.Tests
{
    /// <summary>The Droid services the jobs rest on: FileSystem's paths, the database backup and restore, the e-mail it
    /// sends, and the background job that uploads unsent orders to the back-end. Each test gets a new phone storage.</summary>
    [Collection("Phone")]
    public class DroidServicesTests : IClassFixture<ServerFixture>, IDisposable
    {
        readonly string storage = Path.Combine(Path.GetTempPath(), $"crm-phone-{Guid.NewGuid():N}");
        readonly string oldStorage = StandIn.Phone.StorageDir;
        readonly string personal;

        public DroidServicesTests()
        {
            StandIn.Phone.StorageDir = storage;
            personal = Application.Context.FilesDir.AbsolutePath;
        }

        public void Dispose()
        {
            StandIn.Phone.StorageDir = oldStorage;
            _ = Application.Context.FilesDir;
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
            Assert.Equal("b.pdf-x-1-y-2", fs.GetFileName("http://h/a/b.pdf?x=1&y=2"));
            Assert.Equal(Path.Combine(personal, "Prompt.db"), fs.GetFilePath("Prompt.db"));
            Assert.False(fs.FileExists("docs/a.pdf"));
            Assert.Null(fs.LoadBinary("a.pdf"));

            Assert.True(fs.SaveBinaryFile("docs/a.pdf", new MemoryStream(new byte[] { 1, 2, 3 })));
            Assert.True(fs.FileExists("docs/a.pdf"));
            var saved = Path.Combine(personal, "a.pdf");
            // A path that exists is taken as it is.
            Assert.Equal(saved, fs.GetFilePath(saved));
            Assert.Equal(new byte[] { 1, 2, 3 }, fs.LoadBinary("a.pdf"));
        }

        [Fact]
        public async Task TheBackupIsRestoredOnlyWhereTheDatabaseIsMissing()
        {
            var fs = new FileSystem();
            var old = CRMApp.dbPath;
            CRMApp.dbPath = fs.GetFilePath("Prompt.db");
            try
            {
                Assert.Null(await fs.BackupDatabase());
                Assert.False(fs.RestoreDatabase());

                File.WriteAllBytes(CRMApp.dbPath, new byte[] { 7, 8, 9 });
                Assert.Equal(Path.Combine(personal, "LiveCommerce.db"), await fs.BackupDatabase());
                File.WriteAllBytes(CRMApp.dbPath, new byte[] { 1 });
                Assert.False(fs.RestoreDatabase());
                Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(CRMApp.dbPath));

                File.Delete(CRMApp.dbPath);
                Assert.True(fs.RestoreDatabase());
                Assert.Equal(new byte[] { 7, 8, 9 }, File.ReadAllBytes(CRMApp.dbPath));
            }
            finally { CRMApp.dbPath = old; }
        }

        [Fact]
        public void TheEmailCarriesTheAttachmentThroughTheFileProviderAndItsDefaults()
        {
            var fs = new FileSystem();
            File.WriteAllBytes(Path.Combine(personal, "LiveCommerce.db"), new byte[] { 1 });
            Assert.True(fs.SendEmail("LiveCommerce.db", null, "", null));
            var sent = StandIn.Phone.Outside.Last();
            Assert.Contains("action=android.intent.action.SEND type=message/rfc822", sent);
            Assert.Contains("android.intent.extra.SUBJECT=App Backup (", sent);
            Assert.Contains("android.intent.extra.EMAIL=[app.report@company.example]", sent);
            Assert.Contains("Device Detail:\nWorkspace: ", sent);
            Assert.Contains($"android.intent.extra.STREAM=content://{StandIn.Phone.PackageName}.fileprovider/files/LiveCommerce.db", sent);

            Assert.True(fs.SendEmail(null, "", "Payment link", "Pay here"));
            sent = StandIn.Phone.Outside.Last();
            Assert.Contains("type=text/plain android.intent.extra.SUBJECT=Payment link android.intent.extra.EMAIL=[] android.intent.extra.TEXT=Pay here", sent);
            Assert.DoesNotContain("STREAM", sent);

            // A file outside the folders the provider shares cannot be attached.
            var outside = Path.Combine(storage, "outside.pdf");
            File.WriteAllBytes(outside, new byte[] { 1 });
            Assert.False(fs.SendEmail(outside, null, null, null));
        }

        [Fact]
        public void ThePlayCoreListenerStartsTheUpdateFlowOnlyWhenTheStoreHasAnUpdate()
        {
            void Check()
            {
                var manager = AppUpdateManagerFactory.Create(Application.Context);
                manager.AppUpdateInfo.AddOnSuccessListener(new AppUpdateSuccessListener(manager, new Android.App.Activity(), 4711, null));
                MainLoop.RunDue();
            }
            var shown = StandIn.Phone.Outside.Count;
            Check();
            Assert.Equal(shown, StandIn.Phone.Outside.Count);
            AppStore.AvailableVersionCode = 7;
            try { Check(); }
            finally { AppStore.AvailableVersionCode = null; }
            Assert.Equal($"store: update {StandIn.Phone.PackageName} to version 7 (immediate)", StandIn.Phone.Outside.Last());
        }

        [Fact]
        public async Task TheSyncJobUploadsTheUnsentOrdersAndMarksThemWithTheServersNumbers()
        {
            var (oldDb, oldUser) = (CRMApp.db, CRMApp.User);
            var db = CRMApp.db = new DatabaseContext(Path.Combine(personal, "Prompt.db"));
            CRMApp.User = new User { Workspace = "citypharmacy", Username = "citypharmacy", Password = "ret@123", UserKind = "Retailer" };
            try
            {
                Order Line(string code, bool draft, bool sync) => new Order { UniqueId = Guid.NewGuid(), SupplierId = "medsupply", ProductCode = code, Quantity = 2, IsDraft = draft, Sync = sync };
                var (unsent, draft, synced) = (Line("P001", false, false), Line("P002", true, false), Line("P003", false, true));
                foreach (var o in new[] { unsent, draft, synced }) await db.Orders.AddAsync(o);

                // The job SyncService.DefineJob schedules, without its minute's delay.
                var context = Application.Context;
                var job = new JobInfo.Builder(1, new ComponentName(context, Java.Lang.Class.FromType(typeof(SyncService)))).SetRequiredNetworkType(NetworkType.Any).Build();
                ((JobScheduler)context.GetSystemService(Context.JobSchedulerService)).Schedule(job);
                MainLoop.RunDue();
                for (var i = 0; i < 100 && (await db.Orders.GetAsync(unsent.Id)).Sync != true; i++) await Task.Delay(100);

                var sent = await db.Orders.GetAsync(unsent.Id);
                Assert.True(sent.Sync);
                Assert.NotNull(sent.SyncOn);
                Assert.Contains(await OrderApi.Orders("citypharmacy", "citypharmacy", "ret@123"), o => o.OrderNumber == sent.OrderNumber);
                Assert.False((await db.Orders.GetAsync(draft.Id)).Sync);
                Assert.Null((await db.Orders.GetAsync(synced.Id)).OrderNumber);
            }
            finally
            {
                await db.CloseAsync();
                (CRMApp.db, CRMApp.User) = (oldDb, oldUser);
            }
        }
    }
}
