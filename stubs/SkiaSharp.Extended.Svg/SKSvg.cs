// Stand-in for SkiaSharp.Extended.Svg's SKSvg: reads an SVG document into a SkiaSharp picture. It draws
// the plain shapes (path, rect, circle, ellipse, line, polyline, polygon, nested in g) with their fill,
// stroke and stroke-width (attributes or style), scaled from the viewBox to width and height. Transforms,
// gradients, text, defs/use and CSS classes are not read.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        /// <summary>The picture of the last document loaded.</summary>
        public SKPicture Picture { get; private set; }

        /// <summary>The document's width and height.</summary>
        public SKSize CanvasSize { get; private set; }

        public SKPicture Load(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            var viewBox = Numbers((string)root.Attribute("viewBox"));
            var hasViewBox = viewBox.Length == 4 && viewBox[2] > 0 && viewBox[3] > 0;
            var width = Length(root, "width", hasViewBox ? viewBox[2] : 300);
            var height = Length(root, "height", hasViewBox ? viewBox[3] : 150);
            CanvasSize = new SKSize(width, height);

            using (var recorder = new SKPictureRecorder())
            {
                var canvas = recorder.BeginRecording(SKRect.Create(CanvasSize));
                if (hasViewBox)
                {
                    canvas.Scale(width / viewBox[2], height / viewBox[3]);
                    canvas.Translate(-viewBox[0], -viewBox[1]);
                }
                Draw(canvas, root, new Style { Fill = SKColors.Black, StrokeWidth = 1 });
                Picture = recorder.EndRecording();
            }
            return Picture;
        }

        sealed class Style
        {
            public SKColor? Fill, Stroke;
            public float StrokeWidth;

            /// <summary>
            /// Only fill, stroke and stroke-width are read here; opacity, fill-opacity,
            /// stroke-opacity, line caps, joins and dashes, which SKSvg applies to its paints, are
            /// ignored.
            /// </summary>
            public Style For(XElement element)
            {
                var style = (Style)MemberwiseClone();
                var declared = ((string)element.Attribute("style") ?? "").Split(';')
                    .Select(d => d.Split(':')).Where(d => d.Length == 2)
                    .ToDictionary(d => d[0].Trim(), d => d[1].Trim());
                string Value(string name) => declared.TryGetValue(name, out var v) ? v : (string)element.Attribute(name);
                if (Value("fill") is string fill) style.Fill = Color(fill);
                if (Value("stroke") is string stroke) style.Stroke = Color(stroke);
                if (Value("stroke-width") is string w && float.TryParse(w.Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var width))
                    style.StrokeWidth = width;
                return style;
            }
        }

        static void Draw(SKCanvas canvas, XElement parent, Style inherited)
        {
            foreach (var element in parent.Elements())
            {
                var style = inherited.For(element);
                if (element.Name.LocalName == "g")
                {
                    Draw(canvas, element, style);
                    continue;
                }
                using (var path = Shape(element))
                {
                    if (path == null) continue;
                    if (style.Fill is SKColor fill)
                        using (var paint = new SKPaint { Color = fill, Style = SKPaintStyle.Fill, IsAntialias = true })
                            canvas.DrawPath(path, paint);
                    if (style.Stroke is SKColor stroke && style.StrokeWidth > 0)
                        using (var paint = new SKPaint { Color = stroke, Style = SKPaintStyle.Stroke, StrokeWidth = style.StrokeWidth, IsAntialias = true })
                            canvas.DrawPath(path, paint);
                }
            }
        }

        static SKPath Shape(XElement e)
        {
            float A(string name) => Length(e, name, 0);
            var path = new SKPath();
            switch (e.Name.LocalName)
            {
                case "path":
                    path.Dispose();
                    return SKPath.ParseSvgPathData((string)e.Attribute("d") ?? "");
                case "rect":
                    var rx = A("rx") > 0 ? A("rx") : A("ry");
                    path.AddRoundRect(SKRect.Create(A("x"), A("y"), A("width"), A("height")), rx, A("ry") > 0 ? A("ry") : rx);
                    return path;
                case "circle":
                    path.AddCircle(A("cx"), A("cy"), A("r"));
                    return path;
                case "ellipse":
                    path.AddOval(new SKRect(A("cx") - A("rx"), A("cy") - A("ry"), A("cx") + A("rx"), A("cy") + A("ry")));
                    return path;
                case "line":
                    path.MoveTo(A("x1"), A("y1"));
                    path.LineTo(A("x2"), A("y2"));
                    return path;
                case "polyline":
                case "polygon":
                    var n = Numbers((string)e.Attribute("points"));
                    path.AddPoly(Enumerable.Range(0, n.Length / 2).Select(i => new SKPoint(n[2 * i], n[2 * i + 1])).ToArray(), e.Name.LocalName == "polygon");
                    return path;
                default:
                    path.Dispose();
                    return null;
            }
        }

        static float Length(XElement e, string name, float fallback)
        {
            var text = ((string)e.Attribute(name))?.Trim().Replace("px", "");
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;
        }

        static float[] Numbers(string text)
        {
            return (text ?? "").Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(t => float.Parse(t, CultureInfo.InvariantCulture)).ToArray();
        }

        static SKColor? Color(string text)
        {
            if (text == "none") return null;
            if (SKColor.TryParse(text, out var color)) return color;
            var known = System.Drawing.Color.FromName(text);
            return known.IsKnownColor ? new SKColor(known.R, known.G, known.B, known.A) : SKColors.Black;
        }
    }
}
