/*
 * A plain View with one bindable FilePath string, null by default. The class holds no logic beyond
 * storing that value.
 */
using Xamarin.Forms;

namespace CRM.Controls
{
    public class QLDocumentView : View
    {
        public string FilePath
        {
            get => (string)GetValue(FilePathProperty);
            set => SetValue(FilePathProperty, value);
        }
        public QLDocumentView()
        {
        }

        public static readonly BindableProperty FilePathProperty = BindableProperty.Create(nameof(FilePath), typeof(string), typeof(QLDocumentView), null);
    }
}
