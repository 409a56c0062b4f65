// Stand-in for Android's WebView behind Forms' WebView renderer, headless, and for the renderer of the app's PayWebView
// (not in the repository): a WebView on screen loads the page its Source names, and a WebView with its own Url and
// PostData (PayWebView) posts PostData to Url, or loads Url. Each page raises Navigating, then Navigated with its URL.
// The phone reaches only this machine (loopback) and the payment gateway's stand-in; other hosts answer nothing (Failure).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StandIn;

namespace Xamarin.Forms.Platform.Android
{
    internal static class WebViews
    {
        internal static void Watch(WebView view)
        {
            if (view.Source is UrlWebViewSource first) MainLoop.Post(() => Load(view, first.Url, null));
            view.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(WebView.Source) && view.Source is UrlWebViewSource source)
                    MainLoop.Post(() => Load(view, source.Url, null));
                else if (e.PropertyName == "Url" || e.PropertyName == "PostData")
                {
                    var url = Own(view, "Url");
                    var data = Own(view, "PostData");
                    if (!string.IsNullOrEmpty(url) && (e.PropertyName == "Url" || !string.IsNullOrEmpty(data)))
                        MainLoop.Post(() => Load(view, url, string.IsNullOrEmpty(data) ? null : data));
                }
            };
        }

        static string Own(WebView view, string property) => view.GetType().GetProperty(property)?.GetValue(view) as string;

        static async void Load(WebView view, string url, string postData)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            view.SendNavigating(navigating);
            if (navigating.Cancel) return;
            string next = null;
            var result = WebNavigationResult.Failure;
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                if (string.Equals(uri.Host, PaymentGateway.Host, StringComparison.OrdinalIgnoreCase))
                {
                    next = PaymentGateway.Answer(postData);
                    result = WebNavigationResult.Success;
                }
                else if (uri.IsLoopback)
                {
                    try
                    {
                        using (var client = new HttpClient())
                        using (var answer = postData == null ? await client.GetAsync(uri)
                            : await client.PostAsync(uri, new StringContent(postData, Encoding.UTF8, "application/x-www-form-urlencoded")))
                            result = answer.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure;
                    }
                    catch (HttpRequestException) { }
                }
            }
            view.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
            if (next != null) Load(view, next, null);
        }
    }
}

namespace StandIn
{
    /// <summary>Stand-in for the payment gateway's checkout page (PayU's _payment form, which the app posts in PayWith's
    /// web view); the gateway is not rebuilt. It takes the form and sends the browser on to the form's furl: the payment
    /// failed. Only a test's own Succeed = true sends it to the surl instead.</summary>
    public static class PaymentGateway
    {
        public const string Host = "secure.payu.in";

        /// <summary>False (the payment fails) unless a test sets it.</summary>
        public static bool Succeed { get; set; }

        /// <summary>The page the gateway sends the browser to after the form; null where no form came with the request.</summary>
        internal static string Answer(string postData)
        {
            if (string.IsNullOrEmpty(postData)) return null;
            var form = postData.Split('&').Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(p => WebUtility.UrlDecode(p[0])).ToDictionary(g => g.Key, g => g.Last().Length > 1 ? g.Last()[1] : "");
            return form.TryGetValue(Succeed ? "surl" : "furl", out var next) && !string.IsNullOrEmpty(next) ? next : null;
        }
    }
}
