// Stand-in for XamEffects' Android set-up. It registers the package's touch effects with the Android
// renderers; the app uses none of them and there is no renderer here, so there is nothing to register.
namespace XamEffects.Droid
{
    public static class Effects
    {
        public static void Init()
        {
        }
    }
}
