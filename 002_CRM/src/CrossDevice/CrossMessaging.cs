using Android.App;
using Android.Content;
using Android.Content.PM;
using Application = Android.App.Application;

namespace CRM.CrossDevice
{
    public sealed class CrossMessaging
    {
        public static CrossMessaging Current { get; } = new CrossMessaging();

        public PhoneDialer PhoneDialer { get; } = new PhoneDialer();
    }

    /// <summary>
    /// Hands a number to the phone's dialer.
    /// </summary>
    public sealed class PhoneDialer
    {
        public bool CanMakePhoneCall => Application.Context.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony);

        /// <summary>
        /// With call set the number is called at once (this needs the phone permission), else the
        /// dialer opens with it.
        /// </summary>
        public void MakePhoneCall(string number, string name = null, bool call = false)
        {
            var intent = new Intent(call ? Intent.ActionCall : Intent.ActionDial, Android.Net.Uri.Parse("tel:" + number));
            intent.SetFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
