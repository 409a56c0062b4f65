/*
 * Xamarin.Forms page that builds its XAML controls once at construction and binds a new
 * PaymentOutViewModel, given the page itself, whenever it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microcharts;
using SkiaSharp;
using CRM.Models;
using SignaturePad.Forms;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentOut : ContentPage
    {
        public PaymentOut()
        {
            // Must run first so the controls built in PaymentOut.InitializeComponent exist.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Runs on every appearance, so each return to the page replaces the previous view
            // model and whatever state it held.
            this.BindingContext = new ViewModels.PaymentOutViewModel(this);
            base.OnAppearing();
        }
    }
}
