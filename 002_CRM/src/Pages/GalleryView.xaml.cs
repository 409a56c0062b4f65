/*
 * Shows the given photos full screen, without a navigation bar, in the gallery control starting at
 * the first photo, and exposes the first photo's URL. The back button pops the page itself when
 * another page lies beneath it.
 */
using System.Collections.Generic;
using System.Linq;
using CRM.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryView : ContentPage
    {
        List<ImageViewModel> photos;
        public GalleryView(List<ImageViewModel> photos)
        {
            this.photos = photos;
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // Must run after InitializeComponent, which assigns the gallery control from the XAML.
            gallery.LoadPhotos(photos, 0);
        }

        public string ImageUri
        {
            get {
                string imageUri = null;
                // With an empty list, ImageUri returns null.
                if(photos.Count > 0){
                    imageUri = photos.FirstOrDefault().ImageUrl;
                }
                return imageUri;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


        protected override bool OnBackButtonPressed()
        {
            if(Navigation.NavigationStack.Count > 1)
            {
                Device.BeginInvokeOnMainThread(() => {
                    Navigation.PopAsync();
                });
                    
                // Returning true marks the back press as handled, so the queued pop replaces the
                // default action; false leaves a lone page to the platform.
                return true;
            }
            return false;
        }
    }
}
