// Stand-in for FFImageLoading's transformation type: what CachedImage.Transformations holds.
// No renderer draws pictures here, so a transformation has nothing to do: the type only names it.
namespace FFImageLoading
{
    public interface ITransformation
    {
    }
}
