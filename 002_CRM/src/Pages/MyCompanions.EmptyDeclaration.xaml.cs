using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Badge.Abstractions;

using CRM;
using CRM.Objects;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCompanions : ContentPage
    {

    }
}
