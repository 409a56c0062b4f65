using System;
using Xamarin.Forms;

namespace CRM.Controls
{
    /// <summary>
    /// A bar at the foot of a page that shows Message while IsOpen. With AutoClose set it closes
    /// itself three seconds after it opens, or after AutoClose is set while it is open.
    /// </summary>
    public class SnackBar : ContentView
    {
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(SnackBar), null, propertyChanged: (b, o, n) => ((SnackBar)b).label.Text = (string)n);
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SnackBar), false, propertyChanged: (b, o, n) => ((SnackBar)b).OnOpenChanged());
        public static readonly BindableProperty AutoCloseProperty = BindableProperty.Create(nameof(AutoClose), typeof(bool), typeof(SnackBar), false, propertyChanged: (b, o, n) => ((SnackBar)b).OnOpenChanged());

        readonly Label label = new Label { TextColor = Color.White, Margin = new Thickness(10) };

        public SnackBar()
        {
            Content = label;
            IsVisible = false;
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public bool AutoClose
        {
            get => (bool)GetValue(AutoCloseProperty);
            set => SetValue(AutoCloseProperty, value);
        }

        void OnOpenChanged()
        {
            IsVisible = IsOpen;
            if (IsOpen && AutoClose)
            {
                // AutoClose is read again when the time is up, so a bar made to stay meanwhile stays.
                Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                {
                    if (AutoClose)
                        IsOpen = false;
                    return false;
                });
            }
        }
    }
}
