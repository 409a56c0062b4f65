/*
 * A WebView subclass that adds one bindable string Uri property, null by default, with no logic of
 * its own.
 */
using System;

using Xamarin.Forms;

namespace CRM.Controls
{
    public class PdfWebView : WebView
    {
        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public PdfWebView()
        {
        }

        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(PdfWebView), null);
    }
}
