/*
 * Image that runs a bindable TapCommand when tapped; each time the command changes, its gesture
 * recognizers are replaced by one tap recognizer bound to the new command.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CRM.Controls
{
    public class TapImage : Image
    {
        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create("TapCommand", typeof(ICommand), typeof(TapImage), null, BindingMode.TwoWay, null, OnCommandChanged);
        public ICommand TapCommand
        {
            set { SetValue(TapCommandProperty, value); }
            get { return (ICommand)GetValue(TapCommandProperty); }
        }
        private static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var local = bindable as TapImage;
            // Clearing first keeps only one tap recognizer, but it also drops any other
            // recognizers on the image.
            local?.GestureRecognizers.Clear();
            local?.GestureRecognizers.Add(new TapGestureRecognizer() { Command = local?.TapCommand });
        }
    }
}
