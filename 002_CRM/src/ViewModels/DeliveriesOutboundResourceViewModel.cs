/*
 * Backs the outbound delivery screens. The constructor builds four paged lists: pending sheets
 * sorted by distance from the device, delivered or completed sheets, shipped pickups, and mapped
 * distributors. It then fills them one after another on the main thread. Tab commands set four
 * flags that decide which list a refresh reloads. The deliver command picks a sheet, settles a
 * location, resets the recipient and receipt form and pushes a detail page that shares this
 * instance; its Delivered action reads the signature from that page, adds any attached images and
 * posts the sheet to the delivery API. Pickup actions move a shipped sheet to out-for-delivery,
 * void or rejected, then reload the lists affected.
 */
using CRM.CrossDevice;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Services;
using CRM.Services.Api;
using CRM.Shared.InfiniteScrolling;
using Invoice = CRM.Helpers.Models.Invoice;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    /// <summary>
    /// Bindable so each setter can raise OnPropertyChanged with the caller's property name. Most
    /// setters return early when the new value equals the stored one, so repeating an assignment
    /// does not refresh bindings.
    /// </summary>
    public class DeliveriesOutboundResourceViewModel : BindableObject
    {
        /// <summary>
        /// Must point at the detail page that holds the signature pad before Delivered is chosen,
        /// because that action reads its signature control inside the try block; any exception
        /// there ends in the "Unable to update" alert.
        /// </summary>
        public DeliveryDetail deliveryPage;
        /// <summary>
        /// Host page through which every alert, action sheet and navigation push in this class is
        /// routed.
        /// </summary>
        Page page;

        /// <summary>
        /// The sheet being delivered or handled as a pickup. ExecuteDeliveringCommand and
        /// ExecutePickupCommand set it, and the Delivered action writes stage, location and form
        /// values into it.
        /// </summary>
        DeliverySheet selectedDelivery;
        /// <summary>
        /// Location chosen by ExecuteDeliveringCommand and copied onto the sheet on delivery; null
        /// when neither a stored customer point nor a device fix was available.
        /// </summary>
        GeoLocation currentLocation;
        bool hasSignature;
        bool isDetailsVisible;
        bool isDocumentsVisible;
        bool isLocationVisible;
        bool hasAmount;
        bool hasChequeDetails;
        /// <summary>
        /// Recipient and receipt form values. ExecuteDeliveringCommand resets them for each new
        /// sheet, and the Delivered action copies them onto SelectedDelivery exactly as they stand.
        /// </summary>
        string recipientName;
        string recipientMobile;
        string receiptBank;
        string receiptChequeNumber;
        double receiptAmount;
        string remarks;

        /// <summary>
        /// Starts on the pending tab, wires a load callback and a can-load callback into each paged
        /// list, and queues the first load of all four. The constructor returns before any data
        /// arrives.
        /// </summary>
        public DeliveriesOutboundResourceViewModel(Page page)
        {
            this.page = page;
            // Only the pending flag starts true. ExecuteRefreshCommand tests these flags in order
            // to pick the list to reload, so this makes a first refresh reload the pending list.
            this.PendingTabVisible = true;
            this.CompletedTabVisible = false;
            this.PickupTabVisible = false;
            this.SummaryTabVisible = false;

            // Labels for the tab strip. ExecuteTabCommand accepts "pending", "delivered", "pickup"
            // and "summary" ignoring case, which matches these four labels; "DELIVERED" selects
            // the completed list and "SUMMARY" the distributors list.
            this.DeliveryTabs = new List<string>()
            {
                "PENDING",
                "DELIVERED",
                "PICKUP",
                "SUMMARY"
            };

            // Paths of images attached to the current delivery. ExecuteUploadCommand adds to it,
            // ExecuteRemoveImageCommand removes from it, ExecuteDeliveringCommand clears it for
            // each sheet, and the Delivered action reads it. It has no load callback of its own.
            DocumentImages = new InfiniteScrollCollection<string>();
            // The pending list is sorted by distance from the device, so its load first tries for
            // a position. A failed or timed-out fix leaves lat and lon at 0, and the request is
            // still sent with those values.
            PendingDeliveries = new InfiniteScrollCollection<DeliverySheet>
            {
                OnLoadMore = async () =>
                {
                    IEnumerable<DeliverySheet> items;

                    try
                    {
                        double lat = 0;
                        double lon = 0;

                        try
                        {
                            // Waits at most 15 seconds for a fix. The empty catch below stops a
                            // missing or slow GPS from failing the whole list load.
                            var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(15));
                            lat = position.Latitude;
                            lon = position.Longitude;
                        }
                        catch (Exception)
                        {
                        }

                        // Asks only for the out-for-delivery stage. The three empty strings are
                        // passed for parameters this list leaves blank.
                        var sheets = await DeliveryApi.DeliverySheetByDistance(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, new List<string> { "Out-for-delivery" }, "", "", "", lat, lon, true);

                        // With no page offset the whole distance-sorted set arrives in one call,
                        // so paging stops after each load. Refresh clears and loads it again.
                        PendingDeliveries.ShouldLoadMore = false;
                        if (sheets == null)
                        {
                            PendingDeliveries.ShouldLoadMore = false;
                        }
                        items = sheets;
                    }
                    catch (Exception e)
                    {
                        // The alert is queued on the main thread and not awaited, and null is
                        // returned instead of rethrowing, so the exception never leaves this
                        // callback.
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("Pendings", $"{e.Message}", "Ok"); });
                        items = null;
                    }

                    return items;
                },
                OnCanLoadMore = () =>
                {
                    // The collection consults this before paging further. It returns whatever flag
                    // the load callback set last.
                    return PendingDeliveries.ShouldLoadMore;
                }
            };

            // Completed pages use the current item Count as the offset and PageSize as the limit,
            // so each scroll asks for the next slice. For example, if 40 items are loaded, the
            // next call starts at offset 40.
            CompletedDeliveries = new InfiniteScrollCollection<DeliverySheet>
            {
                OnLoadMore = async () =>
                {
                    IEnumerable<DeliverySheet> items;

                    try
                    {
                        // Covers both the Delivered and Completed stages in one list.
                        var sheets = await DeliveryApi.DeliverySheetByStageResource(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, new List<string> { "Delivered", "Completed" }, "", "", "", true, CompletedDeliveries.Count, CompletedDeliveries.PageSize);

                        // Paging is re-enabled on every successful call and switched off when the
                        // result is null or shorter than a full page, which marks the last slice.
                        CompletedDeliveries.ShouldLoadMore = true;
                        if (sheets == null || sheets.Count < PendingDeliveries.PageSize)
                        {
                            CompletedDeliveries.ShouldLoadMore = false;
                        }
                        items = sheets;
                    }
                    catch (Exception e)
                    {
                        // Same error path as the pending list: a main-thread alert and a null item
                        // set.
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("Completed", $"{e.Message}", "Ok"); });
                        items = null;
                    }

                    return items;
                },
                OnCanLoadMore = () =>
                {
                    return CompletedDeliveries.ShouldLoadMore;
                }
            };

            Pickups = new InfiniteScrollCollection<DeliverySheet>
            {
                OnLoadMore = async () =>
                {
                    IEnumerable<DeliverySheet> items;

                    try
                    {
                        // Pickups are requested from the current count as offset, up to 100
                        // items at a time, filtered to the "Shipped" stage.
                        var sheets = await DeliveryApi.DeliverySheetByStageResource(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, new List<string> { "Shipped" }, "", "", "", false, Pickups.Count, 100);

                        // Paging stops on a null result or a batch smaller than PageSize. For
                        // example, with a PageSize of 20, a batch of 12 ends paging while a full
                        // batch of 100 keeps it going.
                        Pickups.ShouldLoadMore = true;
                        if (sheets == null || sheets.Count < Pickups.PageSize)
                        {
                            Pickups.ShouldLoadMore = false;
                        }

                        // For sheets whose UserId equals the signed-in workspace, SupplierName is
                        // blanked before the items are returned. The "?." with "== true" leaves
                        // sheets with a null UserId untouched instead of throwing.
                        if (sheets != null)
                        {
                            foreach (var sheet in sheets)
                            {
                                if (sheet.UserId?.Equals(CRMApp.User.Workspace) == true)
                                {
                                    sheet.SupplierName = string.Empty;
                                }
                            }
                        }

                        items = sheets;
                    }
                    catch (Exception e)
                    {
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("Completed", $"{e.Message}", "Ok"); });
                        items = null;
                    }

                    return items;
                },
                OnCanLoadMore = () =>
                {
                    return Pickups.ShouldLoadMore;
                }
            };

            // Distributors mapped to shipped and out-for-delivery sheets, paged by Count and
            // PageSize under the same short-page stop rule as the completed list.
            MappedDistributors = new InfiniteScrollCollection<Companion>
            {
                OnLoadMore = async () =>
                {
                    IEnumerable<Companion> items;

                    try
                    {
                        var sheets = await DeliveryApi.MappedDistributors(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, new List<string> { "Shipped", "Out-for-delivery" }, string.Empty, MappedDistributors.Count, MappedDistributors.PageSize);

                        MappedDistributors.ShouldLoadMore = true;
                        if (sheets == null || sheets.Count < MappedDistributors.PageSize)
                        {
                            MappedDistributors.ShouldLoadMore = false;
                        }
                        items = sheets;
                    }
                    catch (Exception e)
                    {
                        Device.BeginInvokeOnMainThread(() => { page.DisplayAlert("Distributors", $"{e.Message}", "Ok"); });
                        items = null;
                    }

                    return items;
                },
                OnCanLoadMore = () =>
                {
                    return MappedDistributors.ShouldLoadMore;
                }
            };

            // The four first loads are awaited one after another in this order. The pending load
            // can wait up to 15 seconds for GPS before its request is even sent, and that delays
            // the other three.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await PendingDeliveries.LoadMoreAsync();
                await MappedDistributors.LoadMoreAsync();
                await Pickups.LoadMoreAsync();
                await CompletedDeliveries.LoadMoreAsync();
            });
        }
        /// <summary>
        /// Each list is created once in the constructor and the setters are private. Refresh clears
        /// and reloads the same instances, so bindings to them stay attached.
        /// </summary>
        public InfiniteScrollCollection<DeliverySheet> PendingDeliveries { get; private set; }
        public InfiniteScrollCollection<DeliverySheet> CompletedDeliveries { get; private set; }
        public InfiniteScrollCollection<DeliverySheet> Pickups { get; private set; }
        public InfiniteScrollCollection<Companion> MappedDistributors { get; private set; }
        public InfiniteScrollCollection<string> DocumentImages { get; private set; }

        public DeliverySheet SelectedDelivery
        {
            get => selectedDelivery;
            set
            {
                if (value != selectedDelivery)
                {
                    selectedDelivery = value;
                    OnPropertyChanged();
                }
            }
        }

        public GeoLocation CurrentLocation
        {
            get => currentLocation;
            set
            {
                if (value != currentLocation)
                {
                    currentLocation = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool HasSignature
        {
            get => hasSignature;
            set
            {
                if (value != hasSignature)
                {
                    hasSignature = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Backed by a field declared further down that starts true, so the signature panel is
        /// showing before any action is chosen.
        /// </summary>
        public bool IsSignatureVisible
        {
            get => isSignatureVisible;
            set
            {
                if (value != isSignatureVisible)
                {
                    isSignatureVisible = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// IsDetailsVisible, IsDocumentsVisible, IsLocationVisible and IsSignatureVisible act as a
        /// one-of-four panel switch driven by ExecuteActionCommand; each panel action turns three
        /// off and one on.
        /// </summary>
        public bool IsDetailsVisible
        {
            get => isDetailsVisible;
            set
            {
                if (value != isDetailsVisible)
                {
                    isDetailsVisible = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsDocumentsVisible
        {
            get => isDocumentsVisible;
            set
            {
                if (value != isDocumentsVisible)
                {
                    isDocumentsVisible = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool IsLocationVisible
        {
            get => isLocationVisible;
            set
            {
                if (value != isLocationVisible)
                {
                    isLocationVisible = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Derived from ReceiptMode rather than entered by the user: Cash and Cheque turn it on,
        /// None turns it off.
        /// </summary>
        public bool HasAmount
        {
            get => hasAmount;
            set
            {
                if (value != hasAmount)
                {
                    hasAmount = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Only the Cheque receipt mode turns this on; None and Cash turn it off.
        /// </summary>
        public bool HasChequeDetails
        {
            get => hasChequeDetails;
            set
            {
                if (value != hasChequeDetails)
                {
                    hasChequeDetails = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The modes that ReceiptMode reacts to. Any other string is stored but leaves HasAmount
        /// and HasChequeDetails as they were.
        /// </summary>
        List<string> receiptModes = new List<string> { "None", "Cash", "Cheque" };
        public List<string> ReceiptModes
        {
            get => receiptModes;
            set
            {
                if (value != receiptModes)
                {
                    receiptModes = value;
                    OnPropertyChanged();
                }
            }
        }

        string receiptMode = "None";
        /// <summary>
        /// Example: switching from Cheque to Cash keeps HasAmount true and clears HasChequeDetails.
        /// A null or empty value is stored without changing either flag. Matching is
        /// case-sensitive, so "cash" only changes the stored mode.
        /// </summary>
        public string ReceiptMode
        {
            get => receiptMode;
            set
            {
                if (value != receiptMode)
                {
                    if (!String.IsNullOrEmpty(value))
                    {
                        if (value.Equals("None"))
                        {
                            HasAmount = false;
                            HasChequeDetails = false;
                        }

                        if (value.Equals("Cash"))
                        {
                            HasAmount = true;
                            HasChequeDetails = false;
                        }

                        if (value.Equals("Cheque"))
                        {
                            HasAmount = true;
                            HasChequeDetails = true;
                        }
                    }

                    // The two flags are updated before the mode is stored and announced, so they
                    // are already settled when bound views react to the ReceiptMode change.
                    receiptMode = value;
                    OnPropertyChanged();
                }
            }
        }

        public string RecipientName
        {
            get => recipientName;
            set
            {
                if (value != recipientName)
                {
                    recipientName = value;
                    OnPropertyChanged();
                }
            }
        }
        public string RecipientMobile
        {
            get => recipientMobile;
            set
            {
                if (value != recipientMobile)
                {
                    recipientMobile = value;
                    OnPropertyChanged();
                }
            }
        }
        public string ReceiptBank
        {
            get => receiptBank;
            set
            {
                if (value != receiptBank)
                {
                    receiptBank = value;
                    OnPropertyChanged();
                }
            }
        }
        public string ReceiptChequeNumber
        {
            get => receiptChequeNumber;
            set
            {
                if (value != receiptChequeNumber)
                {
                    receiptChequeNumber = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Sent with the sheet whatever the receipt mode is; ExecuteDeliveringCommand resets it to
        /// 0 for each new sheet.
        /// </summary>
        public double ReceiptAmount
        {
            get => receiptAmount;
            set
            {
                if (value != receiptAmount)
                {
                    receiptAmount = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Remarks
        {
            get => remarks;
            set
            {
                if (value != remarks)
                {
                    remarks = value;
                    OnPropertyChanged();
                }
            }
        }

        object lockObj = new object();

        public const string ItemTapCommandPropertyName = "ItemTapCommand";
        Command itemTapCommand;
        /// <summary>
        /// Each command property creates its Command on first read and reuses it afterwards, so
        /// every binding gets the same instance.
        /// </summary>
        public Command ItemTapCommand
        {
            get
            {
                return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o)));
            }
        }

        /// <summary>
        /// Routes a tapped item by type. A DeliverySheets group opens the per-deliveryman detail
        /// page with this view model as its parameter, a single DeliverySheet is turned into an
        /// Invoice and opened in the invoice detail page, and any other type does nothing.
        /// </summary>
        protected async Task ExecuteItemTapCommand(object o)
        {
            // The short delay makes the handler yield once before any work; most handlers below
            // start the same way.
            await Task.Delay(10);

            if (o is DeliverySheets sheet)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    page.Navigation.PushAsync(RootPage.PageForOption(new DeliveriesDetailOptionItem { Title = sheet.DeliverymanName, Params = new object[] { this } }));
                });
            }
            else if (o is DeliverySheet deliverySheet)
            {
                // Bill date and amount are nullable on the sheet: a missing date becomes today and
                // a missing amount becomes 0, so the invoice always gets values.
                var inv = new Invoice
                {
                    SupplierId = deliverySheet.UserId,
                    BuyerId = deliverySheet.CustomerCode,
                    BillNumber = deliverySheet.BillNumber,
                    BillDate = deliverySheet.BillDate ?? DateTime.Today,
                    Supplier = deliverySheet.SupplierName,
                    Buyer = deliverySheet.CustomerName,
                    NetInvoiceAmount = deliverySheet.BillAmount ?? 0
                };
                // The invoice view model is given the same host page, so its alerts and navigation
                // also go through it.
                var invoiceViewMode = new InvoicesViewModel(page, inv);

                Device.BeginInvokeOnMainThread(() =>
                {
                    page.Navigation.PushAsync(RootPage.PageForOption(new InvoiceDetailOptionItem { Params = new object[] { invoiceViewMode } }));
                });
            }
        }

        public const string RefreshCommandPropertyName = "RefreshCommand";
        Command refreshCommand;
        public Command RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
            }
        }

        /// <summary>
        /// Clears and reloads only the list of the visible tab, testing the flags in the order
        /// pending, completed, pickup, summary; with no flag set it does nothing. Clearing first
        /// resets Count, which the paged loaders use as their offset, so the reload starts again
        /// from the first row.
        /// </summary>
        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);

            if (PendingTabVisible)
            {
                PendingDeliveries.Clear();
                await PendingDeliveries.LoadMoreAsync();
            }
            else if (CompletedTabVisible)
            {
                CompletedDeliveries.Clear();
                await CompletedDeliveries.LoadMoreAsync();
            }
            else if (PickupTabVisible)
            {
                Pickups.Clear();
                await Pickups.LoadMoreAsync();
            }
            else if (SummaryTabVisible)
            {
                MappedDistributors.Clear();
                await MappedDistributors.LoadMoreAsync();
            }
        }

        /// <summary>
        /// Starts true so the signature panel is the default panel.
        /// </summary>
        bool isSignatureVisible = true;

        public const string ActionCommandPropertyName = "ActionCommand";
        Command actionCommand;
        public Command ActionCommand
        {
            get
            {
                return actionCommand ?? (actionCommand = new Command(async (action) => await ExecuteActionCommand(action)));
            }
        }

        /// <summary>
        /// Handles the panel switches and the Delivered submission. Names are compared ignoring
        /// case, and a non-string parameter does nothing. Panel changes run on the main thread.
        /// Delivered checks the signature, fills SelectedDelivery from the form and attachments,
        /// and posts it.
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);

            if (o is string action)
            {
                if (action.Equals("Signature", StringComparison.InvariantCultureIgnoreCase))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsDetailsVisible = false;
                        IsDocumentsVisible = false;
                        IsLocationVisible = false;
                        IsSignatureVisible = true;
                    });
                }
                if (action.Equals("Detail", StringComparison.InvariantCultureIgnoreCase))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsDocumentsVisible = false;
                        IsLocationVisible = false;
                        IsSignatureVisible = false;
                        IsDetailsVisible = true;
                    });
                }
                if (action.Equals("Document", StringComparison.InvariantCultureIgnoreCase))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsDetailsVisible = false;
                        IsLocationVisible = false;
                        IsSignatureVisible = false;
                        IsDocumentsVisible = true;
                    });
                }
                if (action.Equals("Location", StringComparison.InvariantCultureIgnoreCase))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsDocumentsVisible = false;
                        IsSignatureVisible = false;
                        IsDetailsVisible = false;
                        IsLocationVisible = true;
                    });
                }

                if (action.Equals("Delivered", StringComparison.InvariantCultureIgnoreCase))
                {
                    // HasSignature changes only through the pad's stroke and clear commands, so
                    // without a recorded stroke the sheet is never posted.
                    if (!HasSignature)
                    {
                        await page.DisplayAlert("Signature", "Signature Required!", "Ok");
                        return;
                    }

                    // With no selected sheet, Delivered returns silently after the signature
                    // check.
                    if (SelectedDelivery != null)
                    {
                        CrossHUD.Current.Show("Upadting...", -1);

                        try
                        {
                            // Reads the drawn signature as PNG and copies it into memory, so its
                            // bytes can become the first attached document.
                            Stream s = await deliveryPage.signature.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png);
                            MemoryStream ms = new MemoryStream();
                            await s.CopyToAsync(ms);

                            // These writes go to the same sheet instance shown in the pending
                            // list, so it keeps them whether or not the update below succeeds.
                            SelectedDelivery.Stage = "Delivered";
                            // This uses the location chosen in ExecuteDeliveringCommand: the
                            // customer's stored point if it had one, otherwise the device fix
                            // taken then, or no point when neither was available. It is not a
                            // fresh reading taken at submit time.
                            SelectedDelivery.Latitude = CurrentLocation?.Latitude;
                            SelectedDelivery.Longitude = CurrentLocation?.Longitude;
                            // Local device time, not UTC.
                            SelectedDelivery.DeliveredOn = DateTime.Now;

                            // Form values are copied as entered. Bank, cheque number and amount
                            // are sent even when ReceiptMode is None.
                            SelectedDelivery.RecipientName = RecipientName;
                            SelectedDelivery.RecipientMobile = RecipientMobile;
                            SelectedDelivery.ReceiptMode = ReceiptMode;
                            SelectedDelivery.ReceiptBank = ReceiptBank;
                            SelectedDelivery.ReceiptChequeNumber = ReceiptChequeNumber;
                            SelectedDelivery.ReceiptAmount = ReceiptAmount;
                            SelectedDelivery.Remarks = Remarks;

                            // Documents is rebuilt on every attempt, so a retry after a failure
                            // sends the signature and current attachments once rather than piling
                            // up copies.
                            SelectedDelivery.Documents = new List<Document>
                            {
                                new Document {DocumentName = "Signature.png", DocumentTitle = "Signature", ImageBinary = ms.ToArray() }
                            };

                            // Each attachment path is read through the platform file service.
                            // Paths that no longer exist are skipped without notice, and only the
                            // signature gets a DocumentTitle.
                            if (DocumentImages != null && DocumentImages.Count > 0)
                            {
                                IFileSystem fs = DependencyService.Get<IFileSystem>();
                                foreach (string file in DocumentImages)
                                {
                                    if (fs.FileExists(file))
                                    {
                                        SelectedDelivery.Documents.Add(new Document { DocumentName = fs.GetFileName(file), ImageBinary = fs.LoadBinary(file) });
                                    }
                                }
                            }

                            // A false result and an exception both end in an alert and leave the
                            // detail page open, so the user can submit again.
                            bool updated = await DeliveryApi.UpdateStatus(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedDelivery);
                            if (!updated)
                            {
                                CrossHUD.Current.Dismiss();

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    page.DisplayAlert("Delivery", $"Unable to update!\r\nPlease try again after some time!", "Ok");
                                });
                                return;
                            }

                            CrossHUD.Current.Dismiss();

                            // On success the alert is awaited before the detail page is popped.
                            // The two reloads are queued after that, so both lists are fetched
                            // again once the page has closed.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await page.DisplayAlert("Delivery", $"Delivery Marked Successful!", "Ok");
                                await page.Navigation.PopAsync();
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await PendingDeliveries.ReplaceAsync();
                                    await CompletedDeliveries.ReplaceAsync();
                                });
                            });
                        }
                        catch (Exception e)
                        {
                            CrossHUD.Current.Dismiss();

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                page.DisplayAlert("Delivery", $"Unable to update!\r\n{e.Message}", "Ok");
                            });
                        }
                        CrossHUD.Current.Dismiss();
                    }
                }
            }
        }

        public const string SignatureStrokeCommandPropertyName = "SignatureStrokeCommand";
        Command signatureStrokeCommand;
        public Command SignatureStrokeCommand
        {
            get
            {
                return signatureStrokeCommand ?? (signatureStrokeCommand = new Command(async (action) => await ExecuteSignatureStrokeCommand(action)));
            }
        }

        /// <summary>
        /// Bound to the signature pad's stroke event. It records that something was drawn, which
        /// the Delivered action requires.
        /// </summary>
        protected async Task ExecuteSignatureStrokeCommand(object o)
        {
            await Task.Delay(50);

            HasSignature = true;
        }

        public const string SignatureClearedCommandPropertyName = "SignatureClearedCommand";
        Command signatureClearedCommand;
        public Command SignatureClearedCommand
        {
            get
            {
                return signatureClearedCommand ?? (signatureClearedCommand = new Command(async (action) => await ExecuteSignatureClearedCommand(action)));
            }
        }

        /// <summary>
        /// Undoes HasSignature after the pad is cleared, so Delivered is refused until a new stroke
        /// is made.
        /// </summary>
        protected async Task ExecuteSignatureClearedCommand(object o)
        {
            await Task.Delay(50);

            HasSignature = false;
        }

        public const string DirectionCommandPropertyName = "DirectionCommand";
        Command directionCommand;
        public Command DirectionCommand
        {
            get
            {
                return directionCommand ?? (directionCommand = new Command(async (action) => await ExecuteDirectionCommand(action)));
            }
        }

        /// <summary>
        /// Opens directions to the sheet's stored point. A missing coordinate or one equal to 0
        /// counts as no location, and the command returns without any message.
        /// </summary>
        protected async Task ExecuteDirectionCommand(object o)
        {
            await Task.Delay(10);

            if (o is DeliverySheet sheet)
            {
                if (!sheet.Latitude.HasValue || (sheet.Latitude.Value == 0 || !sheet.Longitude.HasValue || sheet.Longitude.Value == 0))
                    return;

                // Invariant formatting keeps a dot as the decimal separator whatever the device
                // culture; for example, 12.5 stays "12.5" rather than "12,5", which would break
                // the query.
                Device.OpenUri(new Uri(FormattableString.Invariant($"http://maps.google.com/maps?daddr={sheet.Latitude.Value},{sheet.Longitude.Value}")));
            }
        }

        public const string GeoCommandPropertyName = "GeoCommand";
        Command geoCommand;
        public Command GeoCommand
        {
            get
            {
                return geoCommand ?? (geoCommand = new Command(async (action) => await ExecuteGeoCommand(action)));
            }
        }

        /// <summary>
        /// Opens a map search for the sheet. It uses the coordinates when both are non-zero,
        /// otherwise the address followed by the city; with neither, nothing opens.
        /// </summary>
        protected async Task ExecuteGeoCommand(object o)
        {
            await Task.Delay(10);

            if (o is DeliverySheet sheet)
            {
                string uri = null;
                if (sheet.Latitude.HasValue && sheet.Latitude.Value != 0 && sheet.Longitude.HasValue && sheet.Longitude.Value != 0)
                {
                    uri = FormattableString.Invariant($"https://www.google.com/maps/search/?api=1&query={sheet.Latitude.Value},{sheet.Longitude.Value}");
                }
                else if (!String.IsNullOrEmpty(sheet.Address))
                {
                    // Only text is inserted here, so no invariant formatting is needed. A null
                    // City just leaves a trailing space after the address.
                    uri = $"https://www.google.com/maps/search/?api=1&query={sheet.Address} {sheet.City}";
                }

                if (!string.IsNullOrEmpty(uri))
                {
                    Device.OpenUri(new Uri(uri));
                }
            }
        }

        public const string DeliveringCommandPropertyName = "DeliveringCommand";
        Command deliveringCommand;
        public Command DeliveringCommand
        {
            get
            {
                return deliveringCommand ?? (deliveringCommand = new Command(async (action) => await ExecuteDeliveringCommand(action)));
            }
        }

        /// <summary>
        /// Prepares the detail page for one sheet. It settles a location, resets the form and
        /// attachments, then pushes the detail page with this instance as its parameter, so both
        /// pages share the same state.
        /// </summary>
        protected async Task ExecuteDeliveringCommand(object o)
        {
            await Task.Delay(10);

            DeliverySheet action = o as DeliverySheet;
            if (action == null)
                return;

            // GPS is required only when the sheet lacks a usable stored point, meaning either
            // coordinate is missing or 0. A sheet with a stored point proceeds even with GPS off.
            if (!action.Latitude.HasValue || (action.Latitude.Value == 0 || !action.Longitude.HasValue || action.Longitude.Value == 0))
            {
                if (!CrossGeolocator.Current.IsGeolocationEnabled || !CrossGeolocator.Current.IsGeolocationAvailable)
                {
                    await page.DisplayAlert("Location", "GPS is not enabled!", "Ok");
                    return;
                }
            }

            // Cleared first so a location from the previous sheet never carries over to this one.
            CurrentLocation = null;
            // Example: a sheet with latitude 0 and a non-zero longitude counts as having no stored
            // point and falls through to the device fix.
            if (action.Latitude.HasValue && action.Latitude.Value != 0 && action.Longitude.HasValue && action.Longitude.Value != 0)
            {
                CurrentLocation = new GeoLocation { Latitude = action.Latitude.Value, Longitude = action.Longitude.Value, Marker = $"Customer location!" };
            }
            else
            {
                // The HUD stays up for as long as 30 seconds. A timeout or error leaves
                // CurrentLocation null, and delivery still continues.
                CrossHUD.Current.Show("Waiting for Location...", -1);
                try
                {
                    var position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(30));
                    if (position != null)
                    {
                        CurrentLocation = new GeoLocation { Latitude = position.Latitude, Longitude = position.Longitude, Marker = $"You are here!" };
                    }
                }
                catch (Exception)
                {
                }
                CrossHUD.Current.Dismiss();
            }

            // The sheet is assigned before the form reset and the navigation push, so it is in
            // place when the detail page appears.
            SelectedDelivery = action;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Every form field and the attachment list are reset for each new sheet, so values
                // from the last delivery cannot be submitted with this one. Setting ReceiptMode to
                // None also turns off HasAmount and HasChequeDetails.
                IsSignatureVisible = true;
                IsDetailsVisible = false;
                IsLocationVisible = false;
                HasSignature = false;

                RecipientName = string.Empty;
                RecipientMobile = string.Empty;
                ReceiptMode = "None";
                ReceiptBank = string.Empty;
                ReceiptChequeNumber = string.Empty;
                ReceiptAmount = 0;

                DocumentImages.Clear();
                Remarks = string.Empty;

                await page.Navigation.PushAsync(RootPage.PageForOption(new DeliveryDetailOptionItem { Params = new object[] { this } }));
            });
        }

        public const string PickupCommandPropertyName = "PickupCommand";
        Command pickupCommand;
        public Command PickupCommand
        {
            get
            {
                return pickupCommand ?? (pickupCommand = new Command(async (action) => await ExecutePickupCommand(action)));
            }
        }

        /// <summary>
        /// Shows an action sheet with the customer, the amount to two decimals (1250.5 shows as
        /// 1250.50) and the bill number, then applies the chosen stage change. Dismissing the sheet
        /// returns null, and nothing happens.
        /// </summary>
        protected async Task ExecutePickupCommand(object o)
        {
            await Task.Delay(10);

            if (o is DeliverySheet action)
            {
                SelectedDelivery = action;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    string result = await page.DisplayActionSheet($"{action.CustomerName} - {action.BillAmount:0.00}\nInvoice #{action.BillNumber}", null, null, "Shipment Received", "Void this Shipment", "Reject");
                    if (result == null)
                        return;

                    if (result.Equals("Shipment Received", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            // Receiving the shipment moves it to out-for-delivery, so both the
                            // pickup and pending lists are reloaded. Void and reject reload only
                            // the pickup list.
                            action.Stage = "Out-for-delivery";
                            bool updated = await DeliveryApi.UpdateStatus(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, action);
                            if (!updated)
                            {
                                await page.DisplayAlert("Exception", "Unable to update Stage! Please try after some times.", "Ok");
                                return;
                            }

                            await Pickups.ReplaceAsync();
                            await PendingDeliveries.ReplaceAsync();
                        }
                        catch (Exception e)
                        {
                            await page.DisplayAlert("Exception", $"Unable to update Stage! Please try after some times Or Contact support!\n\n{e.Message}", "Ok");
                        }
                    }

                    if (result.Equals("Void this Shipment", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            // The stage is written to the shared sheet before the call. A false
                            // result shows an alert and returns without reloading.
                            action.Stage = "Void";
                            bool updated = await DeliveryApi.UpdateStatus(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, action);
                            if (!updated)
                            {
                                await page.DisplayAlert("Exception", "Unable to update Stage! Please try after some times.", "Ok");
                                return;
                            }

                            await Pickups.ReplaceAsync();
                        }
                        catch (Exception e)
                        {
                            await page.DisplayAlert("Exception", $"Unable to update Stage! Please try after some times Or Contact support!\n\n{e.Message}", "Ok");
                        }
                    }

                    if (result.Equals("Reject", StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            action.Stage = "Rejected";
                            bool updated = await DeliveryApi.UpdateStatus(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, action);
                            if (!updated)
                            {
                                await page.DisplayAlert("Exception", "Unable to update Stage! Please try after some times.", "Ok");
                                return;
                            }

                            await Pickups.ReplaceAsync();
                        }
                        catch (Exception e)
                        {
                            await page.DisplayAlert("Exception", $"Unable to update Stage! Please try after some times Or Contact support!\n\n{e.Message}", "Ok");
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Unlike most setters here, DeliveryTabs and SelectedDeliveryTab notify on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        public List<string> DeliveryTabs
        {
            get => deliveryTabs;
            set
            {
                deliveryTabs = value;
                OnPropertyChanged();
            }
        }

        public int SelectedDeliveryTab
        {
            get => selectedDeliveryTab;
            set
            {
                selectedDeliveryTab = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ExecuteTabCommand clears all four tab flags before setting one, so at most one is true
        /// after it runs; ExecuteRefreshCommand depends on that to choose a list.
        /// </summary>
        public bool PendingTabVisible
        {
            get => pendingTabVisible;
            set
            {
                if (value != pendingTabVisible)
                {
                    pendingTabVisible = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool CompletedTabVisible
        {
            get => completedTabVisible;
            set
            {
                if (value != completedTabVisible)
                {
                    completedTabVisible = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool PickupTabVisible
        {
            get => pickupTabVisible;
            set
            {
                if (value != pickupTabVisible)
                {
                    pickupTabVisible = value;
                    OnPropertyChanged();
                }
            }
        }
        public bool SummaryTabVisible {
            get => summaryTabVisible;
            set
            {
                if (value != summaryTabVisible)
                {
                    summaryTabVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        public const string TabCommandPropertyName = "TabCommand";
        Command tabCommand;
        public Command TabCommand
        {
            get
            {
                return tabCommand ?? (tabCommand = new Command(async (action) => await ExecuteTabCommand(action)));
            }
        }

        /// <summary>
        /// Expects a tab name string such as "pending" or "delivered", compared ignoring case.
        /// </summary>
        protected async Task ExecuteTabCommand(object o)
        {
            var action = o as string;
            
            //default all to false
            this.PendingTabVisible = false;
            this.CompletedTabVisible = false;
            this.PickupTabVisible = false;
            this.SummaryTabVisible = false;

            // All four flags stay false during this delay, so bound views briefly show no tab. A
            // name that matches none of the four leaves them all false, and a later refresh then
            // does nothing.
            await Task.Delay(10);

            if (action.Equals("pending", StringComparison.InvariantCultureIgnoreCase))
            {
                this.PendingTabVisible = true;
            }
            if (action.Equals("delivered", StringComparison.InvariantCultureIgnoreCase))
            {
                this.CompletedTabVisible = true;
            }
            if (action.Equals("pickup", StringComparison.InvariantCultureIgnoreCase))
            {
                this.PickupTabVisible = true;
            }
            if (action.Equals("summary", StringComparison.InvariantCultureIgnoreCase))
            {
                this.SummaryTabVisible = true;
            }
        }

        public const string DialCommandPropertyName = "DialCommand";
        Command dialCommand;
        public Command DialCommand
        {
            get
            {
                return dialCommand ?? (dialCommand = new Command(async (o) => await ExecuteDialCommand(o)));
            }
        }

        /// <summary>
        /// Passes a distributor's name with its cell and phone numbers, or a sheet's customer name
        /// with its mobile and phone numbers, to Helpers.Utils.DialCall; any other parameter does
        /// nothing.
        /// </summary>
        protected async Task ExecuteDialCommand(object o)
        {
            if (o is Companion user)
            {
                await Helpers.Utils.DialCall(page, user.Name, user.Cell, user.Phone);
            }
            else if (o is DeliverySheet sheet)
            {
                await Helpers.Utils.DialCall(page, sheet.CustomerName, sheet.Mobile, sheet.Phone);
            }
        }

        public const string UploadCommandPropertyName = "UploadCommand";
        /// <summary>
        /// Backing fields for the tab properties; the constructor sets only pendingTabVisible to
        /// true.
        /// </summary>
        private List<string> deliveryTabs;
        private int selectedDeliveryTab;
        private bool pendingTabVisible;
        private bool completedTabVisible;
        private bool pickupTabVisible;
        private bool summaryTabVisible;

        Command uploadCommand;
        public Command UploadCommand
        {
            get
            {
                return uploadCommand ?? (uploadCommand = new Command(async (action) => await ExecuteUploadCommand(action)));
            }
        }

        /// <summary>
        /// Opens an upload popup and waits on a TaskCompletionSource that the popup completes with
        /// a file path. The await returns only once a result is set, and a null result adds
        /// nothing.
        /// </summary>
        protected async Task ExecuteUploadCommand(object o)
        {
            TaskCompletionSource<string> tcsFile = new TaskCompletionSource<string>();
            
            await page.Navigation.PushPopupAsync(new UploadDocument(tcsFile));
            string s = await tcsFile.Task;
            if(s != null)
            {
                DocumentImages.Add(s);
            }
        }

        public const string RemoveImageCommandPropertyName = "RemoveImageCommand";
        Command removeImageCommand;
        public Command RemoveImageCommand
        {
            get
            {
                return removeImageCommand ?? (removeImageCommand = new Command(async (action) => await ExecuteRemoveImageCommand(action)));
            }
        }

        protected async Task ExecuteRemoveImageCommand(object o)
        {
            await Task.Delay(10);

            if (o is string commandParam)
            {
                // Matches by exact, case-sensitive string equality, and each command call looks up
                // and removes a single entry.
                string target = DocumentImages.Where(x => (string)x == commandParam).FirstOrDefault();
                if (target != null)
                {
                    DocumentImages.Remove(target);
                }
            }
        }

        public const string ViewCommandPropertyName = "ViewCommand";
        Command viewCommand;
        public Command ViewCommand
        {
            get
            {
                return viewCommand ?? (viewCommand = new Command(async (action) => await ExecuteViewCommand(action)));
            }
        }

        /// <summary>
        /// Builds a gallery list with the tapped image first, then the other attachments in their
        /// stored order. For example, tapping b in [a, b, c] gives [b, a, c]; any duplicate of the
        /// tapped path is left out.
        /// </summary>
        protected async Task ExecuteViewCommand(object o)
        {
            await Task.Delay(10);

            if (o is string imaguri)
            {
                var images = new List<Models.ImageViewModel>();
                images.Add(new Models.ImageViewModel { ImageName = imaguri, ImageUrl = imaguri });
                foreach (var i in DocumentImages)
                {
                    if (!i.Equals(imaguri))
                    {
                        images.Add(new Models.ImageViewModel { ImageName = i, ImageUrl = i });
                    }
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The gallery page gets zero padding, and is pushed only when a page was
                    // returned for the option.
                    Xamarin.Forms.Page p = RootPage.PageForOption(new GalleryViewOptionItem { Params = new object[] { images } });
                    p.Padding = new Thickness(0);
                    if (p != null)
                        page.Navigation.PushAsync(p);
                });
            }
        }
    }
}
