// Stand-in for SignaturePad.Forms' SignaturePadView: a pad the user signs on. It shows its prompt and
// caption, and a clear button once signed; each stroke the user makes (AddStroke, the phone's `sign`)
// runs StrokeCompletedCommand, clearing runs ClearedCommand, and GetImageStreamAsync draws the strokes
// into an image with SkiaSharp (none while the pad is blank).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    /// <summary>
    /// Only Png is defined in this stub; SignaturePad.Forms also offers Jpeg.
    /// </summary>
    public enum SignatureImageFormat
    {
        Png,
    }

    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty CaptionTextProperty = BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView));
        public static readonly BindableProperty PromptTextProperty = BindableProperty.Create(nameof(PromptText), typeof(string), typeof(SignaturePadView),
            propertyChanged: (b, o, n) => ((SignaturePadView)b).prompt.IsVisible = !string.IsNullOrEmpty((string)n));
        public static readonly BindableProperty ClearTextProperty = BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView));
        /// <summary>
        /// Nothing in this stub draws a signature line, so this colour is only stored;
        /// SignaturePad.Forms draws the line under the pad in it.
        /// </summary>
        public static readonly BindableProperty SignatureLineColorProperty = BindableProperty.Create(nameof(SignatureLineColor), typeof(Color), typeof(SignaturePadView), Color.Gray);
        public static readonly BindableProperty StrokeCompletedCommandProperty = BindableProperty.Create(nameof(StrokeCompletedCommand), typeof(ICommand), typeof(SignaturePadView));
        public static readonly BindableProperty ClearedCommandProperty = BindableProperty.Create(nameof(ClearedCommand), typeof(ICommand), typeof(SignaturePadView));

        const float StrokeWidth = 3, Border = 10;
        readonly List<Point[]> strokes = new List<Point[]>();
        readonly Label prompt = new Label { IsVisible = false };
        readonly Button clear = new Button { IsVisible = false };

        public SignaturePadView()
        {
            var caption = new Label();
            caption.SetBinding(Label.TextProperty, new Binding(nameof(CaptionText), source: this));
            prompt.SetBinding(Label.TextProperty, new Binding(nameof(PromptText), source: this));
            clear.SetBinding(Button.TextProperty, new Binding(nameof(ClearText), source: this));
            clear.Clicked += (s, e) => Clear();
            Content = new StackLayout { Spacing = 0, Children = { prompt, caption, clear } };
        }

        public string CaptionText
        {
            get => (string)GetValue(CaptionTextProperty);
            set => SetValue(CaptionTextProperty, value);
        }

        public string PromptText
        {
            get => (string)GetValue(PromptTextProperty);
            set => SetValue(PromptTextProperty, value);
        }

        public string ClearText
        {
            get => (string)GetValue(ClearTextProperty);
            set => SetValue(ClearTextProperty, value);
        }

        /// <summary>The colour of the line the user signs above.</summary>
        public Color SignatureLineColor
        {
            get => (Color)GetValue(SignatureLineColorProperty);
            set => SetValue(SignatureLineColorProperty, value);
        }

        public ICommand StrokeCompletedCommand
        {
            get => (ICommand)GetValue(StrokeCompletedCommandProperty);
            set => SetValue(StrokeCompletedCommandProperty, value);
        }

        public ICommand ClearedCommand
        {
            get => (ICommand)GetValue(ClearedCommandProperty);
            set => SetValue(ClearedCommandProperty, value);
        }

        /// <summary>True while nothing is signed.</summary>
        public bool IsBlank => strokes.Count == 0;

        /// <summary>The user draws one stroke through these points (pad coordinates).</summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points.ToArray();
            if (stroke.Length == 0) return;
            strokes.Add(stroke);
            clear.IsVisible = true;
            Run(StrokeCompletedCommand);
        }

        /// <summary>Wipes the pad, as its clear button does.</summary>
        public void Clear()
        {
            strokes.Clear();
            clear.IsVisible = false;
            Run(ClearedCommand);
        }

        /// <summary>The strokes drawn on a transparent image just large enough for them; null while the pad is blank.</summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format)
        {
            if (IsBlank) return Task.FromResult<Stream>(null);
            var all = strokes.SelectMany(s => s).ToArray();
            var left = (float)all.Min(p => p.X) - Border;
            var top = (float)all.Min(p => p.Y) - Border;
            var width = (int)System.Math.Ceiling(all.Max(p => p.X) - left + Border);
            var height = (int)System.Math.Ceiling(all.Max(p => p.Y) - top + Border);

            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var paint = new SKPaint { Color = SKColors.Black, Style = SKPaintStyle.Stroke, StrokeWidth = StrokeWidth, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round, IsAntialias = true })
            {
                surface.Canvas.Clear(SKColors.Transparent);
                foreach (var stroke in strokes)
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X - left, (float)stroke[0].Y - top);
                        foreach (var p in stroke)
                            path.LineTo((float)p.X - left, (float)p.Y - top);
                        surface.Canvas.DrawPath(path, paint);
                    }
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
            }
        }

        static void Run(ICommand command)
        {
            if (command?.CanExecute(null) == true)
                command.Execute(null);
        }
    }
}
