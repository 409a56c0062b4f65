using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace CRM.Controls
{
    /// <summary>
    /// A Label whose Text is HTML. A tap on it opens the first link (href) that the text holds.
    /// </summary>
    public class HtmlLabel : Label
    {
        public HtmlLabel() : base()
        {
            TextType = TextType.Html;
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OpenLink) });
        }

        void OpenLink()
        {
            var link = Regex.Match(Text ?? "", "href\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase);
            if (link.Success)
                Device.OpenUri(new Uri(link.Groups[1].Value));
        }
    }
}
