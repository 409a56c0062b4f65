// Stand-in for Xamarin.Forms.Maps' Android set-up. There is no map service to start: a map here is its pins.
using Android.App;
using Android.OS;

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
