using Xamarin.Forms;

namespace CRM.Controls
{
    /// <summary>
    /// An image that a tap switches between checked and unchecked, showing CheckedImage or
    /// UnCheckedImage; with Animate the switch gives a short bounce.
    /// </summary>
    public class ToggleButton : Image
    {
        /// <summary>
        /// TwoWay, so a tap's change reaches the bound value.
        /// </summary>
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(nameof(Checked), typeof(bool), typeof(ToggleButton), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((ToggleButton)b).OnCheckedChanged());
        public static readonly BindableProperty AnimateProperty = BindableProperty.Create(nameof(Animate), typeof(bool), typeof(ToggleButton), false);
        /// <summary>
        /// Changing either image re-shows the one for the current state.
        /// </summary>
        public static readonly BindableProperty CheckedImageProperty = BindableProperty.Create(nameof(CheckedImage), typeof(ImageSource), typeof(ToggleButton), null, propertyChanged: (b, o, n) => ((ToggleButton)b).ShowImage());
        public static readonly BindableProperty UnCheckedImageProperty = BindableProperty.Create(nameof(UnCheckedImage), typeof(ImageSource), typeof(ToggleButton), null, propertyChanged: (b, o, n) => ((ToggleButton)b).ShowImage());

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        public bool Animate
        {
            get => (bool)GetValue(AnimateProperty);
            set => SetValue(AnimateProperty, value);
        }

        /// <summary>
        /// Lets XAML give the image as a string.
        /// </summary>
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource CheckedImage
        {
            get => (ImageSource)GetValue(CheckedImageProperty);
            set => SetValue(CheckedImageProperty, value);
        }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource UnCheckedImage
        {
            get => (ImageSource)GetValue(UnCheckedImageProperty);
            set => SetValue(UnCheckedImageProperty, value);
        }

        public ToggleButton() : base()
        {
            // Only flips Checked; the property change then updates the image and bounces.
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Checked = !Checked) });
        }

        /// <summary>
        /// The image switches first; the bounce then runs 50 ms down to 0.8 scale and 50 ms back.
        /// </summary>
        async void OnCheckedChanged()
        {
            ShowImage();
            // This runs on every change of Checked, so a change from a binding also bounces.
            if (Animate)
            {
                await this.ScaleTo(0.8, 50, Easing.Linear);
                await this.ScaleTo(1, 50, Easing.Linear);
            }
        }

        void ShowImage()
        {
            Source = Checked ? CheckedImage : UnCheckedImage;
        }
    }
}
