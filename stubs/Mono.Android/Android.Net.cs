// Stand-in for Mono.Android's Android.Net: Uri (parsed from its string; a FileProvider content uri also knows its file).
using System;
using Android.OS;

namespace Android.Net
{
    public abstract class Uri : Java.Lang.Object, IParcelable
    {
        public abstract string Path { get; }
        public abstract string Scheme { get; }

        public static Uri Parse(string uriString) => new StringUri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        internal sealed class StringUri : Uri
        {
            readonly string text;
            internal StringUri(string text) { this.text = text; }

            public override string Scheme
            {
                get
                {
                    var colon = text.IndexOf(':');
                    return colon > 0 && text.IndexOfAny(new[] { '/', '?', '#' }) is var stop && (stop < 0 || colon < stop) ? text.Substring(0, colon) : null;
                }
            }

            // The part after the scheme and authority, up to the query or fragment, decoded.
            public override string Path
            {
                get
                {
                    var rest = Scheme == null ? text : text.Substring(Scheme.Length + 1);
                    if (rest.StartsWith("//"))
                    {
                        var slash = rest.IndexOf('/', 2);
                        var stop = rest.IndexOfAny(new[] { '?', '#' }, 2);
                        if (slash < 0 || (stop >= 0 && stop < slash)) return null;
                        rest = rest.Substring(slash);
                    }
                    var end = rest.IndexOfAny(new[] { '?', '#' });
                    if (end >= 0) rest = rest.Substring(0, end);
                    return rest.Length == 0 ? null : System.Uri.UnescapeDataString(rest);
                }
            }

            /// <summary>The file a content uri of this app's FileProvider stands for.</summary>
            internal Java.IO.File File { get; set; }

            public override string ToString() => text;
        }
    }
}
