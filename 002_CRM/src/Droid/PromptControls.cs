/*
 * Exposes a static Init method whose body is empty, so calling it has no effect.
 */
using CRM.Controls;

using Xamarin.Forms;
using Android;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Content;
using static Android.Provider.Settings;
using Secure = Android.Provider.Settings.Secure;

namespace CRM.Droid
{
    public static class PromptControls
    {
        public static void Init()
        {
        }
    }
}
