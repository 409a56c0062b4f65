namespace CRM.Pages;

using Application = Xamarin.Forms.Application;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CRM.Infrastructure;
using CRM.Components;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DeliveriesDetail : ContentPage
{
}
