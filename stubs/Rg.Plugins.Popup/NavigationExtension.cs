// Stand-in for Rg.Plugins.Popup's INavigation extensions: open a popup above the current page, close the top one.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page)
        {
            PopupNavigation.Instance.Push(page);
            return Task.CompletedTask;
        }

        /// <summary>Closes the top popup; with none open it does nothing.</summary>
        public static Task PopPopupAsync(this INavigation navigation)
        {
            PopupNavigation.Instance.PopTop();
            return Task.CompletedTask;
        }
    }
}
