using System.IO;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace CRM.Pages
{
    /// <summary>
    /// Popup of the delivery's DOCUMENTS tab: the user names a file on the phone and the popup
    /// completes the caller's source with its path, or with null when cancelled or closed.
    /// </summary>
    public class UploadDocument : PopupPage
    {
        /// <summary>
        /// The source belongs to the caller. Every way out completes it, and TrySetResult turns any
        /// later completion into a no-op.
        /// </summary>
        private readonly TaskCompletionSource<string> tcs;
        private readonly Entry path;

        public UploadDocument(TaskCompletionSource<string> tcs)
        {
            this.tcs = tcs;

            path = new Entry { Placeholder = "Document path" };
            var upload = new Button { Text = "UPLOAD", BackgroundColor = Color.DarkGoldenrod, FontAttributes = FontAttributes.Bold };
            upload.Clicked += async (s, e) =>
            {
                // A blank or missing path keeps the popup open and leaves the source incomplete,
                // so the user can correct it.
                if (string.IsNullOrWhiteSpace(path.Text) || !File.Exists(path.Text))
                {
                    await DisplayAlert("Document", "File not found!", "Ok");
                    return;
                }
                await Close(path.Text);
            };
            var cancel = new Button { Text = "CANCEL" };
            cancel.Clicked += async (s, e) => await Close(null);

            Content = new Frame
            {
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children =
                    {
                        new Label { Text = "UPLOAD DOCUMENT", FontAttributes = FontAttributes.Bold },
                        path,
                        new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { cancel, upload } }
                    }
                }
            };
        }

        private async Task Close(string result)
        {
            // The result is set before the pop, so the awaiting caller gets it even if closing
            // fails.
            tcs.TrySetResult(result);
            await Navigation.PopPopupAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // Back and background tap both report null. The base decides whether the popup
            // actually closes.
            tcs.TrySetResult(null);
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            tcs.TrySetResult(null);
            return base.OnBackgroundClicked();
        }
    }
}
