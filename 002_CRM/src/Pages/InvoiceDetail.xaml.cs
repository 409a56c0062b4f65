/*
 * Loads the page's compiled XAML layout, then makes the caller's InvoicesViewModel the source for
 * its data bindings.
 */
using CRM.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages {
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class InvoiceDetail : Xamarin.Forms.ContentPage {
        
        public InvoiceDetail(InvoicesViewModel model) 
        {
            InitializeComponent();
            // Bindings in the page's XAML that set no source of their own resolve against this
            // model.
            BindingContext = model;
        }
    }
}
