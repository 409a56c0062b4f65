/*
 * Resource dictionary for the dark theme. Its resources come from the XAML that the constructor
 * loads.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Themes
{
    public partial class DarkTheme : ResourceDictionary
    {
        public DarkTheme()
        {
            InitializeComponent();
        }
    }
}
