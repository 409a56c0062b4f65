/*
 * Resource dictionary for the light theme. Its resources come from the XAML that the constructor
 * loads.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Themes
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
