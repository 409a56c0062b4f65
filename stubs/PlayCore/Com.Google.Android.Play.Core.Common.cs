// Stand-in for Play Core's Common: what starts the store's update screen for a result, where no activity does.
namespace Com.Google.Android.Play.Core.Common
{
    public interface IIntentSenderForResultStarter : global::Android.Runtime.IJavaObject { }
}
