// Stand-in for the phone itself, under the Android stand-ins: its storage folder, its position, the user
// who answers what the app asks, what leaves the app, and the app's main thread. This is no Android API:
// stubs/Launcher and the tests set it up and drive it; the other stand-ins go through it.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn
{
    /// <summary>A question the app puts to the user (alert, action sheet, permission, dialog, prompt).</summary>
    public sealed class Prompt
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string[] Buttons { get; set; }
        /// <summary>True where the user also types a text (a prompt with an entry).</summary>
        public bool TakesText { get; set; }
        internal readonly TaskCompletionSource<string> Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public static class Phone
    {
        /// <summary>The folder that holds the phone's storage: the app's files, its personal folder and public Downloads.</summary>
        public static string StorageDir { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "crm-phone");

        /// <summary>The app installed on the phone, as its manifest names it.</summary>
        public static string PackageName { get; set; } = "in.prompt.livecommerce";

        /// <summary>The installed app's version name.</summary>
        public static string VersionName { get; set; } = "1.0";

        /// <summary>The battery's charge in percent.</summary>
        public static int BatteryPercent { get; set; } = 100;

        /// <summary>Whether the user let the app draw over other apps.</summary>
        public static bool DrawOverlays { get; set; } = true;

        static (double Latitude, double Longitude)? position;

        /// <summary>The phone's position; null while GPS is off.</summary>
        public static (double Latitude, double Longitude)? Position
        {
            get => position;
            set { position = value; PositionChanged?.Invoke(); }
        }

        /// <summary>Raised when the phone gets a new position or GPS goes off.</summary>
        public static event Action PositionChanged;

        static bool online = true;

        /// <summary>Whether the phone has a network; a change raises OnlineChanged.</summary>
        public static bool Online { get => online; set { if (online == value) return; online = value; OnlineChanged?.Invoke(); } }

        public static event Action OnlineChanged;

        static readonly List<Prompt> open = new List<Prompt>();

        /// <summary>The questions waiting for the user, the newest last.</summary>
        public static IReadOnlyList<Prompt> OpenPrompts { get { lock (open) return open.ToArray(); } }

        /// <summary>Puts a question to the user; the task ends with the button the user chose (or the text typed).</summary>
        public static Task<string> Ask(string title, string message, params string[] buttons)
        {
            var prompt = new Prompt { Title = title, Message = message, Buttons = buttons };
            lock (open) open.Add(prompt);
            Changed?.Invoke();
            return prompt.Answer.Task;
        }

        /// <summary>Asks the user to type a text; the task ends with the text, or with the button pressed instead.</summary>
        public static Task<string> AskText(string title, string message, params string[] buttons)
        {
            var prompt = new Prompt { Title = title, Message = message, Buttons = buttons, TakesText = true };
            lock (open) open.Add(prompt);
            Changed?.Invoke();
            return prompt.Answer.Task;
        }

        /// <summary>The user answers the newest open question.</summary>
        public static bool Answer(string buttonOrText)
        {
            Prompt prompt;
            lock (open)
            {
                if (open.Count == 0) return false;
                prompt = open[open.Count - 1];
                open.RemoveAt(open.Count - 1);
            }
            prompt.Answer.TrySetResult(buttonOrText);
            return true;
        }

        /// <summary>The app takes back a question it put (a dialog dismissed, an overlay removed): it ends unanswered, with null.</summary>
        public static void Withdraw(Task<string> asked)
        {
            Prompt prompt;
            lock (open)
            {
                prompt = open.Find(p => p.Answer.Task == asked);
                if (prompt == null) return;
                open.Remove(prompt);
            }
            prompt.Answer.TrySetResult(null);
            Changed?.Invoke();
        }

        /// <summary>The app's process ends: the questions it put go with it.</summary>
        internal static void ClearPrompts()
        {
            lock (open) open.Clear();
        }

        /// <summary>Raised when a question is put to the user or taken back.</summary>
        public static event Action Changed;

        /// <summary>What leaves the app (an intent to another app, a call, an e-mail) as the phone shows it.</summary>
        public static readonly List<string> Outside = new List<string>();

        public static void ShowOutside(string line)
        {
            lock (Outside) Outside.Add(line);
            Console.WriteLine(line);
        }
    }

    /// <summary>The app's main thread: one loop that runs what is posted to it, in order, when it is due.</summary>
    public static class MainLoop
    {
        static readonly object gate = new object();
        static readonly List<(DateTime Due, long Seq, Action Work)> queue = new List<(DateTime, long, Action)>();
        static long seq;

        public static Thread Thread { get; private set; }
        public static bool IsMainThread => Thread.CurrentThread == Thread;

        /// <summary>Makes the calling thread the main thread, with a synchronization context that posts to this loop.</summary>
        public static void Attach()
        {
            Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(current = new Context());
        }

        /// <summary>Drops everything queued: the app's process ends.</summary>
        internal static void Clear()
        {
            lock (gate) queue.Clear();
        }

        public static void Post(Action work, TimeSpan delay = default)
        {
            lock (gate)
            {
                queue.Add((DateTime.UtcNow + delay, seq++, work));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs everything that is due now; false when nothing was.</summary>
        public static bool RunDue()
        {
            var ran = false;
            while (true)
            {
                Action work = null;
                lock (gate)
                {
                    var now = DateTime.UtcNow;
                    var next = -1;
                    for (var i = 0; i < queue.Count; i++)
                        if (queue[i].Due <= now && (next < 0 || queue[i].Due < queue[next].Due || (queue[i].Due == queue[next].Due && queue[i].Seq < queue[next].Seq)))
                            next = i;
                    if (next < 0) return ran;
                    work = queue[next].Work;
                    queue.RemoveAt(next);
                }
                work();
                ran = true;
            }
        }

        /// <summary>Runs the loop until nothing has been due for <paramref name="settle"/>, or <paramref name="max"/> has passed.</summary>
        public static void RunUntilIdle(TimeSpan settle, TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                if (RunDue()) { quietSince = DateTime.UtcNow; continue; }
                if (DateTime.UtcNow - quietSince >= settle) return;
                lock (gate) Monitor.Wait(gate, 10);
            }
        }

        /// <summary>Runs the loop until <paramref name="done"/> holds or <paramref name="max"/> has passed.</summary>
        public static bool RunUntil(Func<bool> done, TimeSpan max)
        {
            var end = DateTime.UtcNow + max;
            while (!done())
            {
                if (DateTime.UtcNow >= end) return false;
                if (!RunDue()) lock (gate) Monitor.Wait(gate, 10);
            }
            return true;
        }

        static Context current;

        /// <summary>The main thread's context; one of an ended process no longer posts: its late awaits are dropped.</summary>
        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) { if (this == current) MainLoop.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    MainLoop.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
