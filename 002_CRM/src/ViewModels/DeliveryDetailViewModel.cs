using Xamarin.Forms;

namespace CRM.ViewModels
{
    /// <summary>
    /// Busy state of the delivery detail page, which skips its appearing work while a load runs.
    /// </summary>
    public class DeliveryDetailViewModel : BindableObject
    {
        public static readonly BindableProperty IsBusyProperty =
          BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(DeliveryDetailViewModel), false, BindingMode.TwoWay);
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
    }
}
