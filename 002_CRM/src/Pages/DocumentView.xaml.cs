/*
 * Shows a single document page whose XAML binds to the page itself. It exposes the passed URI
 * through a Document property that raises change notification, and lets the back button pop the
 * navigation stack.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CRM.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentView : ContentPage
    {

        private string documentUri;
        private string documentName;
        private string document;

        public DocumentView(string documentUri, string documentName)
        {
            InitializeComponent();

            // The value is assigned through the property so that the setter raises
            // PropertyChanged, and the binding context set just below reads the same value.
            this.Document = documentUri;
            this.documentName = documentName;
            this.BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();


        }
        public string Document
        {
            get
            {
                return this.document;
            }
            set
            {
                this.document = value;
                // With no argument, the caller's member name supplies "Document" as the name of
                // the changed property.
                this.OnPropertyChanged();
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // With more than one page stacked, the pop is queued on the main thread and true marks
            // the press as handled. Otherwise false leaves the default back behaviour.
            if (this.Navigation.NavigationStack.Count > 1)
            {
                Device.BeginInvokeOnMainThread(() => { this.Navigation.PopAsync(); });

                return true;
            }
            return false;
        }
    }
}
