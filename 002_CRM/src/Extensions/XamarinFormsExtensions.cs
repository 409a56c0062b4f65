using System.Reflection;
using Xamarin.Forms;

namespace CRM.Extensions
{
    public static class XamarinFormsExtensions
    {
        /// <summary>
        /// Reads a field by name, public or private, static or instance. Returns null when the
        /// field does not exist; a cast fails if the value is not a T.
        /// </summary>
        public static T GetInternalField<T>(this BindableObject element, string propertyKeyName) where T : class
        {
            return (T)element.GetType().GetField(propertyKeyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(element);
        }
    }
}
