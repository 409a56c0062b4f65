// Stand-in for FFImageLoading.Forms' CachedImage: an image view whose Source (a file, a URL or a stream;
// strings convert as for Image) and Aspect are Xamarin.Forms' own Image's, plus the list of transformations
// a renderer would apply when drawing it (none draws here: the phone shows the screen as text).
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        /// <summary>The transformations applied to the picture, in order.</summary>
        public IList<ITransformation> Transformations { get; } = new List<ITransformation>();
    }
}
