// Stand-in for Mono.Android's Android.Content.Res: the app imports the namespace; nothing of it is called.
namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object { AssetManager() { } }
}
