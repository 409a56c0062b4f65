using Xamarin.Forms;

namespace CRM.Views
{
    /// <summary>
    /// An ImageCell (icon and text) with dark text.
    /// </summary>
    public class DarkTextCell : ImageCell
    {
        public DarkTextCell() : base()
        {
            TextColor = Color.Black;
        }
    }
}
