using System.Collections.Generic;

namespace CRM.Extensions
{
    public static class LanguageExtension
    {
        // The app's texts by key; a key without one is shown as it is.
        static readonly Dictionary<string, string> texts = new Dictionary<string, string>
        {
            { "OrderVM_OrderError", "Order Error" },
            { "Close", "Close" }
        };

        public static string Localize(string key)
        {
            return key != null && texts.TryGetValue(key, out var text) ? text : key;
        }
    }
}
