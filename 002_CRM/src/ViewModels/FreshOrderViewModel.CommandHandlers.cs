/*
 * Command handlers for the order-entry screen. They check the entry form, store each line as a
 * draft, unsynced order row in CRMApp.db.Orders and keep the OrderItems collection in step with
 * those rows. They also split an edited quantity into paid and free units using the product's
 * scheme text, delete lines, reload the bound lists and dispatch toolbar actions such as preview,
 * save, draft and place-all. The handlers share view-model state: the form fields
 * (SelectedCompanion, SelectedProduct, Quantity, Free, Remarks, Scheme, SelectedOrderItem),
 * OrderItems and the page. Most of them await a short delay first and then hand UI and collection
 * work to Device.BeginInvokeOnMainThread. After OrderItems changes they raise TotalOrder and add
 * or remove the page's Preview toolbar item.
 */
using CRM.CrossDevice;
using CRM.Extensions;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Repositories;
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Companion = CRM.Helpers.Models.Companion;

namespace CRM.ViewModels
{
    public partial class FreshOrderViewModel : BindableObject, IBackButtonSense
    {
        /// <summary>
        /// Adds the form entry as an order line or replaces an existing one. Each failed check is
        /// collected into one message before anything is shown. The duplicate-product prompt runs
        /// before that message is shown, so choosing Skip clears the form and returns even when
        /// other fields were also invalid.
        /// </summary>
        protected async Task ExecuteUpdateOrderCommand(object o)
        {
            await Task.Delay(10);
            bool validEntry = true;
            StringBuilder validationMessage = new StringBuilder();

            if (SelectedCompanion == null)
            {
                validEntry = false;
                // A CRLF is appended only when the message already has text, so the message gets
                // one line per failed check and no leading blank line.
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Select a Companion!");
            }

            if (SelectedProduct == null)
            {
                validEntry = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Select a Product!");
            }

            if (Quantity <= 0)
            {
                validEntry = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Quantity Required!");
            }

            // The limit is inclusive: 9999 passes and 10000 fails.
            if (Quantity > 9999)
            {
                validEntry = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Quantity out of limit!");
            }

            if (Free > 9999)
            {
                validEntry = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Free out of limit!");
            }

            // Only the sum is tested for a fraction. For example, Quantity 2.5 with Free 0 gives
            // Math.Round(2.5, 0) = 2 (round-half-to-even), which is not 2.5, so the entry fails.
            if (Quantity + Free != Math.Round(Quantity + Free, 0))
            {
                validEntry = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Quantity can't be in decimal!");
            }

            // Matches on ProductCode against lines already in OrderItems. The alert shows the old
            // and new quantities. Replace (true) goes on and overwrites that line further down;
            // Skip (false) clears the form and leaves the existing line unchanged.
            if (SelectedProduct != null && OrderItems.Where(x => x.ProductCode == SelectedProduct.ProductCode).Any())
            {
                var orderItem = OrderItems.Where(x => x.ProductCode == SelectedProduct.ProductCode).FirstOrDefault();
                if (!await page.DisplayAlert("Product exist in Order", string.Format("Order already placed for Product: {0}, {1}\r\n\r\nOld Quantity: {2}\r\n\r\nNew Quantity: {3}",
                    selectedProduct.ProductName, selectedProduct.ProductPack, orderItem.Quantity, Quantity), "Replace", "Skip"))
                {
                    SelectedOrderItem = null;
                    SelectedProduct = null;
                    Quantity = 0;
                    Free = 0;
                    Remarks = string.Empty;
                    Scheme = 0;

                    // The focus change and list visibility are posted to the main thread because
                    // this method is still running after an await.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.Product.Focus();
                        if (CompanyFilterEnabled)
                        {
                            ProductListVisible = true;
                        }
                    });
                    return;
                }
            }

