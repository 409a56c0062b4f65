using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages.CellTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveriesDetailCompleted : ViewCell
    {
        /// <summary>
        /// One delivery sheet row of DeliveriesDetail's completed list; the row's sheet is its BindingContext.
        /// </summary>
        public DeliveriesDetailCompleted()
        {
            InitializeComponent();
        }
    }
}
