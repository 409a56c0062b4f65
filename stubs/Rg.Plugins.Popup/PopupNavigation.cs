// Stand-in for Rg.Plugins.Popup's PopupNavigation: the stack of open popups. The phone's screen shows the
// top one above the app's pages; a popup appears when pushed and disappears when taken off.
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public sealed class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>The open popups, the top one last.</summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (stack) return stack.ToArray(); }
        }

        internal void Push(PopupPage page)
        {
            lock (stack)
            {
                if (stack.Contains(page)) return;
                stack.Add(page);
            }
            // Like a modal page, the popup hangs under the application for its resources, and it is
            // shown, so alerts it raises reach the screen.
            page.Parent = Application.Current;
            page.IsPlatformEnabled = true;
            ((IPageController)page).SendAppearing();
        }

        internal void PopTop()
        {
            PopupPage page;
            lock (stack)
            {
                if (stack.Count == 0) return;
                page = stack[stack.Count - 1];
            }
            Remove(page);
        }

        internal void Remove(PopupPage page)
        {
            lock (stack)
                if (!stack.Remove(page)) return;
            ((IPageController)page).SendDisappearing();
            page.IsPlatformEnabled = false;
            page.Parent = null;
        }
    }
}
