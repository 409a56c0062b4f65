// Stand-in for Mono.Android's Android.Widget: the widgets of the update overlay's layout.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public void SetText(string text, BufferType type) => Text = text;

        /// <summary>Java enums are bound as classes with a static per value.</summary>
        public sealed class BufferType : Java.Lang.Object
        {
            BufferType() { }
            public static BufferType Normal { get; } = new BufferType();
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }
}