            // Reached only after the duplicate prompt was answered with Replace or was not needed.
            if (!validEntry)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    page.DisplayAlert("Validation Result", validationMessage.ToString(), "Ok");
                });
                return;
            }

            // Roles depend on the user kind (compared case-insensitively). A Retailer buys from
            // the selected companion, identified by UserId. Any other kind supplies to the
            // companion, whose Code becomes the buyer id.
            var supplierCode = SelectedCompanion.UserId;
            var supplier = SelectedCompanion.Name;

            if (!CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
            {
                supplierCode = CRMApp.User.Workspace;
                supplier = CRMApp.User.Name;
            }

            var buyerCode = CRMApp.User.Workspace;
            var buyer = CRMApp.User.Name;


            if (!CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
            {
                buyerCode = SelectedCompanion.Code;
                buyer = SelectedCompanion.Name;
            }

            // Building the line, storing it and changing OrderItems all happen in this main-thread
            // callback, so the method returns before the row is stored.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Picks which OrderItem to fill. The default is a new one. When editing, it first
                // looks for the selected line by Equals, then by Id when Id is non-zero, and
                // otherwise uses SelectedOrderItem itself. When not editing, it reuses the
                // existing line with the same ProductCode, which is the Replace path. Reused lines
                // are changed in place.
                var item = new OrderItem();

                var foundOrder = OrderItems.Where(x => x.ProductCode == SelectedProduct.ProductCode).FirstOrDefault();
                if (SelectedOrderItem != null)
                {
                    item = OrderItems.Where(x => x.Equals(SelectedOrderItem)).FirstOrDefault();
                    if (item == null && SelectedOrderItem.Id != 0)
                    {
                        item = OrderItems.Where(x => x.Id == SelectedOrderItem.Id).FirstOrDefault();
                    }

                    if (item == null)
                    {
                        item = SelectedOrderItem;
                    }
                }
                else if (foundOrder != null)
                {
                    item = foundOrder;
                }

                // Every field is overwritten from the product and the form. UniqueId gets a new
                // Guid on each save, and IsDraft true with Sync false marks the row as a draft
                // that has not been synced.
                item.OrderDate = DateTime.Today;
                item.SupplierId = supplierCode;
                item.Supplier = supplier;
                item.BuyerId = buyerCode;
                item.Buyer = buyer;
                item.ProductCode = SelectedProduct.ProductCode;
                item.ProductName = SelectedProduct.ProductName;
                item.ProductPack = SelectedProduct.ProductPack;
                item.ApplicableScheme = SelectedProduct.ApplicableScheme;
                item.MinQuantity = SelectedProduct.MinQuantity;
                if (SelectedProduct.ImageUrls != null)
                {
                    item.ImageUrls = SelectedProduct.ImageUrls;
                }
                item.Quantity = Quantity;
                item.FreeQuantity = Free;
                item.SchemePercentage = Scheme;
                item.PTR = SelectedProduct.PTR;
                item.MRP = SelectedProduct.MRP;
                item.CreatedOn = DateTime.Now;
                item.IsDraft = true;
                item.Sync = false;
                item.UniqueId = Guid.NewGuid();
                item.Remarks = Remarks;
                // The row is written through AddAsync. The entity's Id is then copied back to the
                // line, which the delete handlers later use to remove the database row.
                var order = item.ToOrderEntity();
                await CRMApp.db.Orders.AddAsync(order);
                item.Id = order.Id;

                // A reused or edited line is taken out and reinserted at index 0; a new line is
                // inserted at index 0. Either way the latest line sits at the top. Remove on a
                // line that is not in the collection changes nothing.
                if (SelectedOrderItem != null || OrderItems.Contains(item) || foundOrder != null)
                {
                    OrderItems.Remove(item);
                    OrderItems.Insert(0, item);
                }
                else
                {
                    OrderItems.Insert(0, item);
                }

                // Raised by hand because changing items inside OrderItems does not notify the
                // bound total.
                OnPropertyChanged("TotalOrder");

                // Clears the form so the next product can be typed straight away.
                SelectedOrderItem = null;
                SelectedProduct = null;
                Quantity = 0;
                Free = 0;
                Remarks = string.Empty;
                Scheme = 0;

                page.Product.Focus();
                if (CompanyFilterEnabled)
                {
                    ProductListVisible = true;
                }
                // The check stops the Preview button from being added twice.
                if (!page.ToolbarItems.Contains(page.Preview))
                {
                    page.ToolbarItems.Add(page.Preview);
                }
            });
        }
        /// <summary>
        /// Built on first access and cached in its backing field, so bindings always receive the
        /// same Command instance. The other command properties here follow the same pattern.
        /// </summary>
        public Command UpdateInlineCommand
        {
            get
            {
                return updateInlineCommand ?? (updateInlineCommand = new Command(async (object o) => await ExecuteUpdateInlineCommand(o)));
            }
        }

        /// <summary>
        /// Handles an edit made directly on a list row. The parameter must be an OrderItem,
        /// otherwise nothing happens. The HUD is shown before validation, and it is dismissed on
        /// the invalid path or at the end of the main-thread callback.
        /// </summary>
        protected async Task ExecuteUpdateInlineCommand(object o)
        {
            await Task.Delay(10);
            var updOrder = o as OrderItem;

            if (updOrder == null)
            {
                return;
            }

            CrossHUD.Current.Show("Updating...");

            bool validEntry = true;
            StringBuilder validationMessage = new StringBuilder();

            if (updOrder.Quantity <= 0)
            {
                validEntry = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Quantity Required!");
            }

            if (updOrder.Quantity > 9999)
            {
                validEntry = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Quantity out of limit!");
            }

            // A null FreeQuantity counts as 0 for this check.
            if (updOrder.Quantity + updOrder.FreeQuantity.GetValueOrDefault() != Math.Round(updOrder.Quantity + updOrder.FreeQuantity.GetValueOrDefault(), 0))
            {
                validEntry = false;
                if (validationMessage.Length > 0)
                {
                    validationMessage.Append("\r\n");
                }
                validationMessage.Append("Quantity can't be in decimal!");
            }

            if (!validEntry)
            {
                CrossHUD.Current.Dismiss();
                Device.BeginInvokeOnMainThread(() =>
                {
                    page.DisplayAlert("Validation Result", validationMessage.ToString(), "Ok");
                });
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
              {
                  // The typed Quantity is taken as total units and split into paid and free using
                  // the first scheme in ApplicableScheme, whose form is "base+bonus" with
                  // alternatives after commas. Free is reset first, so any earlier free amount is
                  // dropped. With an empty scheme or no '+', the split yields one part, free stays
                  // 0 and paid equals Quantity.
                  updOrder.FreeQuantity = 0;

                  double paidQuantity = updOrder.Quantity;
                  double freeQuantity = 0;
                  try
                  {
                      if (string.IsNullOrEmpty(updOrder.ApplicableScheme))
                      {
                          updOrder.ApplicableScheme = string.Empty;
                      }
                      // Null becomes empty on the line above, so these Split calls always have a
                      // string to work on. Only the text before the first comma is parsed.
                      var schemeParts = updOrder.ApplicableScheme.Split(',')[0].Split('+');
                      if (schemeParts.Length > 1 && double.TryParse(schemeParts[0], out double baseQuantity) && double.TryParse(schemeParts[1], out double bonusQuantity))
                      {
                          double perBase = paidQuantity / baseQuantity;
                          double perSet = paidQuantity / (baseQuantity + bonusQuantity);

                          // Case 1: the quantity is an exact multiple of base, and the bonus is
                          // added on top. With "10+2" and Quantity 20, perBase = 2, so free = 4
                          // and paid stays 20.
                          if (perBase == Math.Floor(perBase))
                          {
                              freeQuantity = perBase * bonusQuantity;
                          }
                          else if (perSet == Math.Floor(perSet))
                          {
                              paidQuantity = baseQuantity * Math.Floor(perSet);
                              freeQuantity = updOrder.Quantity - paidQuantity;
                          }
                          else if (perSet >= 1)
                          {
                              freeQuantity = Math.Floor(perSet) * bonusQuantity;
                              if (perSet > Math.Floor(perSet))
                              {
                                  paidQuantity -= freeQuantity;
                              }
                          }
                          else if (perBase >= 1)
                          {
                              freeQuantity = Math.Floor(perBase) * bonusQuantity;
                              if (perBase > Math.Floor(perBase))
                              {
                                  paidQuantity -= freeQuantity;
                              }
                          }
                      }
                  }
                  catch (Exception)
                  {
                  }

                  // The split is written back onto the same line, then the row is stored and the
                  // collection entry is refreshed with a Clone of the line.
                  updOrder.Quantity = paidQuantity;
                  updOrder.FreeQuantity = freeQuantity;

                  var order = updOrder.ToOrderEntity();
                  await CRMApp.db.Orders.AddAsync(order);
                  OrderItems.Refresh(updOrder, updOrder.Clone());
                  OnPropertyChanged("TotalOrder");

                  page.Product.Focus();
                  if (CompanyFilterEnabled)
                  {
                      ProductListVisible = true;
                  }
                  if (!page.ToolbarItems.Contains(page.Preview))
                  {
                      page.ToolbarItems.Add(page.Preview);
                  }
                  CrossHUD.Current.Dismiss();
              });
        }

        public Command DeleteOrderItemCommand
        {
            get
            {
                return deleteOrderItemCommand ?? (deleteOrderItemCommand = new Command(async (object o) => await ExecuteDeleteOrderItemCommand(o)));
            }
        }

        /// <summary>
        /// Asks for confirmation with the product name. The line leaves OrderItems before its
        /// database row is removed. A line with Id 0 gets no database call.
        /// </summary>
        protected async Task ExecuteDeleteOrderItemCommand(object o)
        {
            await Task.Delay(10);
            var orderItem = o as OrderItem;

            if (orderItem == null)
            {
                return;
            }
            if (!await page.DisplayAlert("Confirmation", string.Format("Would you like to delete: {0}", orderItem.ProductName), "Yes", "No"))
            {
                return;
            }

            CrossHUD.Current.Show("Deleting...");

            if (OrderItems.Contains(orderItem))
            {
                OrderItems.Remove(orderItem);
            }

            if (orderItem.Id != 0)
            {
                await CRMApp.db.Orders.RemoveAsync(orderItem.Id.GetValueOrDefault());
            }

            OnPropertyChanged("TotalOrder");

            Device.BeginInvokeOnMainThread(() =>
            {
                page.Product.Focus();

                // Preview stays visible while any line remains and is removed when the last line
                // is deleted.
                if (OrderItems.Count > 0 && !page.ToolbarItems.Contains(page.Preview))
                {
                    page.ToolbarItems.Add(page.Preview);
                }
                else if (OrderItems.Count == 0 && page.ToolbarItems.Contains(page.Preview))
                {
                    page.ToolbarItems.Remove(page.Preview);
                }
                CrossHUD.Current.Dismiss();
            });
        }

        public Command DeleteDraftOrderItemCommand
        {
            get
            {
                return deleteDraftOrderItemCommand ?? (deleteDraftOrderItemCommand = new Command(async (object o) => await ExecuteDeleteDraftOrderItemCommand(o)));
            }
        }

        /// <summary>
        /// Removes a draft from the draft-orders list after confirmation. The row is removed only
        /// when the query for a draft or unsynced row with that Id returns a non-null result.
        /// DraftOrders is then reloaded on the main thread.
        /// </summary>
        protected async Task ExecuteDeleteDraftOrderItemCommand(object o)
        {
            await Task.Delay(10);
            if (o is OrderItem)
            {
                if (await page.DisplayAlert("Confirmation", "Are you sure to delete ?", "Yes", "No"))
                {
                    var orderItem = o as OrderItem;
                    var tempOrder = await CRMApp.db.Orders.QueryAsync((x) => (x.IsDraft == true || x.Sync == false) && x.Id == orderItem.Id);
                    if (tempOrder != null)
                    {
                        await CRMApp.db.Orders.RemoveAsync(orderItem.Id.GetValueOrDefault());
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DraftOrders.ReplaceAsync();
                        });
                    }
                }
            }
        }

        public Command EditOrderItemCommand
        {
            get
            {
                return editOrderItemCommand ?? (editOrderItemCommand = new Command(async (object o) => await ExecuteEditOrderItemCommand(o)));
            }
        }

        /// <summary>
        /// Expects an object array whose second element is the line to edit; the first element is
        /// not used. The line becomes SelectedOrderItem only if it is still in OrderItems. Focus
        /// moves to the quantity entry in every case, so the next form submit takes the edit path
        /// of ExecuteUpdateOrderCommand.
        /// </summary>
        protected async Task ExecuteEditOrderItemCommand(object o)
        {
            await Task.Delay(10);
            if (o == null || !(o is object[]))
            {
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                var obj = o as object[];
                if (obj[1] is OrderItem)
                {
                    var orderItem = obj[1] as OrderItem;
                    if (OrderItems.Contains(orderItem))
                    {
                        this.SelectedOrderItem = orderItem;
                    }
                }
                page.Quantity.Focus();
            });
        }

        public Command DialCommand
        {
            get
            {
                return dialCommand ?? (dialCommand = new Command(async (object o) => await ExecuteDialCommand(o)));
            }
        }

        /// <summary>
        /// Dials the tapped companion. The companion's name and both numbers are passed to
        /// Utils.DialCall. Any other parameter type is ignored.
        /// </summary>
        protected async Task ExecuteDialCommand(object o)
        {
            var item = o as Companion;
            if (item != null)
            {
                await Utils.DialCall(page, item.Name, item.Cell, item.Phone);
            }
        }

        public Command RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand()));
            }
        }

        /// <summary>
        /// Reloads the list that is on screen. On the product tab, it reloads draft orders when
        /// they are visible and product availability when they are not; otherwise it reloads
        /// companions. Each list is cleared under its lock, and LoadMoreAsync is awaited after the
        /// lock is released because C# does not allow await inside a lock.
        /// </summary>
        protected async Task ExecuteRefreshCommand()
        {
            await Task.Delay(10);
            if (ByProductTabVisible && DraftOrderVisible)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    lock (lockCompanion)
                    {
                        DraftOrders.Clear();
                    }
                    await DraftOrders.LoadMoreAsync();
                });
            }
            else if (ByProductTabVisible && !DraftOrderVisible)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    lock (lockProduct)
                    {
                        ProductsAvailibility.Clear();
                    }
                    await ProductsAvailibility.LoadMoreAsync();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    lock (lockCompanion)
                    {
                        Companions.Clear();
                    }
                    await Companions.LoadMoreAsync();
                });
            }
        }

        public Command RefreshSchemeCommand
        {
            get
            {
                return refreshSchemeCommand ?? (refreshSchemeCommand = new Command(async (object o) => await ExecuteRefreshSchemeCommand(o)));
            }
        }

        /// <summary>
        /// Acts only on the string "scheme" (case-insensitive). It cancels any product load in
        /// progress, clears ProductsInProcess and reloads products with LoadProducts(true). The HUD
        /// covers the whole step.
        /// </summary>
        protected async Task ExecuteRefreshSchemeCommand(object o)
        {
            await Task.Delay(10);
            var cmd = o as string;
            if (string.IsNullOrEmpty(cmd))
            {
                return;
            }
            if (cmd.Equals("scheme", StringComparison.OrdinalIgnoreCase))
            {
                CrossHUD.Current.Show("Refreshing...");

                if (source != null)
                {
                    try
                    {
                        // The token's WaitHandle is signalled by Cancel itself, so WaitOne returns
                        // once cancellation has been requested. Exceptions from disposal or
                        // cancellation are swallowed, and the reload goes ahead in any case.
                        var handle = source.Token.WaitHandle;
                        source.Cancel();
                        handle.WaitOne();
                        handle.Dispose();
                        if (source != null)
                        {
                            source.Dispose();
                            source = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                ProductsInProcess.Clear();
                await LoadProducts(true);

                CrossHUD.Current.Dismiss();
            }
        }

        public Command AvailibilityRefreshCommand
        {
            get
            {
                return availibilityRefreshCommand ?? (availibilityRefreshCommand = new Command(async () => await ExecuteAvailibilityRefreshCommand()));
            }
        }

        /// <summary>
        /// Reloads only the availability list, using the same clear-under-lock-then-load order as
        /// ExecuteRefreshCommand.
        /// </summary>
        protected async Task ExecuteAvailibilityRefreshCommand()
        {
            await Task.Delay(10);
            Device.BeginInvokeOnMainThread(async () =>
            {
                lock (lockProduct)
                {
                    ProductsAvailibility.Clear();
                }
                await ProductsAvailibility.LoadMoreAsync();
            });
        }

        public Command ActionCommand
        {
            get
            {
                return actionCommand ?? (actionCommand = new Command(async (object action) => await ExecuteActionCommand(action)));
            }
        }

        /// <summary>
        /// Dispatches toolbar and button actions by name. Each name is tested in its own if
        /// statement; the names are distinct, so at most one branch runs. ToggleDraftOrder uses an
        /// invariant-culture comparison and the rest use ordinal comparisons, all ignoring case.
        /// </summary>
        protected async Task ExecuteActionCommand(object o)
        {
            await Task.Delay(100);
            var action = o as string;
            if (action == null) { return; }
            if (action.Equals("ToggleDraftOrder", StringComparison.InvariantCultureIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DraftOrderVisible = !DraftOrderVisible;
                });
            }
            if (action.Equals("FilterByCompany", StringComparison.OrdinalIgnoreCase))
            {
                CompanyFilterEnabled = true;
            }
            if (action.Equals("CancelCompanyFilter", StringComparison.OrdinalIgnoreCase))
            {
                CompanyFilterEnabled = false;
            }
            // Preview needs a companion. It then checks every line, listing each failure with the
            // line's product and pack, and stops at the first exception, showing its message.
            if (action.Equals("Preview", StringComparison.OrdinalIgnoreCase))
            {
                if (SelectedCompanion == null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.DisplayAlert("Preview!", "Select Companion, to Continue!", "Ok");
                    });
                    return;
                }
                CrossHUD.Current.Show("Preparing...");
                bool validEntry = true;
                StringBuilder validationMessage = new StringBuilder();
                foreach (var item in this.OrderItems)
                {
                    try
                    {
                        if (item.Quantity <= 0)
                        {
                            validEntry = false;
                            if (validationMessage.Length > 0)
                            {
                                validationMessage.Append("\r\n");
                            }
                            validationMessage.Append("Quantity Required for: " + item.ProductAndPack);
                        }
                        if (item.Quantity > 9999)
                        {
                            validEntry = false;
                            if (validationMessage.Length > 0)
                            {
                                validationMessage.Append("\r\n");
                            }
                            validationMessage.Append("Quantity out of limit of: " + item.ProductAndPack);
                        }
                        if (item.Quantity + item.FreeQuantity.GetValueOrDefault() != Math.Round(item.Quantity + item.FreeQuantity.GetValueOrDefault(), 0))
                        {
                            validEntry = false;
                            if (validationMessage.Length > 0)
                            {
                                validationMessage.Append("\r\n");
                            }
                            validationMessage.Append("Quantity can't be in decimal, Product: " + item.ProductAndPack);
                        }
                    }
                    catch (Exception ex)
                    {
                        CrossHUD.Current.Dismiss();
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.DisplayAlert("Input!", string.Format("Validation failed, Exception: {0}", ex.Message), "Ok");
                        });
                        return;
                    }
                }
                if (!validEntry)
                {
                    CrossHUD.Current.Dismiss();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.DisplayAlert("Validation Failed", validationMessage.ToString(), "Ok");
                    });
                    return;
                }

                // Before navigating, each line is compared with its stored row, where a null Id is
                // looked up as 0. A line is written again when no row is found or the stored
                // Quantity differs. A failure on one line is swallowed so the other lines are
                // still processed.
                foreach (var item in this.OrderItems)
                {
                    try
                    {
                        var order = await CRMApp.db.Orders.FindAsync(item.Id.GetValueOrDefault());
                        if (order == null || (order != null && order.Quantity != item.Quantity))
                        {
                            var ord = item.ToOrderEntity();
                            await CRMApp.db.Orders.AddAsync(ord);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Navigates only when the main page is a RootPage, passing this view model as the
                // first Params entry so the preview page can read the same OrderItems.
                if (Xamarin.Forms.Application.Current.MainPage is RootPage)
                {
                    OrderPreviewOptionItem orderPreview = new OrderPreviewOptionItem();
                    orderPreview.Params = new object[] { this };
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        page.Navigation.PushAsync(RootPage.PageForOption(orderPreview));
                    });
                }

                CrossHUD.Current.Dismiss();
            }
            // Save and Draft both call SaveNSync, with false and true as the draft flag, and
            // PlaceAllOrders calls SaveAllNSync(false). Each one shows the HUD, awaits the save,
            // dismisses the HUD and then navigates back with MoveBack.
            if (action.Equals("Save", StringComparison.OrdinalIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CrossHUD.Current.Show("Placing Order...");
                    await this.SaveNSync(false);
                    CrossHUD.Current.Dismiss();
                    await this.MoveBack();
                });
            }
            if (action.Equals("Draft", StringComparison.OrdinalIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CrossHUD.Current.Show("Saving as Draft...");
                    await this.SaveNSync(true);
                    CrossHUD.Current.Dismiss();
                    await this.MoveBack();
                });
            }
            if (action.Equals("PlaceAllOrders", StringComparison.OrdinalIgnoreCase))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CrossHUD.Current.Show("Placing Order...");
                    await this.SaveAllNSync(false);
                    CrossHUD.Current.Dismiss();
                    await this.MoveBack();
                });
            }
        }

        /// <summary>
        /// Lazily created and cached like the other commands; the handler that runs is
        /// ExecuteSelectCompanionCommand.
        /// </summary>
        public Command SelectCompanionCommand
        {
            get
            {
                return selectCompanionCommand ?? (selectCompanionCommand = new Command(async (object o) => await ExecuteSelectCompanionCommand(o)));
            }
        }
    }
}
