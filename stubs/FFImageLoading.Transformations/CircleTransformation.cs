// Stand-in for FFImageLoading.Transformations' CircleTransformation: crops a CachedImage's picture to a
// circle when it is drawn. Nothing draws pictures here, so it only marks the image.
namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }
}
