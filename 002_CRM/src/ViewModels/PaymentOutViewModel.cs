/*
 * Drives a payments screen that shows two paged lists, bank payments and payment links, each
 * fetched from PaymentApi with the signed-in user's workspace and credentials. Each
 * InfiniteScrollCollection pulls its next page through its OnLoadMore callback, using the
 * collection's current Count as the offset. A tab command switches visibility flags between the
 * two lists, and a refresh command clears and reloads the list named by CurrentPaymentTab. Tapping
 * a payment link or issuing an action string pushes a new page onto the navigation stack of the
 * page passed to the constructor, which is also used for error alerts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    public class PaymentOutViewModel: BindableObject
    {
        /// <summary>
        /// Held for the view model's lifetime; every alert and every navigation push goes through
        /// this page.
        /// </summary>
        Xamarin.Forms.Page page;
        public PaymentOutViewModel(Page page)
        {
            this.page = page;
            PaymentTabVisible = true;
            LinkTabVisible = false;
            // These captions match, ignoring case, the strings compared in ExecuteTabCommand and
            // ExecuteRefreshCommand.
            PaymentTabs= new List<String>() { "PAYMENTS", "PAYMENT LINKS"};
            CurrentPaymentTab = "PAYMENTS";
			// Paging uses the item count as the offset: with a PageSize of 20, the second request
			// asks from offset 20, and a reply of only 15 items sets ShouldLoadMore to false,
			// which ends further requests through OnCanLoadMore.
			Payments = new InfiniteScrollCollection<BankPayment>
			{
				OnLoadMore = async () =>
				{
					IEnumerable<BankPayment> items;
					try
					{
						var items_firestore = await PaymentApi.Payments(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, Payments.Count, Payments.PageSize);
						// This is set back to true before the size check, so a full page keeps
						// loading enabled even after an earlier short page.
						Payments.ShouldLoadMore = true;
						if (items_firestore == null || items_firestore.Count < Payments.PageSize)
						{
							Payments.ShouldLoadMore = false;
						}
						items = items_firestore;
					}
					catch (System.Exception ex)
					{
						// The alert is posted to the main thread because this callback can finish
						// away from it. ShouldLoadMore is not changed on failure.
						Device.BeginInvokeOnMainThread(() => page.DisplayAlert("Payments", $"{ex.Message}", "Ok"));
						items = null;
					}
					return items;
				},
				OnCanLoadMore = () =>
				{
					return Payments.ShouldLoadMore;
				},
				OnAfterLoadMore = () =>
				{
					// The flag is set on the main thread so bound views update safely. It starts
					// as true, which keeps any empty-state view hidden until the first load
					// completes.
					Device.BeginInvokeOnMainThread(()=>HasPayments= Payments.Count>0);
				}
			};
			// Works like Payments, but calls LinksForMe and passes null as its fourth argument.
			Links = new InfiniteScrollCollection<PaymentLinks>
			{
				OnLoadMore = async () =>
				{
					IEnumerable<PaymentLinks> items;
					try
					{
						var items_firestore = await PaymentApi.LinksForMe(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, null, Links.Count, Links.PageSize);
						Links.ShouldLoadMore = true;
						if (items_firestore == null || items_firestore.Count < Links.PageSize)
						{
							Links.ShouldLoadMore = false;
						}
						items = items_firestore;
					}
					catch (System.Exception ex)
					{
						Device.BeginInvokeOnMainThread(() => page.DisplayAlert("Links", $"{ex.Message}", "Ok"));
						items = null;
					}
					return items;
				},
				OnCanLoadMore = () =>
				{
					return Links.ShouldLoadMore;
				},
				OnAfterLoadMore = () =>
				{
					Device.BeginInvokeOnMainThread(()=>HasLinks= Links.Count>0);
				}
			};
            // The two first loads run one after the other: links are requested only after the
            // payments load has finished.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Payments.LoadMoreAsync();
                await Links.LoadMoreAsync();
            });
        }

        private bool hasPayments=true;
        public bool HasPayments
        {
            get => hasPayments;
            set
            {
                // The event is raised only on a real change, so repeated loads that keep the same
                // emptiness do not notify the bindings.
                if (value != hasPayments)
                {
                    hasPayments = value;
                    OnPropertyChanged(nameof(HasPayments));
                }
            }
        }
        
        private bool hasLinks=true;
        public bool HasLinks
        {
            get => hasLinks;
            set
            {
                if (value != hasLinks)
                {
                    hasLinks = value;
                    OnPropertyChanged(nameof(HasLinks));
                }
            }
        }
        
        public InfiniteScrollCollection<BankPayment> Payments { private set; get; }
        public InfiniteScrollCollection<PaymentLinks> Links { private set; get; }

        Command tabCommand;
        public const string TabCommandPropertyName = "TabCommand";
        public Command TabCommand
        {
            get
            {
                // The command is created on first access and reused afterwards, so bindings always
                // see the same instance.
                return tabCommand ?? (tabCommand = new Command(async (action) => await ExecuteTabCommand(action)));
            }
        }
        /// <summary>
        /// Both flags are cleared first, so at most one tab is visible afterwards. A string
        /// matching neither caption, such as "links", leaves both tabs hidden. "Payment Links"
        /// still matches the second caption because case is ignored. Null or empty input leaves the
        /// flags unchanged.
        /// </summary>
        protected async Task ExecuteTabCommand(object o)
        {
            await Task.Delay(10);
            string message = o as string;
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            PaymentTabVisible = false;
            LinkTabVisible = false;
            if (message.Equals("payments", StringComparison.InvariantCultureIgnoreCase))
            {
                PaymentTabVisible = true;
            }
            if (message.Equals("payment links", StringComparison.InvariantCultureIgnoreCase))
            {
                LinkTabVisible = true;
            }
        }
        List<string> paymentTabs;
        public List<string> PaymentTabs
        {
            get => this.paymentTabs;
            set
            {
                paymentTabs = value;
                OnPropertyChanged("PaymentTabs");
            }
        }
        /// <summary>
        /// Refresh reads this value to decide which list to reload. Only its exact caption text,
        /// ignoring case, selects a list.
        /// </summary>
        string currentPaymentTab;
        public string CurrentPaymentTab
        {
            get => this.currentPaymentTab;
            set
            {
                currentPaymentTab = value;
                OnPropertyChanged("CurrentPaymentTab");
            }
        }
        bool paymentTabVisible;
        public bool PaymentTabVisible
        {
            get => paymentTabVisible; set
            {
                paymentTabVisible = value;OnPropertyChanged("PaymentTabVisible");
            }
        }
		bool linkTabVisible;
		public bool LinkTabVisible
		{
			get => linkTabVisible; set
			{
                linkTabVisible = value; OnPropertyChanged("LinkTabVisible");
			}
		}
		public bool BankDetailsConfigured
        { get { return true;
            } }
        Command itemTapCommand;
        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        public Command ItemTapCommand
        {
            get
            {
                return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o)));
            }
        }
        /// <summary>
        /// Only PaymentLinks items react to a tap; any other tapped object is ignored. A link whose
        /// UniqueId is null or equal to Guid.Empty does not navigate.
        /// </summary>
        protected  async Task ExecuteItemTapCommand(object o)
        {
            await Task.Run(() =>
            {
                return;
            });
            if (o is PaymentLinks)
            {
                PaymentLinks link = o as PaymentLinks;
                var payId = link.UniqueId;
                if (payId != null && !payId.Equals(Guid.Empty))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The link id is passed to the MakePayment page as a one-element string
                        // argument array. The page is titled and pushed only when PageForType
                        // returns one.
                        var newPage = RootPage.PageForType(typeof(CRM.Pages.MakePayment), new[] { payId.ToString() });
                        if (newPage != null)
                        {
                            newPage.Title = "Make Payment";
                            page.Navigation.PushAsync(newPage);
                        }
                    });
                }
            }
        }
        Command refreshCommand;
        public const string RefreshCommandPropertyName = "RefreshCommand";
        public Command RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
            }
        }
        /// <summary>
        /// Clear empties the list before LoadMoreAsync runs. Because Count is the paging offset,
        /// this restarts the fetch at offset zero. Both steps run on the main thread, which owns
        /// the bound collections.
        /// </summary>
        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);
            if (CurrentPaymentTab.Equals("payments", StringComparison.InvariantCultureIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Payments.Clear();
                    await Payments.LoadMoreAsync();
                });
            }
			if (CurrentPaymentTab.Equals("payment links", StringComparison.InvariantCultureIgnoreCase))
			{
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Links.Clear();
                    await Links.LoadMoreAsync();
                });
			}
		}

        Command actionCommand;
        public const string ActionCommandPropertyName = "ActionCommand";
        public Command ActionCommand
        {
            get
            {
                return actionCommand ?? (actionCommand = new Command(async (action) => await ExecuteActionCommand(action)));
            }
        }
        /// <summary>
        /// The action string is matched without regard to case against two options, each of which
        /// opens a page built by RootPage.PageForOption. Null or unmatched strings do nothing.
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);
            string message = o as string;
            if (message == null)
            {
                return;
            }
            if (message.Equals("MakePayment",StringComparison.InvariantCultureIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(()=> {
                    page.Navigation.PushAsync(RootPage.PageForOption(new PaymentOutOptionItem()));
                });
            }
			if (message.Equals("ConfigurePaymentAccount", StringComparison.InvariantCultureIgnoreCase))
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					page.Navigation.PushAsync(RootPage.PageForOption(new PaymentAccountSetupOptionItem()));
				});
			}
        }
    }
}
