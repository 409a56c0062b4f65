/*
 * Builds the profile page from XAML, exposes its map control publicly, and binds the page to a
 * view model made from the current user.
 */
using CRM.Controls;
using CRM.Extensions;
using CRM.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;

namespace CRM.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MyProfile : ContentPage
{
    
    public CustomMap Map;
    
    public MyProfile()
    {
        InitializeComponent();
        // map is only set by InitializeComponent, so this copy must come after that call and
        // before the view model receives the page.
        Map = map;
        BindingContext = new UserProfileViewModel(this, CRMApp.User.ToUserModel());
    }
}
