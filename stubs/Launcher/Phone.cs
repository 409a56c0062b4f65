// The phone: starts the app as Android does (its Application, then its activity with the deep link), runs the
// app's main thread between the user's commands, and carries out the user's touches on what the screen shows.
using System;
using System.Collections.Generic;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Plugin.FirebasePushNotification;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using StandIn;
using Xamarin.Forms;

namespace Launcher
{
    /// <summary>A command the phone cannot carry out: unknown, or naming nothing on the screen.</summary>
    public sealed class CommandException : Exception
    {
        public CommandException(string message) : base(message) { }
    }

    public sealed class Phone
    {
        /// <summary>The app is idle once its main thread has had nothing to do for this long and no request of it is under way.</summary>
        public TimeSpan Settle { get; set; } = TimeSpan.FromSeconds(1);
        /// <summary>The longest the phone waits for the app to become idle after a command.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(60);
        public Activity Activity { get; private set; }

        Phone() { }

        /// <summary>Starts the app's MainApplication and MainActivity (CRM.Droid, in the app's assembly).</summary>
        public static Phone Start(string server, string dataDir, string deepLink) =>
            Start(AppType("CRM.Droid.MainApplication"), AppType("CRM.Droid.MainActivity"), server, dataDir, deepLink);

        static Type AppType(string name) =>
            System.Type.GetType(name + ", LiveCommerce.Android") ?? throw new InvalidOperationException(name + " is not in the app's build");

        /// <summary>Starts the app on the calling thread, which becomes its main thread: the Application, then the activity
        /// with the deep link as its intent's data; returns once the app is idle.</summary>
        public static Phone Start(Type application, Type activity, string server = null, string dataDir = null, string deepLink = null)
        {
            if (server != null) Environment.SetEnvironmentVariable("CRM_SERVER", server);
            if (dataDir != null) StandIn.Phone.StorageDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(StandIn.Phone.StorageDir);
            Network.Watch();
            if (started)
            {
                // What an earlier start left on the screen goes with its process: popups, its pages, the focus (its open
                // questions, queued work and main-thread context go in ActivityThread.StartApplication).
                while (PopupNavigation.Instance.PopupStack.Count > 0) NavigationExtension.PopPopupAsync(null);
                Xamarin.Forms.Application.Current = null;
                focused = null;
                NewProcess(application.Assembly);
            }
            started = true;
            try
            {
                typeof(ActivityThread).GetMethod(nameof(ActivityThread.StartApplication)).MakeGenericMethod(application).Invoke(null, null);
            }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            var intent = deepLink == null ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, Android.Net.Uri.Parse(deepLink));
            var phone = new Phone { Activity = ActivityThread.StartActivity(activity, intent) };
            return Crashes(() => { phone.Idle(); return phone; });
        }

        /// <summary>An exception that the app leaves unhandled on its main thread ends its process, as on Android: the runtime
        /// raises AppDomain.UnhandledException (where the app logs crashes), and the exception goes on to whoever drives the phone.</summary>
        static T Crashes<T>(Func<T> run)
        {
            try { return run(); }
            catch (Exception e) when (!(e is CommandException))
            {
                System.Runtime.ExceptionServices.ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(e);
                throw;
            }
        }

        static bool started;

