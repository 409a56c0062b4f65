using System;
using Xamarin.Forms;

namespace CRM.Controls
{
    /// <summary>
    /// A banner that shows Message while IsOpen is true (the pages' x:Name SnackB); with AutoClose
    /// on it closes itself a few seconds after it was last set.
    /// </summary>
    public class SnackBar : ContentView
    {
        public static readonly BindableProperty MessageProperty = BindableProperty.Create(nameof(Message), typeof(string), typeof(SnackBar), null, propertyChanged: (b, o, n) => ((SnackBar)b).label.Text = (string)n);
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SnackBar), false, propertyChanged: (b, o, n) => ((SnackBar)b).Update());
        public static readonly BindableProperty AutoCloseProperty = BindableProperty.Create(nameof(AutoClose), typeof(bool), typeof(SnackBar), false, propertyChanged: (b, o, n) => ((SnackBar)b).Update());

        readonly Label label = new Label { TextColor = Color.White, Margin = new Thickness(10) };
        // Each change counts up, so a close timer started before a later change does nothing.
        int version;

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

        void Update()
        {
            var current = ++version;
            IsVisible = IsOpen;
            if (IsOpen && AutoClose)
                Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                {
                    if (current == version)
                        IsOpen = false;
                    return false;
                });
        }
    }
}
