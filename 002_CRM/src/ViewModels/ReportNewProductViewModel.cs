/*
 * Backs a Xamarin.Forms page where a user enters details of a new product and submits them. The
 * text and price properties raise change notifications so the page's bindings stay in sync.
 * ActionCommand with the "Update" parameter checks that the required fields are filled in, shows
 * an alert listing any that are missing, and otherwise sends the product to the API with the
 * signed-in user's credentials. A successful update shows an alert and then pops the page. The
 * stored page reference is used for alerts, dialing and navigation.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace CRM.ViewModels
{
    public class ReportNewProductViewModel : BindableObject
    {
        /// <summary>
        /// Set once by the constructor and used by every alert, by DialCall and by MoveBack, so it
        /// must be the page that hosts this view model.
        /// </summary>
        private Page page;

        public ReportNewProductViewModel(Page page)
        {
            this.page = page;
        }

        private string productName;
        public string ProductName
        {
            get { return productName; }
            set
            {
                // Skipping equal values keeps PropertyChanged from firing when a binding writes
                // back the value it just read.
                if (value != productName)
                {
                    productName = value;
                    OnPropertyChanged(nameof(ProductName));
                }
            }
        }

        private string productPack;
        public string ProductPack
        {
            get { return productPack; }
            set
            {
                if (value != productPack)
                {
                    productPack = value;
                    OnPropertyChanged(nameof(ProductPack));
                }
            }
        }

        private string companyName;
        public string CompanyName
        {
            get { return companyName; }
            set
            {
                if (value != companyName)
                {
                    companyName = value;
                    OnPropertyChanged(nameof(CompanyName));
                }
            }
        }

        /// <summary>
        /// MRP and Supplier are not checked by the Update validation, so an untouched MRP is sent
        /// as 0 and an untouched Supplier as null.
        /// </summary>
        private double mrp;
        public double MRP
        {
            get { return mrp; }
            set
            {
                if (value != mrp)
                {
                    mrp = value;
                    OnPropertyChanged(nameof(MRP));
                }
            }
        }

        private string supplier;
        public string Supplier
        {
            get { return supplier; }
            set
            {
                if (value != supplier)
                {
                    supplier = value;
                    OnPropertyChanged(nameof(Supplier));
                }
            }
        }

        /// <summary>
        /// IsBusy property
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(ReportNewProductViewModel), false);

        /// <summary>
        /// Gets or sets IsBusy
        /// </summary>
        public bool IsBusy
        {
            // Unlike the other properties, IsBusy is stored by the bindable property system with a
            // default of false, and nothing in this class changes it.
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        /// <summary>
        /// DialCommand property
        /// </summary>
        public const string DialCommandPropertyName = "DialCommand";
        private Command dialCommand;

        /// <summary>
        /// Gets DialCommand
        /// </summary>
        public Command DialCommand
        {
            get
            {
                // The command is created on the first read and cached, so every later read returns
                // the same instance.
                return dialCommand ?? (dialCommand = new Command(async (o) =>
                {
                    await ExecuteDialCommand(o);
                }));
            }
        }

        protected async Task ExecuteDialCommand(object o)
        {
            // A null parameter or one that is not a Companion makes the command do nothing.
            var companion = o as Helpers.Models.Companion;
            if (companion != null)
            {
                await Helpers.Utils.DialCall(this.page, companion.Name, companion.Cell, companion.Phone);
            }
        }

        /// <summary>
        /// RefreshCommand property
        /// </summary>
        public const string RefreshCommandPropertyName = "RefreshCommand";
        private Command refreshCommand;

        /// <summary>
        /// Gets RefreshCommand
        /// </summary>
        public Command RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new Command(async () =>
                {
                    await ExecuteRefreshCommand();
                }));
            }
        }

        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);
        }

        /// <summary>
        /// ActionCommand property
        /// </summary>
        public const string ActionCommandPropertyName = "ActionCommand";
        private Command actionCommand;

        /// <summary>
        /// Gets ActionCommand
        /// </summary>
        public Command ActionCommand
        {
            get
            {
                return actionCommand ?? (actionCommand = new Command(async (action) =>
                {
                    await ExecuteActionCommand(action);
                }));
            }
        }

        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(10);
            StringBuilder sb = new StringBuilder();
            // A null or non-string parameter returns at once, and a string other than "Update"
            // (compared case-insensitively, so "update" also matches) falls through and does
            // nothing.
            string str = o as string;
            if (str == null)
                return;
            if (str.Equals("Update", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // IsNullOrEmpty lets a value of only spaces pass as filled in.
                    if (string.IsNullOrEmpty(this.ProductName))
                    {
                        // The separator goes in only before the second and later messages, so
                        // missing name and company give "Product Name is required\r\nCompany Name
                        // is required".
                        if (sb.Length > 0)
                            sb.Append("\r\n");
                        sb.Append("Product Name is required");
                    }
                    if (string.IsNullOrEmpty(this.ProductPack))
                    {
                        if (sb.Length > 0)
                            sb.Append("\r\n");
                        sb.Append("Product Pack is required");
                    }
                    if (string.IsNullOrEmpty(this.CompanyName))
                    {
                        if (sb.Length > 0)
                            sb.Append("\r\n");
                        sb.Append("Company Name is required");
                    }

                    if (sb.Length > 0)
                    {
                        // Returning here still runs the finally block, which calls Dismiss even
                        // though the indicator was never shown.
                        await this.page.DisplayAlert("Validation", sb.ToString(), "OK");
                        return;
                    }
                    CrossDevice.CrossHUD.Current.Show("Updating...");

                    var product = new CRM.Helpers.Models.Product
                    {
                        ProductName = ProductName,
                        ProductPack = ProductPack,
                        CompanyName = CompanyName,
                        Supplier = Supplier,
                        MRP = MRP
                    };
                    // Credentials come from CRMApp.User, and any exception from the call ends up
                    // in the catch block, where its message is shown in an alert.
                    if (await Services.Api.ZenvovoApi.UpdateProduct(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, product))
                    {
                        // When UpdateProduct returns false, no alert is shown and the page stays
                        // open, and only the finally block hides the indicator.
                        CrossDevice.CrossHUD.Current.Dismiss();
                        await this.page.DisplayAlert("Success", "We will do needful to Incorporate this Product into AlvoTor garden soon, Thank you for Your Valuable Contribution!", "Ok");
                        await MoveBack(); 
                    }
                }
                catch (Exception ex)
                {
                    await this.page.DisplayAlert("Report New Product", ex.Message, "Ok");
                }
                finally
                {
                    // This runs on every path out of the try, including after the explicit Dismiss
                    // on success.
                    CrossDevice.CrossHUD.Current.Dismiss();
                }
                
            }

        }

        private async Task<bool> MoveBack()
        {
            // The pop is queued on the main thread and not awaited, so the method returns true
            // before navigation finishes.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.page.Navigation.PopAsync();
            });

            return await Task.FromResult(true);
        }

    }
}
