/*
 * Holds two public string constants for callers to share as keys.
 */
namespace CRM
{
    public class MessengerKeys
    {
        public const string App = "CRMApp";
        public const string Play = "Play";
    }
}
