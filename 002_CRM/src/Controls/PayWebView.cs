/*
 * Extends WebView with bindable navigation commands and bindable Url and PostData strings. The
 * constructor subscribes to the Navigating and Navigated events so that each one executes its
 * matching command with the event's Url, letting a bound view model react to page loads.
 */
using Xamarin.Forms;

namespace CRM.Controls
{
    public class PayWebView: WebView
    {
        public Command NavigatingCommand
        {
            get => (Command)GetValue(NavigatingCommandProperty);
            set => SetValue(NavigatingCommandProperty, value);
        }

        public Command NavigatedCommand
        {
            get => (Command)GetValue(NavigatedCommandProperty);
            set => SetValue(NavigatedCommandProperty, value);
        }

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }
        public string PostData
        {
            get => (string)GetValue(PostDataProperty);
            set => SetValue(PostDataProperty, value);
        }

        public PayWebView()
        {
            
            // The null-conditional calls let navigation go ahead with no effect when no command is
            // bound. Each command receives only the Url string, not the event arguments.
            Navigated += (s, e) => NavigatedCommand?.Execute(e.Url);
            Navigating += (s, e) => NavigatingCommand?.Execute(e.Url);
        }

        /// <summary>
        /// These are static, so they are initialised before any instance is constructed even though
        /// they are declared after the constructor.
        /// </summary>
        public static readonly BindableProperty NavigatingCommandProperty = BindableProperty.Create("NavigatingCommand", typeof(Command), typeof(PayWebView), null, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty NavigatedCommandProperty = BindableProperty.Create("NavigatedCommand", typeof(Command), typeof(PayWebView), null, defaultBindingMode: BindingMode.OneWay);
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(PayWebView), null, defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// Unlike the other three, PostData passes no binding mode and uses the library default.
        /// </summary>
        public static readonly BindableProperty PostDataProperty = BindableProperty.Create(nameof(PostData), typeof(string), typeof(PayWebView), null);
    }
}
