using Xamarin.Forms;

namespace CRM.Helpers
{
    /// <summary>
    /// Shows a message with an OK button over the page the caller names, or else the app's main page.
    /// </summary>
    public static class AlertService
    {
        public static void showAlert(object context, string title, string message)
        {
            var page = context as Page ?? Application.Current?.MainPage;
            page?.DisplayAlert(title, message, "OK");
        }
    }
}
