// Stand-in for Mono.Android's Android.Graphics: the pixel format a window asks for.
namespace Android.Graphics
{
    public enum Format { Translucent = -3, Transparent = -2, Opaque = -1 }
}
