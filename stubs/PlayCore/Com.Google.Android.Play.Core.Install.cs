// Stand-in for Play Core's Install: the listener of install states (the store here installs nothing, so none is sent).
namespace Com.Google.Android.Play.Core.Install
{
    public interface IInstallStateUpdatedListener : global::Android.Runtime.IJavaObject { }
}
