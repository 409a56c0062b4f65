/*
 * Shows whatever model object the caller passes in through this page's XAML bindings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveriesDetail : ContentPage
    {
		public DeliveriesDetail(object model)
		{
			InitializeComponent();

            // Child elements inherit this context, so their bindings read from the model.
            BindingContext = model;

        }

      
    }
}
