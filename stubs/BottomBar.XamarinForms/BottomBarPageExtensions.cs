// Stand-in for BottomBar.XamarinForms' BottomBarPageExtensions: the colour of a tabbed page's tab in the
// bottom bar, set on each child page.
using Xamarin.Forms;

namespace BottomBar.XamarinForms
{
    public static class BottomBarPageExtensions
    {
        public static readonly BindableProperty TabColorProperty = BindableProperty.CreateAttached("TabColor", typeof(Color), typeof(BottomBarPageExtensions), Color.Transparent);

        public static Color GetTabColor(BindableObject page)
        {
            return (Color)page.GetValue(TabColorProperty);
        }

        public static void SetTabColor(BindableObject page, Color color)
        {
            page.SetValue(TabColorProperty, color);
        }
    }
}
