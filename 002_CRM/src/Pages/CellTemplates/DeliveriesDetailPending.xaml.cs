using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages.CellTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveriesDetailPending : ViewCell
    {
        /// <summary>
        /// One delivery sheet row of DeliveriesDetail's pending list; the row's sheet is its BindingContext.
        /// </summary>
        public DeliveriesDetailPending()
        {
            InitializeComponent();
        }
    }
}
