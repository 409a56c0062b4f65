using System;
using System.IO;
using System.Net;
using SkiaSharp;
using SkiaSharp.Extended.Svg;
using Xamarin.Forms;

namespace CRM.Extensions
{
    public static partial class ImageExtensions
    {
        /// <summary>
        /// Reads the SVG that RenderSvg's request answered, draws it into a PNG of the document's
        /// size and shows that in the image, on the main thread. A failure leaves the image as it was.
        /// </summary>
        static void OnSvgResponse(IAsyncResult result, Image view, SKSvg svg)
        {
            try
            {
                using (var response = ((HttpWebRequest)result.AsyncState).EndGetResponse(result))
                using (var stream = response.GetResponseStream())
                {
                    var picture = svg.Load(stream);
                    using (var bitmap = new SKBitmap((int)Math.Ceiling(svg.CanvasSize.Width), (int)Math.Ceiling(svg.CanvasSize.Height)))
                    using (var canvas = new SKCanvas(bitmap))
                    {
                        canvas.Clear(SKColors.Transparent);
                        canvas.DrawPicture(picture);
                        var png = bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
                        Device.BeginInvokeOnMainThread(() => view.Source = ImageSource.FromStream(() => new MemoryStream(png)));
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
