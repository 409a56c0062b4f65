using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.Extensions
{
    public static class RedirectUtil
    {
        /// <summary>
        /// Tells the user of a failure with the exception's message, over the app's main page.
        /// </summary>
        public static Task ShowErrorDialog(Exception ex)
        {
            var page = Application.Current?.MainPage;
            return page == null ? Task.CompletedTask : page.DisplayAlert("Error", ex.Message, "Ok");
        }
    }
}