        /// <summary>Android starts the app in a new process: the app's own changeable static state, left by a start before
        /// in this process, begins afresh (its static initializers run again).</summary>
        static void NewProcess(Assembly app)
        {
            foreach (var type in app.GetTypes().Where(t => !t.IsGenericTypeDefinition))
            {
                var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsLiteral && !f.FieldType.IsPointer && !f.FieldType.IsByRefLike).ToList();
                if (fields.Count == 0) continue;
                fields.ForEach(f => f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null));
                if (type.TypeInitializer == null) continue;
                // Called as a method: ConstructorInfo.Invoke would only check that the type is initialized, and leave the fields null.
                var rerun = new System.Reflection.Emit.DynamicMethod("cctor", null, System.Type.EmptyTypes, type.Module, true);
                var il = rerun.GetILGenerator();
                il.Emit(System.Reflection.Emit.OpCodes.Call, type.TypeInitializer);
                il.Emit(System.Reflection.Emit.OpCodes.Ret);
                try { rerun.CreateDelegate<Action>()(); } catch (Exception) { }
            }
        }

        public Screen Screen() => Launcher.Screen.Capture();

        /// <summary>Runs the main thread until the app is idle.</summary>
        public void Idle()
        {
            if (!MainLoop.IsMainThread) throw new InvalidOperationException("The phone is driven from the thread that started the app (its main thread).");
            var end = DateTime.UtcNow + MaxWait;
            while (true)
            {
                MainLoop.RunUntilIdle(Settle, Left(end));
                if (Network.InFlight == 0 || !MainLoop.RunUntil(() => Network.InFlight == 0, Left(end))) return;
            }
        }

        static TimeSpan Left(DateTime end) => end > DateTime.UtcNow ? end - DateTime.UtcNow : TimeSpan.Zero;

        /// <summary>Carries out one command of the user, waits until the app is idle and gives the screen as text.</summary>
        public string Do(string command) => Crashes(() => Act(command));

        string Act(string command)
        {
            var line = command.Trim();
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var args = space < 0 ? "" : line.Substring(space + 1).Trim();
            if (!MainLoop.IsMainThread) throw new InvalidOperationException("The phone is driven from the thread that started the app (its main thread).");
            if (focused != null && verb.ToLowerInvariant() != "wait")
            {
                // Touching anything else takes the focus from the field typed into last, as on a phone.
                focused.SetValue(FocusedKey, false);
                focused = null;
                Idle();
            }
            var screen = Screen();
            switch (verb.ToLowerInvariant())
            {
                case "tap":
                    (screen.Find(Unquote(args), i => i.Tap != null) ?? throw Missing(command)).Tap();
                    break;
                case "type":
                    var (field, text) = Target(screen, args, command, "entry", "editor", "search");
                    Type((InputView)field.Element, text);
                    break;
                case "pick":
                    var (picker, choice) = Target(screen, args, command, "picker", "date");
                    Pick((View)picker.Element, choice, command);
                    break;
                case "row":
                    var words = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0 || !int.TryParse(words[words.Length - 1], out var number)) throw new CommandException("row [NAME] N");
                    var listName = Unquote(string.Join(" ", words.Take(words.Length - 1)));
                    var list = listName.Length == 0 ? screen.Items.FirstOrDefault(i => i.Kind == "list") : screen.Find(listName, "list");
                    (screen.Items.FirstOrDefault(i => i.Kind == "row" && i.List == list && i.Row == number) ?? throw Missing(command)).Tap();
                    break;
                case "scroll":
                    // The user scrolls the list to its end: its last row comes on screen.
                    var scrolled = args.Length == 0 ? screen.Items.FirstOrDefault(i => i.Kind == "list") : screen.Find(Unquote(args), "list");
                    var last = screen.Items.LastOrDefault(i => i.Kind == "row" && i.List == scrolled);
                    if (!(scrolled?.Element is ListView view) || !(last?.Element is Cell cell)) throw Missing(command);
                    view.SendCellAppearing(cell);
                    break;
                case "answer":
                    var prompt = screen.Prompts.LastOrDefault() ?? throw new CommandException("answer: nothing is asked");
                    var answer = Unquote(args);
                    var button = prompt.Buttons.FirstOrDefault(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase));
                    if (button == null && !prompt.TakesText) throw new CommandException($"answer: the question has no button '{answer}'");
                    StandIn.Phone.Answer(button ?? answer);
                    break;
                case "back":
                    // Back closes what is on top: a question put to the user, a popup, the open menu drawer; else it goes to the activity.
                    if (screen.Prompts.Count > 0) StandIn.Phone.Answer(null);
                    else if (PopupNavigation.Instance.PopupStack.LastOrDefault() is Page popup) popup.SendBackButtonPressed();
                    else if (screen.Pages.OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented) is FlyoutPage drawer) drawer.IsPresented = false;
                    else ActivityThread.Back();
                    break;
                case "menu":
                    (screen.Pages.OfType<FlyoutPage>().FirstOrDefault() ?? throw new CommandException("menu: this screen has no menu")).IsPresented = true;
                    break;
                case "notify":
                    FirebasePushNotificationManager.OpenNotification(Unquote(args));
                    break;
                case "gps":
                    var at = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (args == "off") StandIn.Phone.Position = null;
                    else if (at.Length == 2) StandIn.Phone.Position = (Number(at[0]), Number(at[1]));
                    else throw new CommandException("gps LAT LON | gps off");
                    break;
                case "sign":
                    var pad = args.Length == 0 ? screen.Items.FirstOrDefault(i => i.Kind == "signature") : screen.Find(Unquote(args), "signature");
                    ((SignaturePadView)(pad ?? throw Missing(command)).Element).AddStroke(new[] { new Point(10, 40), new Point(60, 10), new Point(110, 40), new Point(160, 15) });
                    break;
                case "wait":
                    MainLoop.RunUntil(() => false, TimeSpan.FromSeconds(double.TryParse(args, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) ? seconds : throw new CommandException("wait SECONDS")));
                    break;
                default:
                    throw new CommandException($"{verb}: not a command (tap, type, pick, row, scroll, answer, back, menu, notify, gps, sign, wait, quit)");
            }
            Idle();
            return Screen().ToString();
        }

        static double Number(string text) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : throw new CommandException(text + ": not a number");

        static Exception Missing(string command) => new CommandException(command + ": the screen shows no such thing");

        static string Unquote(string text) => text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"' ? text.Substring(1, text.Length - 2) : text;

        /// <summary>Splits "NAME TEXT": a quoted name, else the longest run of leading words that names an item of these kinds;
        /// an unnamed item goes by its kind (the first "date", "search", ...).</summary>
        static (Item, string) Target(Screen screen, string args, string command, params string[] kinds)
        {
            if (args.StartsWith("\"") && args.IndexOf('"', 1) is var close && close > 0)
                return (screen.Find(args.Substring(1, close - 1), kinds) ?? throw Missing(command), Unquote(args.Substring(close + 1).Trim()));
            var words = args.Split(' ');
            for (var n = words.Length - 1; n >= 1; n--)
            {
                var name = string.Join(" ", words.Take(n));
                var item = screen.Items.FirstOrDefault(i => kinds.Contains(i.Kind) && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase))
                    ?? screen.Items.FirstOrDefault(i => kinds.Contains(i.Kind) && i.Name == null && string.Equals(i.Kind, name, StringComparison.OrdinalIgnoreCase));
                if (item != null) return (item, Unquote(string.Join(" ", words.Skip(n))));
            }
            throw Missing(command);
        }

        /// <summary>The user types the text into the field and presses the keyboard's done (or search) key.</summary>
        // The key of VisualElement.IsFocused, which only the platform sets: the field the user touches gets the focus.
        static readonly BindablePropertyKey FocusedKey = VisualElement.IsFocusedPropertyKey;
        static VisualElement focused;

        static void Type(InputView field, string text)
        {
            if (!field.IsEnabled || field.IsReadOnly) return;
            field.SetValue(FocusedKey, true);
            focused = field;
            field.Text = text;
            switch (field)
            {
                case Entry entry: entry.SendCompleted(); break;
                case Editor editor: editor.SendCompleted(); break;
                case SearchBar search: search.OnSearchButtonPressed(); break;
            }
        }

        static void Pick(View view, string choice, string command)
        {
            if (!view.IsEnabled) return;
            if (view is DatePicker date)
            {
                date.Date = DateTime.TryParse(choice, CultureInfo.InvariantCulture, DateTimeStyles.None, out var day) ? day : throw new CommandException(command + ": not a date");
                return;
            }
            var picker = (Picker)view;
            var items = picker.Items.ToList();
            var index = items.FindIndex(i => string.Equals(i, choice, StringComparison.OrdinalIgnoreCase));
            if (index < 0) index = items.FindIndex(i => i != null && i.IndexOf(choice, StringComparison.OrdinalIgnoreCase) >= 0);
            if (index < 0) throw new CommandException(command + ": the picker offers no such choice");
            picker.SelectedIndex = index;
        }

        /// <summary>Counts the HTTP requests under way, from the runtime's HTTP diagnostics.</summary>
        static class Network
        {
            static int inFlight;
            public static int InFlight => Volatile.Read(ref inFlight);

            static Network() => DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref inFlight);
                    }));
            }));

            public static void Watch() { }
        }

        sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> next;
            public Observer(Action<T> next) { this.next = next; }
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
