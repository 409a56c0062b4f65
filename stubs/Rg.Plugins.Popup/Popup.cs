// Stand-in for Rg.Plugins.Popup's Android set-up. Popups here are PopupNavigation's stack, which the phone's
// screen shows and the app's back handling (RootPage) consults, so there is no view to attach to the activity.
using Android.Content;
using Android.OS;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Context context, Bundle bundle)
        {
        }
    }
}
