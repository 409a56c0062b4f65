// Stand-in for FFImageLoading.Forms' Android renderer set-up. There is no renderer here: the phone shows
// the screen as text, so there is nothing to register.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init(bool enableFastRenderer)
        {
        }
    }
}
