// Stand-in for Mono.Android's Android.Views: views and the inflater that builds them from the app's layout XML
// (embedded in the app as Resources/layout/NAME.xml), and the window manager that shows a view over other apps:
// the phone puts it to the user, its texts as the question and its clickable views as the answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Widget;
using StandIn;

namespace Android.Views
{
    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    [Flags]
    public enum GravityFlags { Center = 17 }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }

    public sealed class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action, float rawX, float rawY) { Action = action; RawX = rawX; RawY = rawY; }
        public MotionEventActions Action { get; }
        public float RawX { get; }
        public float RawY { get; }
    }

    public class View : Java.Lang.Object
    {
        internal readonly List<View> Children = new List<View>();
        internal string IdName;
        IOnTouchListener touchListener;

        public View(Context context) { }

        public int Id { get; set; }

        public event EventHandler Click;
        internal bool Clickable => Click != null;

        public bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;

        internal IEnumerable<View> Descendants() => new[] { this }.Concat(Children.SelectMany(c => c.Descendants()));

        public T FindViewById<T>(int id) where T : View => Descendants().FirstOrDefault(v => v.Id == id) as T;

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        public void AddView(View child) => Children.Add(child);

        public class LayoutParams : Java.Lang.Object
        {
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    [Flags]
    public enum WindowManagerFlags { NotFocusable = 8 }

    public enum WindowManagerTypes { Phone = 2002, ApplicationOverlay = 2038 }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams(int w, int h, WindowManagerTypes type, WindowManagerFlags flags, Android.Graphics.Format format) : base(w, h)
        {
            Type = type;
            Flags = flags;
            Format = format;
        }
        public WindowManagerTypes Type { get; }
        public WindowManagerFlags Flags { get; }
        public Android.Graphics.Format Format { get; }
        public GravityFlags Gravity { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }

    public interface IWindowManager : IJavaObject
    {
        void AddView(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
        void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        readonly Dictionary<View, Task<string>> shown = new Dictionary<View, Task<string>>();

        public void AddView(View view, ViewGroup.LayoutParams @params) => Show(view);

        void Show(View view)
        {
            var all = view.Descendants().ToList();
            var texts = all.OfType<TextView>().Where(t => !(t is Button) && !string.IsNullOrEmpty(t.Text)).Select(t => t.Text).ToList();
            var clickable = all.Where(v => v.Clickable).ToList();
            string Label(View v) => v is TextView t && !string.IsNullOrEmpty(t.Text) ? t.Text : v.IdName;
            var asked = Phone.Ask(texts.FirstOrDefault(), string.Join("\n", texts.Skip(1)), clickable.Select(Label).ToArray());
            lock (shown) shown[view] = asked;
            asked.ContinueWith(t => MainLoop.Post(() =>
            {
                lock (shown) if (!shown.TryGetValue(view, out var current) || current != asked) return;
                var chosen = clickable.FirstOrDefault(v => Label(v) == t.Result);
                if (chosen != null) chosen.PerformClick(); else Show(view);
            }));
        }

        public void RemoveView(View view)
        {
            Task<string> asked;
            lock (shown) if (!shown.Remove(view, out asked)) throw new ArgumentException("view not attached to window manager");
            Phone.Withdraw(asked);
        }

        // Where the view lies on the screen changes nothing the user is asked.
        public void UpdateViewLayout(View view, ViewGroup.LayoutParams @params) { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        /// <summary>Builds the views of the app's layout with this id, from its XML.</summary>
        public virtual View Inflate(int resource, ViewGroup root)
        {
            var app = Android.App.Application.Current?.GetType().Assembly;
            var assemblies = new[] { app }.Where(a => a != null).Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic));
            foreach (var assembly in assemblies)
            {
                var ids = ResourceClass(assembly, "Id");
                var name = ResourceClass(assembly, "Layout")?.GetFields(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == resource)?.Name;
                if (name == null) continue;
                var stream = assembly.GetManifestResourceNames()
                    .Where(n => n.EndsWith("layout." + name + ".xml", StringComparison.OrdinalIgnoreCase) || n.EndsWith("layout." + name + ".axml", StringComparison.OrdinalIgnoreCase))
                    .Select(assembly.GetManifestResourceStream).FirstOrDefault()
                    ?? throw new InvalidOperationException($"layout {name} is not in {assembly.GetName().Name}");
                using (stream)
                {
                    var view = Build(XDocument.Load(stream).Root, ids);
                    root?.AddView(view);
                    return view;
                }
            }
            throw new ArgumentException($"no layout has id {resource}", nameof(resource));
        }

        static Type ResourceClass(Assembly assembly, string nested)
        {
            try
            {
                return assembly.GetTypes().FirstOrDefault(t => t.Name == nested && t.DeclaringType?.Name == "Resource" && t.DeclaringType.Namespace?.StartsWith("Android") != true);
            }
            catch (ReflectionTypeLoadException) { return null; }
        }

        View Build(XElement element, Type ids)
        {
            View view = element.Name.LocalName switch
            {
                "TextView" => new TextView(context),
                "Button" => new Button(context),
                "ImageView" => new ImageView(context),
                "LinearLayout" => new LinearLayout(context),
                var other when other.EndsWith("Layout") => new ViewGroup(context),
                _ => new View(context),
            };
            var id = (string)element.Attribute(android + "id");
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = (int)(ids?.GetField(view.IdName)?.GetValue(null) ?? throw new InvalidOperationException($"Resource.Id.{view.IdName} is missing"));
            }
            if (view is TextView text) text.Text = (string)element.Attribute(android + "text");
            foreach (var child in element.Elements()) view.Children.Add(Build(child, ids));
            return view;
        }
    }
}
