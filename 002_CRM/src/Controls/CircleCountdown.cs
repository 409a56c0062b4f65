using System;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace CRM.Controls
{
    /// <summary>
    /// A ring drawn clockwise from the top for Progress percent (0 to 100) of its circle, in a
    /// stroke of StrokeWidth that shades from ProgressStartColor to ProgressEndColor.
    /// </summary>
    public class CircleCountdown : ContentView
    {
        /// <summary>
        /// Any change of these four redraws at once, so the ring always shows the latest values
        /// together.
        /// </summary>
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(CircleCountdown), 0.0, propertyChanged: (b, o, n) => ((CircleCountdown)b).Draw());
        public static readonly BindableProperty ProgressStartColorProperty = BindableProperty.Create(nameof(ProgressStartColor), typeof(Color), typeof(CircleCountdown), Color.Default, propertyChanged: (b, o, n) => ((CircleCountdown)b).Draw());
        public static readonly BindableProperty ProgressEndColorProperty = BindableProperty.Create(nameof(ProgressEndColor), typeof(Color), typeof(CircleCountdown), Color.Default, propertyChanged: (b, o, n) => ((CircleCountdown)b).Draw());
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(double), typeof(CircleCountdown), 1.0, propertyChanged: (b, o, n) => ((CircleCountdown)b).Draw());

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public Color ProgressStartColor
        {
            get => (Color)GetValue(ProgressStartColorProperty);
            set => SetValue(ProgressStartColorProperty, value);
        }

        public Color ProgressEndColor
        {
            get => (Color)GetValue(ProgressEndColorProperty);
            set => SetValue(ProgressEndColorProperty, value);
        }

        public double StrokeWidth
        {
            get => (double)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        readonly Xamarin.Forms.Shapes.Path ring = new Xamarin.Forms.Shapes.Path();

        public CircleCountdown()
        {
            Content = ring;
            // Before layout Width and Height are not positive, so the radius is not positive and
            // nothing is drawn; the first size change draws the ring.
            SizeChanged += (s, e) => Draw();
        }

        void Draw()
        {
            // The stroke is centred on the path, so half its width is taken off to keep it inside
            // the view. For example, 100×80 with stroke 10 gives a radius of 40 - 5 = 35.
            var radius = Math.Min(Width, Height) / 2 - StrokeWidth / 2;
            // Progress is clamped to 0..100 and turned into degrees: 25 gives 90.
            var sweep = Math.Max(0, Math.Min(100, Progress)) * 3.6;
            ring.StrokeThickness = StrokeWidth;
            ring.Stroke = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(ProgressStartColor, 0),
                new GradientStop(ProgressEndColor, 1),
            });
            // The brush is set before this return, so colours stay current even when nothing is
            // drawn. The path is cleared so no earlier arc is left behind.
            if (radius <= 0 || sweep == 0)
            {
                ring.Data = null;
                return;
            }
            var center = new Point(Width / 2, Height / 2);
            // An arc ending at its own start point draws nothing, so a full ring is drawn as an
            // ellipse.
            if (sweep >= 360)
            {
                ring.Data = new EllipseGeometry(center, radius, radius);
                return;
            }
            var angle = sweep * Math.PI / 180;
            // The end point is measured clockwise from twelve o'clock, and y grows downward, so y
            // uses minus cos. At 90° the end is (center.X + radius, center.Y). A sweep over 180
            // needs the large arc.
            var arc = new ArcSegment(new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle)),
                new Size(radius, radius), 0, SweepDirection.Clockwise, sweep > 180);
            // Starts at the top of the circle. It is left open so no chord is stroked back to the
            // start.
            var figure = new PathFigure { StartPoint = new Point(center.X, center.Y - radius), IsClosed = false };
            figure.Segments.Add(arc);
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            ring.Data = geometry;
        }
    }
}
