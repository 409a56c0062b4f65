using System;
using Xamarin.Forms;

namespace CRM.Controls
{
    /// <summary>
    /// A background that fades in a circle from StartColor at its centre to EndColor at Radius
    /// (device units) and beyond.
    /// </summary>
    public class CircleGradientBackground : BoxView
    {
        /// <summary>
        /// Any change of colour or radius builds a new brush.
        /// </summary>
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(CircleGradientBackground), Color.Default, propertyChanged: (b, o, n) => ((CircleGradientBackground)b).Paint());
        public static readonly BindableProperty EndColorProperty = BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(CircleGradientBackground), Color.Default, propertyChanged: (b, o, n) => ((CircleGradientBackground)b).Paint());
        public static readonly BindableProperty RadiusProperty = BindableProperty.Create(nameof(Radius), typeof(double), typeof(CircleGradientBackground), 0.0, propertyChanged: (b, o, n) => ((CircleGradientBackground)b).Paint());

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        public CircleGradientBackground() : base()
        {
            // The brush radius is a share of the size, so a resize must repaint.
            SizeChanged += (s, e) => Paint();
        }

        void Paint()
        {
            // The brush takes its radius as a share of the view's size.
            var size = Math.Max(Width, Height);
            // Radius 50 on a 200×100 view gives 50 / 200 = 0.25. Before layout the size is not
            // positive, so a half is used instead of dividing by it.
            Background = new RadialGradientBrush(new GradientStopCollection
            {
                new GradientStop(StartColor, 0),
                new GradientStop(EndColor, 1),
            }, size > 0 ? Radius / size : 0.5);
        }
    }
}
