/*
 * Displays an order detail page whose XAML bindings resolve against the OrdersViewModel handed in
 * by the caller.
 */
using CRM.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CRM.Effects;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetail : ContentPage
    {
        public OrderDetail(OrdersViewModel model)
        {
            InitializeComponent();
            // The page creates no view model of its own; the caller must supply it.
            BindingContext = model;
        }
    }
}
