/*
 * Starts an asynchronous HTTP fetch of an SVG for an Image and passes the response, the view and a
 * new SKSvg to OnSvgResponse; errors raised while starting the request are swallowed.
 */
using System;
using System.IO;
using System.Net;
using SkiaSharp.Extended.Svg;
using Xamarin.Forms;

namespace CRM.Extensions
{
    public static partial class ImageExtensions
    {
        public static void RenderSvg(this Image view, string uri)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                var svg = new SKSvg();
                request.BeginGetResponse(result => OnSvgResponse(result, view, svg), request);
            }
            catch (Exception)
            {
            }
        }
    }
}
