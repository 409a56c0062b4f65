/*
 * A white ContentView card with zero padding that fills horizontally and aligns to the top. It
 * exposes bindable CornerRadius and Elevation floats, and it reports a fixed measure when it has
 * no Content.
 */
using CRM;
using Xamarin.Forms;

namespace  CRM.Controls
{
	public class PromptCardView : ContentView
	{
		public PromptCardView() {
			BackgroundColor = Color.White;
            Padding = 0;
            HorizontalOptions=LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Start;
        }

		public float CornerRadius {
			get => (float)GetValue (CornerRadiusProperty);
            set
            {
                SetValue(CornerRadiusProperty, value);
            }
		}
        public float Elevation
        {
            get => (float)GetValue(ElevationProperty);
            set
            {
                SetValue(ElevationProperty, value);
            }
        }
		/// <summary>
		/// With no Content the card returns 100 by 100 whatever the constraints; otherwise it uses
		/// the normal measurement.
		/// </summary>
		protected override SizeRequest OnMeasure (double widthConstraint,double heightConstraint)
		{
			if (Content == null)
				return new SizeRequest(new Size(100,100));
			return base.OnMeasure (widthConstraint, heightConstraint);
		}
		/// <summary>
		/// The defaults are 3 for CornerRadius and -1 for Elevation. They are written as float
		/// literals because the getters unbox the stored value straight to float.
		/// </summary>
		public static readonly BindableProperty CornerRadiusProperty =
			BindableProperty.Create (nameof(CornerRadius), typeof(float), typeof(PromptCardView),  3.0f);
        public static readonly BindableProperty ElevationProperty =
            BindableProperty.Create(nameof(Elevation), typeof(float), typeof(PromptCardView), -1.0f);
    }
}
