// Stand-in for Xamarin.Forms.Platform.Android, headless: the platform services Forms runs on (StandIn.MainLoop is the
// main thread), the system resources Application wants, the phone's screen, the platform that shows the app's pages
// (it enables them, sends their appearing, holds the modal stack, handles back; WebViews.cs loads its web views) and FormsAppCompatActivity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.ResourcesProvider))]

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Platform platform;
        Application application;
        bool slept;

        public FormsAppCompatActivity() { }

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>Makes the application current, shows its main page and starts it.</summary>
        protected void LoadApplication(Application application)
        {
            if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init() before LoadApplication");
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            platform = new Platform(application);
            application.SendStart();
        }

        public override void OnBackPressed()
        {
            if (platform != null && platform.BackPressed()) return;
            base.OnBackPressed();
        }

        protected override void OnPause()
        {
            if (application != null) { application.SendSleep(); slept = true; }
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (slept) { slept = false; application?.SendResume(); }
        }
    }

    /// <summary>Shows the application's pages: the main page and the modal pages pushed over it.</summary>
    internal sealed class Platform : INavigation
    {
        readonly Application application;
        readonly List<Page> modals = new List<Page>();
        Page mainPage;

        internal Platform(Application application)
        {
            this.application = application;
            application.NavigationProxy.Inner = this;
            application.DescendantAdded += (s, e) => Enable(e.Element);
            // A page shown beside the platform's own (a popup hung under the application) comes on screen as it appears.
            application.PageAppearing += (s, page) =>
            {
                if (page.Parent != application || page == mainPage || modals.Contains(page) || !popups.Add(page)) return;
                page.DescendantAdded += (o, e) => Enable(e.Element);
                Enable(page);
            };
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) ShowMainPage(); };
            ShowMainPage();
        }

        Page Top => modals.LastOrDefault() ?? mainPage;

        void ShowMainPage()
        {
            if (application.MainPage == mainPage) return;
            Top?.SendDisappearing();
            modals.Clear();
            mainPage = application.MainPage;
            if (mainPage == null) return;
            Enable(mainPage);
            mainPage.SendAppearing();
            UpdateShown();
        }

        // What the platform shows gets IsPlatformEnabled: only then does a page send its alerts.
        void Enable(Element element)
        {
            if (element is VisualElement visual) visual.IsPlatformEnabled = true;
            if (element is WebView web && watched.Add(web)) WebViews.Watch(web);
            if ((element is FlyoutPage || element is IPageContainer<Page>) && watched.Add(element))
                element.PropertyChanged += (s, e) => { if (e.PropertyName == "Detail" || e.PropertyName == "CurrentPage") MainLoop.Post(UpdateShown); };
            foreach (var child in ((IElementController)element).LogicalChildren) Enable(child);
        }

        // As Android's renderers do: the pages on screen (the top page, a FlyoutPage's Detail, a NavigationPage's top, the
        // selected tab) appear when they come on screen after a Detail is replaced, a page pushed or popped, a tab selected,
        // and those that leave the screen disappear.
        readonly HashSet<Element> watched = new HashSet<Element>(), popups = new HashSet<Element>();
        List<Page> shown = new List<Page>();

        void UpdateShown()
        {
            var now = new List<Page>();
            for (var page = Top; page != null; page = page is FlyoutPage f ? f.Detail : (page as IPageContainer<Page>)?.CurrentPage) now.Add(page);
            foreach (var gone in shown.Except(now).Reverse()) gone.SendDisappearing();
            foreach (var page in now) page.SendAppearing();
            shown = now;
        }

        /// <summary>Back goes to the top page; one that does not handle it is closed if modal, else the activity finishes.</summary>
        internal bool BackPressed()
        {
            var top = Top;
            if (top == null || top.SendBackButtonPressed()) return true;
            if (modals.Count == 0) return false;
            application.NavigationProxy.PopModalAsync();
            return true;
        }

        public IReadOnlyList<Page> ModalStack => modals.ToList();
        public IReadOnlyList<Page> NavigationStack => new Page[0];

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

        public Task PushModalAsync(Page modal, bool animated)
        {
            var previous = Top;
            modal.DescendantAdded += (s, e) => Enable(e.Element);
            ((NavigationProxy)modal.Navigation).Inner = application.NavigationProxy;
            Enable(modal);
            modals.Add(modal);
            previous?.SendDisappearing();
            modal.SendAppearing();
            UpdateShown();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            if (modals.Count == 0) throw new InvalidOperationException("PopModalAsync: no modal page is shown");
            var modal = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            modal.SendDisappearing();
            Top?.SendAppearing();
            UpdateShown();
            return Task.FromResult(modal);
        }

        static Exception NotHere(string what) => new InvalidOperationException(what + " is not supported globally on Android, please use a NavigationPage.");
        public void InsertPageBefore(Page page, Page before) => throw NotHere(nameof(InsertPageBefore));
        public Task<Page> PopAsync() => throw NotHere(nameof(PopAsync));
        public Task<Page> PopAsync(bool animated) => throw NotHere(nameof(PopAsync));
        public Task PopToRootAsync() => throw NotHere(nameof(PopToRootAsync));
        public Task PopToRootAsync(bool animated) => throw NotHere(nameof(PopToRootAsync));
        public Task PushAsync(Page root) => throw NotHere(nameof(PushAsync));
        public Task PushAsync(Page root, bool animated) => throw NotHere(nameof(PushAsync));
        public void RemovePage(Page page) => throw NotHere(nameof(RemovePage));
    }

    internal sealed class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !MainLoop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        /// <summary>Calls back on the main loop every interval while the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick() { if (callback()) MainLoop.Post(Tick, interval); }
            MainLoop.Post(Tick, interval);
        }

        public Ticker CreateTicker() => new LoopTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        // The Material type scale (sp), which the phone's font sizes follow.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 96,
            NamedSize.Subtitle => 16,
            NamedSize.Title => 24,
            _ => typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ? 18 : 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var client = new HttpClient();
            var response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage(global::Android.App.Application.Context.FilesDir.AbsolutePath);

        /// <summary>The uri leaves the app: a VIEW intent to whichever app opens it.</summary>
        public void OpenUriAction(Uri uri)
        {
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.OriginalString));
            intent.SetFlags(global::Android.Content.ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
        }

        public void QuitApplication() => ActivityThread.Top?.FinishAffinity();

        /// <summary>A text measured at about half an em a character, wrapped to the width given.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var (text, size) = view switch
            {
                Label l => (l.Text, l.FontSize),
                Button b => (b.Text, b.FontSize),
                Entry e => (e.Text ?? e.Placeholder, e.FontSize),
                Editor e => (e.Text ?? e.Placeholder, e.FontSize),
                _ => (null, 14d),
            };
            var width = (text?.Length ?? 0) * size * 0.55;
            var lines = double.IsInfinity(widthConstraint) || width <= widthConstraint || widthConstraint <= 0 ? 1 : Math.Ceiling(width / widthConstraint);
            var request = new Size(double.IsInfinity(widthConstraint) ? width : Math.Min(width, widthConstraint), lines * size * 1.2);
            return new SizeRequest(request, request);
        }
    }

    /// <summary>Animation frames, about 60 a second, on the main loop while enabled.</summary>
    internal sealed class LoopTicker : Ticker
    {
        int generation;

        protected override void EnableTimer()
        {
            var mine = ++generation;
            void Frame()
            {
                if (mine != generation) return;
                SendSignals();
                MainLoop.Post(Frame, TimeSpan.FromMilliseconds(16));
            }
            MainLoop.Post(Frame, TimeSpan.FromMilliseconds(16));
        }

        protected override void DisableTimer() => generation++;
    }

    /// <summary>The phone's screen: 1080 x 1920 pixels at 3 pixels a unit.</summary>
    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// <summary>The styles Device.Styles names, at the sizes of the type scale.</summary>
    public sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Style LabelStyle(NamedSize size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) } } };
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle),
                [Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body),
                [Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Body),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small),
            };
        }
    }

    /// <summary>The app's own storage, in its files folder.</summary>
    internal sealed class AppStorage : IIsolatedStorageFile
    {
        readonly string root;
        internal AppStorage(string root) { this.root = root; }
        string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
