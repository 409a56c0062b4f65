using Xamarin.Forms;

namespace CRM.Controls
{
    /// <summary>
    /// An Entry that selects all its text when it gets the focus, so typing replaces the value.
    /// </summary>
    public class SelectAllEntry : Entry
    {
        public SelectAllEntry() : base()
        {
            Focused += (s, e) =>
            {
                CursorPosition = 0;
                SelectionLength = Text?.Length ?? 0;
            };
        }
    }
}
