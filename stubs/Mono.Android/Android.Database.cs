// Stand-in for Mono.Android's Android.Database: the app imports the namespace; nothing of it is called.
namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject { }
}
