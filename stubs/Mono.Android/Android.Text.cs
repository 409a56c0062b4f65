// Stand-in for Mono.Android's Android.Text: the app imports the namespace; nothing of it is called.
namespace Android.Text
{
    public static class TextUtils { }
}
