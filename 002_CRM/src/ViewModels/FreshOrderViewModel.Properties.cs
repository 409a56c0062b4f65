/*
 * Holds the bindable state behind the fresh-order screen: which companion, company and product are
 * picked, what quantity, free units and remarks are being entered, and which pane is showing. Most
 * setters store a backing field and raise a change notification only when the value really
 * changes. The company list, product list and order details flags write each other's backing
 * fields, so one setter switches the whole view. Picking a companion resets the price and scheme
 * flags, loads saved drafts and products on the main thread, and starts a background product and
 * stock load. Commands carry user actions: quantity focus loss, item taps, text-change signals and
 * availability taps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CRM.Helpers.Models;
using CRM.Pages;
using CRM.Repositories;
using CRM.Services;
using CRM.Services.Api;
using CRM.Services.Database;
using Microcharts;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using CRM.Extensions;
using System.Threading;
using Rg.Plugins.Popup.Extensions;
using SignaturePad.Forms;
using Newtonsoft.Json.Serialization;
using FFImageLoading;
using Companion = CRM.Helpers.Models.Companion;
using Outstanding = CRM.Helpers.Models.Outstanding;
using Product = CRM.Helpers.Models.Product;

namespace CRM.ViewModels
{
	public partial class FreshOrderViewModel : BindableObject, IBackButtonSense
	{
		public bool IsDraftVisible
		{
			get { return isDraftVisible; }
			set
			{
				if (value != isDraftVisible)
				{
					isDraftVisible = value;

					OnPropertyChanged(nameof(IsDraftVisible));
				}
			}
		}

		/// <summary>
		/// Besides storing the quantity, the setter recomputes the line amount on the backing field
		/// and raises ProductAmount itself. For example, 5 units at a PTR of 12.5 gives 62.5.
		/// </summary>
		public double Quantity
		{
			get { return quantity; }
			set
			{
				if (value != quantity)
				{
					quantity = value;

					OnPropertyChanged(nameof(Quantity));

					// Starts at zero so that with no product picked, or with prices hidden, the
					// amount shows 0 rather than a figure left from an earlier product.
					productAmount = 0;

					if (SelectedProduct != null && CRMApp.ShowPrices)
						productAmount = value * (SelectedProduct.PTR ?? 0);

					OnPropertyChanged(nameof(ProductAmount));
				}
			}
		}
		public double Free
		{
			get { return free; }
			set
			{
				if (value != free)
				{
					free = value;

					OnPropertyChanged(nameof(Free));
				}
			}
		}
		public string Remarks
		{
			get { return remarks; }
			set
			{
				if (value != remarks)
				{
					remarks = value;

					OnPropertyChanged(nameof(Remarks));
				}
			}
		}
		public string OrderRemarks
		{
			get { return orderRemarks; }
			set
			{
				if (value != orderRemarks)
				{
					orderRemarks = value;

					OnPropertyChanged(nameof(OrderRemarks));
				}
			}
		}
		public bool EnableSchemeEdit
		{
			get { return enableSchemeEdit; }
			set
			{
				if (value != enableSchemeEdit)
				{
					enableSchemeEdit = value;
					OnPropertyChanged(nameof(EnableSchemeEdit));
				}
			}
		}
		public double Scheme
		{
			get { return scheme; }
			set
			{
				if (value != scheme)
				{
					scheme = value;

					OnPropertyChanged(nameof(Scheme));
				}
			}
		}
		public bool EnableSchemePEdit
		{
			get { return enableSchemePEdit; }
			set
			{
				if (value != enableSchemePEdit)
				{
					enableSchemePEdit = value;

					OnPropertyChanged(nameof(EnableSchemePEdit));
				}
			}
		}
		/// <summary>
		/// Worked out afresh on every read from the logged-in user's kind, case-insensitively. It
		/// has no setter and raises no notification, so bindings see it only when first read.
		/// </summary>
		public bool SchemeVisible
		{
			get
			{
				if (CRMApp.User.UserKind.Equals("Salesman", StringComparison.OrdinalIgnoreCase) || CRMApp.User.UserKind.Equals("Distributor", StringComparison.OrdinalIgnoreCase))
					return true;
				return false;
			}
		}

		public double ProductAmount
		{
			get { return productAmount; }
			set
			{
				if (value != productAmount)
				{
					productAmount = value;

					OnPropertyChanged("productAmount");
				}
			}
		}

		/// <summary>
		/// Worked out on each read: the sum of Quantity × PTR over the order lines, with a missing
		/// PTR counting as 0. It is 0 when there are no lines or prices are hidden. For example,
		/// lines of 3 × 10 and 2 × (no PTR) give 30. Nothing raises TotalOrder by itself, so code
		/// that changes the lines must raise it, as the draft load and the "QtyChanged" signal do.
		/// </summary>
		public double TotalOrder
		{
			get
			{
				var total = 0.0;
				if (OrderItems != null && OrderItems.Count > 0)
				{
					if (CRMApp.ShowPrices)
					{
						foreach (var item in OrderItems)
						{
							total += item.Quantity * (item.PTR ?? 0);
						}
					}
				}
				return total;
			}
		}
		/// <summary>
		/// Created on first read and reused after that. The other commands in this class follow the
		/// same pattern.
		/// </summary>
		public Command UnfocusedCommand { get { return unfocusedCommand ?? (unfocusedCommand = new Command(async (o) => await ExecuteUnfocusedCommand(o))); } }

		/// <summary>
		/// The parameter names the field that lost focus. Only "Quantity" does anything: it splits
		/// the entered figure into paid and free units by the selected product's scheme.
		/// </summary>
		protected async Task ExecuteUnfocusedCommand(object o)
		{
			// The rest runs after a 10 ms delay rather than inside the call that raised the
			// command.
			await Task.Delay(10);

			if (!(o is string))
				return;

			var name = o as string;
			if (name == null)
				return;

			if (name.Equals("Quantity", StringComparison.OrdinalIgnoreCase))
			{
				if (Quantity > 0 && SelectedProduct != null && !string.IsNullOrEmpty(SelectedProduct.ApplicableScheme))
				{
					// With scheme editing off, free units come only from the scheme, so the
					// earlier figure is cleared before it is worked out again.
					if (EnableSchemeEdit == false)
						Free = 0;
					var qty = Quantity;
					var free = 0.0;
					try
					{
						// Only the first comma-separated scheme is applied, and it must have the
						// form "buy+free", for example "10+2". If either part fails to parse, no free
						// units are worked out and Quantity keeps what was entered.
						var sch = SelectedProduct.ApplicableScheme.Split(',')[0].Split('+');
						if (sch.Length > 1)
						{
							double onQty = 0d;
							double freeQty = 0d;
							if (double.TryParse(sch[0], out onQty) && double.TryParse(sch[1], out freeQty))
							{
								// The entered quantity is an exact multiple of the buy part, so
								// all of it is paid and free units are added. With 10+2, an entry
								// of 20 keeps 20 and gets 4 free.
								if ((qty / onQty) == Math.Floor(qty / onQty))
								{
									free = (qty / onQty) * freeQty;
								}
								else if ((qty / (onQty + freeQty)) == Math.Floor(qty / (onQty + freeQty)))
								{
									// The entry is an exact multiple of a whole buy+free bundle,
									// so it is read as already including the free units. With
									// 10+2, an entry of 24 becomes 20 paid and 4 free.
									qty = onQty * Math.Floor(qty / (onQty + freeQty));
									free = Quantity - qty;
								}
								else if ((qty / (onQty + freeQty)) >= 1)
								{
									// At least one full bundle, with a remainder. Free units are
									// counted for the complete bundles and taken off the entry.
									// With 10+2, an entry of 25 gives 4 free and 21 paid.
									free = Math.Floor(qty / (onQty + freeQty)) * freeQty;

									if ((qty / (onQty + freeQty)) > Math.Floor(qty / (onQty + freeQty)))
										qty = qty - free;
								}
								else if ((qty / (onQty)) >= 1)
								{
									// Less than one bundle but at least one buy lot. With 10+2, an
									// entry of 11 gives 2 free and leaves 9 as the quantity.
									free = Math.Floor((qty / onQty)) * freeQty;

									if ((qty / (onQty)) > Math.Floor((qty / onQty)))
									{
										qty = qty - free;
									}
								}
							}
						}
					}
					catch (Exception)
					{
					}
					// Setting Quantity here goes through its setter, which recomputes
					// ProductAmount from the adjusted quantity. When the scheme gives no free
					// units, a free figure the user entered with scheme editing on stays.
					Quantity = qty;
					if (free > 0 || EnableSchemeEdit == false)
						Free = free;
				}
			}
		}

		public List<string> DeliveryOptions { get { return deliveryOptions; } set { if (value != deliveryOptions) { deliveryOptions = value; OnPropertyChanged(nameof(DeliveryOptions)); } } }
		public string DeliveryOption { get { return deliveryOption; } set { if (value != deliveryOption) { deliveryOption = value; OnPropertyChanged(nameof(DeliveryOption)); } } }

		/// <summary>
		/// Switching the filter on shows the company list, which hides the product list and
		/// details, loads companies and focuses the company entry. Switching it off shows order
		/// details and focuses the product entry. Both branches run on the main thread because they
		/// change focus.
		/// </summary>
		public bool CompanyFilterEnabled
		{
			get { return companyFilterEnabled; }
			set
			{
				if (value != companyFilterEnabled)
				{
					companyFilterEnabled = value;

					OnPropertyChanged(nameof(CompanyFilterEnabled));

					if (companyFilterEnabled == true)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							CompanyListVisible = true;

							await Companies.LoadMoreAsync();
							page.Company.Focus();
						});
					}
					else
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							OrderDetailsVisible = true;
							page.Product.Focus();
						});

					}
				}
			}
		}

		public bool CompanionsVisible
		{
			get { return companionsVisible; }
			set
			{
				if (value != companionsVisible)
				{
					companionsVisible = value;

					OnPropertyChanged(nameof(CompanionsVisible));
				}
			}
		}
		public bool ProductsVisible
		{
			get { return productsVisible; }
			set
			{
				if (value != productsVisible)
				{
					productsVisible = value;

					OnPropertyChanged(nameof(ProductsVisible));
				}
			}
		}

		/// <summary>
		/// Writes the other two flags' backing fields to the opposite value without going through
		/// their setters. True leaves only the company list showing. False shows the product list
		/// and order details together. All three are raised so bindings stay in step.
		/// </summary>
		public bool CompanyListVisible
		{
			get { return companyListVisible; }
			set
			{
				if (value != companyListVisible)
				{
					companyListVisible = value;
					productListVisible = !value;
					orderDetailsVisible = !value;

					OnPropertyChanged(nameof(OrderDetailsVisible));
					OnPropertyChanged(nameof(ProductListVisible));
					OnPropertyChanged(nameof(CompanyListVisible));
				}
			}
		}

		/// <summary>
		/// Same pattern as CompanyListVisible. True shows only the product list, and false shows
		/// the details and the company list.
		/// </summary>
		public bool ProductListVisible
		{
			get { return productListVisible; }
			set
			{
				if (value != productListVisible)
				{
					productListVisible = value;
					orderDetailsVisible = !value;
					companyListVisible = !value;

					OnPropertyChanged(nameof(OrderDetailsVisible));
					OnPropertyChanged(nameof(CompanyListVisible));
					OnPropertyChanged(nameof(ProductListVisible));
				}
			}
		}
		/// <summary>
		/// Only true clears the two list flags. Setting false hides the details alone and leaves
		/// the lists as they were. All three notifications are raised either way.
		/// </summary>
		public bool OrderDetailsVisible
		{
			get { return orderDetailsVisible; }
			set
			{
				if (value != orderDetailsVisible)
				{
					if (value == true)
					{
						companyListVisible = !value;
						productListVisible = !value;
					}

					orderDetailsVisible = value;

					OnPropertyChanged(nameof(CompanyListVisible));
					OnPropertyChanged(nameof(ProductListVisible));
					OnPropertyChanged(nameof(OrderDetailsVisible));
				}
			}
		}


		/// <summary>
		/// CompanionDetailImage depends on this flag, so it is raised here as well.
		/// </summary>
		public bool CompanionDetailVisible
		{
			get { return companionDetailVisible; }
			set
			{
				if (value != companionDetailVisible)
				{
					companionDetailVisible = value;

					OnPropertyChanged(nameof(CompanionDetailVisible));
					OnPropertyChanged(nameof(CompanionDetailImage));
				}
			}
		}
		public string CompanionDetailImage
		{
			get
			{
				if (CompanionDetailVisible)
					return "Up.png";
				else
					return "Down.png";
			}
		}


		public Command ToggleDetailCommand { get { return toggleDetailCommand ?? (toggleDetailCommand = new Command(async (o) => await ExecuteToggleDetailCommand(o))); } }

		/// <summary>
		/// Flips the companion detail section, which also swaps its arrow image.
		/// </summary>
		protected async Task ExecuteToggleDetailCommand(object o)
		{
			await Task.Delay(10);

			CompanionDetailVisible = !CompanionDetailVisible;
		}


		string searchCompanion = "";
		/// <summary>
		/// Every edit stops and restarts loadCompanionsTimer, so its wait counts from the latest
		/// change.
		/// </summary>
		public string SearchCompanion
		{
			get { return searchCompanion; }
			set
			{
				if (value != searchCompanion)
				{
					searchCompanion = value;

					OnPropertyChanged(nameof(SearchCompanion));

					loadCompanionsTimer.Stop();
					loadCompanionsTimer.Start();
				}
			}
		}

		public string SearchCompany
		{
			get { return searchCompany; }
			set
			{
				if (value != searchCompany)
				{
					searchCompany = value;

					OnPropertyChanged(nameof(SearchCompany));

					loadCompaniesTimer.Stop();
					loadCompaniesTimer.Start();
				}
			}
		}

		/// <summary>
		/// The product timer restarts only for non-empty text. Clearing the box stops any pending
		/// load and, on the main thread, goes back to the order details pane.
		/// </summary>
		public string SearchProduct
		{
			get { return searchProduct; }
			set
			{
				if (value != searchProduct)
				{
					searchProduct = value;

					OnPropertyChanged(nameof(SearchProduct));

					loadProductsTimer.Stop();
					if (!string.IsNullOrEmpty(searchProduct))
					{
						loadProductsTimer.Start();
					}

					Device.BeginInvokeOnMainThread(() =>
					{
						if (string.IsNullOrEmpty(searchProduct))
						{
							OrderDetailsVisible = true;
						}
					});
				}
			}
		}

		public Companion SelectedCompanion
		{
			get { return selectedCompanion; }
			set
			{
				if (value != selectedCompanion)
				{
					// Cleared first so that anything other than a Retailer with a supplier UserId
					// falls back to CRMApp.db. SelectedOrderItem checks for this null.
					db = null;
					selectedCompanion = value;
					// A Retailer's products and stock go to a database file of the supplier's own, named after
					// its UserId; it is open before they download. Everyone else uses the shared CRMApp.db.
					if (value != null && !string.IsNullOrEmpty(value.UserId) && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
						db = new DatabaseContext(DependencyService.Resolve<IFileSystem>().GetFilePath(string.Format("{0}.db", value.UserId)));

					OnPropertyChanged(nameof(SelectedCompanion));

					// Defaults that stay in force when the companion is null. The user's and
					// companion's settings below override them only when a companion is set.
					CRMApp.ShowClosing = false;
					CRMApp.ShowPrices = true;
					CRMApp.ShowScheme = true;

					CRMApp.EnableSchemeEdit = false;
					CRMApp.EnableSchemePEdit = false;
					CRMApp.EnableHalfScheme = false;

					EnableSchemeEdit = false;
					EnableSchemePEdit = false;

					try
					{
						if (selectedCompanion != null)
						{
							// Closing stock shows when the user's ShowClosing count is positive or
							// ShowStock is true.
							CRMApp.ShowClosing = CRMApp.User.ShowClosing > 0 && CRMApp.User.ShowClosing != null ? true : false;
							if (CRMApp.User.ShowStock != null)
							{
								CRMApp.ShowClosing |= (CRMApp.User.ShowStock ?? false);
							}
							CRMApp.ShowScheme = CRMApp.User.DoNotShowScheme == true ? false : true;

							CRMApp.EnableSchemeEdit = CRMApp.User.EnableSchemeEdit == true ? true : false;
							CRMApp.EnableSchemePEdit = CRMApp.User.EnableSchemePEdit == true ? true : false;
							CRMApp.EnableHalfScheme = CRMApp.User.ShowHalfScheme == true ? true : false;
							// For a Retailer, or a user with no kind, the companion's own display
							// and scheme settings replace the user's. EnableSchemePEdit is the one
							// flag still taken from the user.
							if (CRMApp.User.UserKind == null || CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
							{
								CRMApp.ShowClosing = selectedCompanion.ShowClosing == true ? true : false;
								CRMApp.ShowPrices = selectedCompanion.DoNotShowPrice == true ? false : true;
								CRMApp.ShowScheme = selectedCompanion.DoNotShowScheme == true ? false : true;

								CRMApp.EnableSchemeEdit = selectedCompanion.EnableSchemeEdit == true ? true : false;
								CRMApp.EnableSchemePEdit = CRMApp.User.EnableSchemePEdit == true ? true : false;
								CRMApp.EnableHalfScheme = selectedCompanion.ShowHalfScheme == true ? true : false;
							}
							// Copied to the view model only after the CRMApp flags reach their
							// final values, so the bound edit switches match them.
							EnableSchemeEdit = CRMApp.EnableSchemeEdit;
							EnableSchemePEdit = CRMApp.EnableSchemePEdit;

							// Only for a user with no kind. A background task fetches the
							// cross-reference, outstanding and bill-wise outstanding for the
							// supplier. The first entry of each is shown in an alert on the main
							// thread, the pending amount goes to PayableAmount, and failures are
							// only logged.
							if (CRMApp.User.UserKind == null)
							{
								Task.Factory.StartNew(async () =>
								{
									try
									{
										var code = selectedCompanion.Code;
										var supplierId = selectedCompanion.UserId;

										Companion crossReference = null;
										var references = await CompanionApi.MyCompanions(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", supplierId);
										if (references != null && references.Any())
										{
											crossReference = references.FirstOrDefault();
										}
										if (crossReference != null)
										{
											Device.BeginInvokeOnMainThread(() =>
											{
												page.DisplayAlert("Info", $"Companion: {crossReference.NameAndCode}  LimitDays: {crossReference.LimitDays}  LimitAmount: {crossReference.LimitAmount}  LimitGraceDays: {crossReference.LimitGraceDays}", "Ok");
											});
										}

										Outstanding outstanding = null;
										var outstandings = await CompanionApi.Outstanding(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", supplierId);
										if (outstandings != null && outstandings.Any())
										{
											outstanding = outstandings.FirstOrDefault();
										}
										if (outstanding != null)
										{
											Device.BeginInvokeOnMainThread(() =>
											{
												page.DisplayAlert("Info", $"Pending: {outstanding.PendingAmount}", "Ok");

												PayableAmount = outstanding.PendingAmount ?? 0;
											});
										}
										Outstanding outstandingBillwise = null;
										var outstandingsBillwise = await CompanionApi.OutstandingBillWise(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, "", supplierId);
										if (outstandingsBillwise != null && outstandingsBillwise.Any())
										{
											outstandingBillwise = outstandingsBillwise.FirstOrDefault();
										}
										if (outstandingBillwise != null)
										{
											Device.BeginInvokeOnMainThread(() =>
											{
												page.DisplayAlert("Info", $"#: {outstandingBillwise.DocumentNumber}  Date: {outstandingBillwise.DocumentDate}  Pending: {outstandingBillwise.PendingAmount}", "Ok");
											});
										}
									}
									catch (Exception ex)
									{
										Debug.WriteLine("Error loading order card: " + ex.Message);
									}
								});
							}
						}
					}
					catch (Exception ex)
					{
						Debug.WriteLine("Error loading order card: " + ex.Message);
					}

					// Runs on the main thread. For a Retailer, the supplier is the companion's
					// UserId and the buyer is the user's own workspace. For other kinds, the
					// supplier is the workspace and the buyer is the companion's code. Matching
					// drafts are added to the order lines, and the Preview toolbar item is added
					// once. Products are then reloaded, and for Distributors and Salesmen the
					// first outstanding's pending amount becomes the companion's Receivable.
					Device.BeginInvokeOnMainThread(async () =>
					{
						try
						{
							if (SelectedCompanion != null)
							{
								string supplierCode = SelectedCompanion.UserId;
								if (!CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
									supplierCode = CRMApp.User.Workspace;
								string buyerCode = CRMApp.User.Workspace;
								if (!CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
									buyerCode = SelectedCompanion.Code;

								var orders = await CRMApp.db.Orders.QueryAsync(x => x.IsDraft == true && x.SupplierId == supplierCode && x.BuyerId == buyerCode);
								if (orders != null && orders.Count() > 0)
								{
									var items = orders.Select(x => x.ToOrderModel());
									OrderItems.AddRange(items);
									if (!page.ToolbarItems.Contains(page.Preview))
										page.ToolbarItems.Add(page.Preview);
									// TotalOrder is computed on read, so it has to be raised after
									// the draft lines are added.
									OnPropertyChanged(nameof(TotalOrder));
								}

								Products.Clear();
								ProductsUnfiltered.Clear();

								await Products.LoadMoreAsync();

								if (CRMApp.User.UserKind.Equals("Distributor", StringComparison.OrdinalIgnoreCase) || CRMApp.User.UserKind.Equals("Salesman", StringComparison.OrdinalIgnoreCase))
								{
									var outstandings = await CompanionApi.Outstanding(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, SelectedCompanion.CompanionCode, "");
									if (outstandings != null && outstandings.Count() > 0)
									{
										var o = outstandings.FirstOrDefault();
										selectedCompanion.Receivable = o.PendingAmount;
										// Raised again so bindings on the companion pick up the
										// new Receivable.
										OnPropertyChanged(nameof(SelectedCompanion));
									}
								}
							}
						}
						catch (Exception ex)
						{

						}
					});

					// Any earlier token source is disposed before a new one replaces it. The
					// background task's finally block disposes it again and sets the field to null
					// once the load ends.
					try
					{
						if (source != null)
							source.Dispose();
					}
					catch (Exception ex)
					{
						Debug.WriteLine("Error loading order card: " + ex.Message);
					}

					source = new CancellationTokenSource();

					new TaskFactory(source.Token).StartNew(async () =>
					{
						try
						{
							// The in-process sets are emptied before each load so that the product
							// and stock loads start from empty sets.
							ProductsInProcess.Clear();
							await LoadProducts(false);
							StocksInProcess.Clear();
							await UpdateStocks();
						}
						catch (Exception ex)
						{
							Debug.WriteLine("Error loading order card: " + ex.Message);
						}
						finally
						{
							if (source != null)
							{
								source.Dispose();
								source = null;
							}
						}
					});
				}
			}
		}

		public double PayableAmount { get { return payableAmount; } set { if (value != payableAmount) { payableAmount = value; OnPropertyChanged(nameof(PayableAmount)); } } }
		public long LimitDays { get { return limitDays; } set { if (value != limitDays) { limitDays = value; OnPropertyChanged(nameof(LimitDays)); } } }
		/// <summary>
		/// Products are cleared only when the company really changes. The search text is always
		/// reset to the company name, or to empty, by writing the backing field, so
		/// loadCompaniesTimer is not restarted. SearchCompany is raised even when the value did not
		/// change.
		/// </summary>
		public Product SelectedCompany
		{
			get { return selectedCompany; }
			set
			{
				if (value != selectedCompany)
				{
					selectedCompany = value;
					Products.Clear();

					OnPropertyChanged(nameof(SelectedCompany));
				}

				if (selectedCompany != null)
					searchCompany = selectedCompany.CompanyName;
				else
					searchCompany = string.Empty;

				OnPropertyChanged(nameof(SearchCompany));
			}
		}
		/// <summary>
		/// Writes searchProduct directly rather than through SearchProduct, so picking a product
		/// neither restarts the product timer nor switches back to order details.
		/// </summary>
		public Product SelectedProduct
		{
			get { return selectedProduct; }
			set
			{
				if (value != selectedProduct)
				{
					selectedProduct = value;

					OnPropertyChanged(nameof(SelectedProduct));
				}

				if (selectedProduct != null)
					searchProduct = selectedProduct.ProductName;
				else
					searchProduct = string.Empty;

				OnPropertyChanged(nameof(SearchProduct));
			}
		}
		/// <summary>
		/// There is no equality check, so selecting the same line again reloads it. The work runs
		/// on the main thread with supressEvent set, so the text changes it makes don't open the
		/// product or company lists through FocusSenseCommand.
		/// </summary>
		public OrderItem SelectedOrderItem
		{
			get { return selectedOrderItem; }
			set
			{
				selectedOrderItem = value;

				OnPropertyChanged(nameof(SelectedOrderItem));

				if (selectedOrderItem != null)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						supressEvent = true;

						SearchProduct = selectedOrderItem.ProductName;

						Product item = null;
						IEnumerable<Repositories.Product> products = null;

						// The product is looked up by supplier UserId and product code in the
						// per-supplier database when one is open, and in CRMApp.db otherwise. If
						// that finds nothing, it is fetched from the server by name when no
						// unfiltered products are loaded, and taken from ProductsUnfiltered by
						// code when they are.
						if (db == null)
						{
							products = await CRMApp.db.Products.GetAsync(x => x.UserId == SelectedCompanion.UserId && x.ProductCode == selectedOrderItem.ProductCode);
						}
						else
						{
							products =  await db.Products.GetAsync(x => x.UserId == SelectedCompanion.UserId && x.ProductCode == selectedOrderItem.ProductCode);
						}

						if (products != null && products.Any())
						{
							item =
							products.Select(x => x.ToProductModel()).FirstOrDefault();
						}
						else if (ProductsUnfiltered == null || ProductsUnfiltered.Count == 0)
						{
							var serverProducts = await ProductApi.Products(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password, selectedCompanion.UserId, "", "", selectedOrderItem.ProductName);
							if (serverProducts != null)
							{
								item =
								serverProducts.FirstOrDefault();
							}
						}
						else
						{
							item =
							ProductsUnfiltered.Where(x => x.ProductCode == selectedOrderItem.ProductCode).FirstOrDefault();
						}

						if (item != null)
							SelectedProduct = item;

						// Assigned after SelectedProduct so the Quantity setter works out the
						// amount with that product's PTR. Missing free, scheme and remarks values
						// become 0 or empty.
						Quantity = selectedOrderItem.Quantity;
						Free = selectedOrderItem.FreeQuantity ?? 0;
						Scheme = selectedOrderItem.SchemePercentage ?? 0;
						Remarks = selectedOrderItem.Remarks ?? string.Empty;

						page.Quantity.Focus();

						supressEvent = false;
					});
				}
			}
		}

		/// <summary>
		/// Stored through BindableObject.GetValue and SetValue. Change notification therefore comes
		/// from the bindable property system rather than from an OnPropertyChanged call. The two
		/// loading flags below work the same way.
		/// </summary>
		public bool IsBusy
		{
			get { return (bool)GetValue(IsBusyProperty); }
			set { SetValue(IsBusyProperty, value); }
		}

		public bool IsLoadingProducts
		{
			get { return (bool)GetValue(IsLoadingProductsProperty); }
			set { SetValue(IsLoadingProductsProperty, value); }
		}

		public bool IsLoadingCompanions
		{
			get { return (bool)GetValue(IsLoadingCompanionsProperty); }
			set { SetValue(IsLoadingCompanionsProperty, value); }
		}

		public Command FocusSenseCommand { get { return focusSenseCommand ?? (focusSenseCommand = new Command(async (o) => await ExecuteFocusSenseCommand(o))); } }


		/// <summary>
		/// The parameter is a status string. "QtyChanged" refreshes TotalOrder.
		/// "ProductTextChanged" and "CompanyTextChanged" open their list only when that entry has
		/// focus and holds text, events are not suppressed, and the list isn't already showing.
		/// </summary>
		protected async Task ExecuteFocusSenseCommand(object o)
		{
			await Task.Delay(10);

			if (o is string)
			{
				var status = o as string;

				if (status != null && status.Equals("QtyChanged", StringComparison.OrdinalIgnoreCase))
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						OnPropertyChanged(nameof(TotalOrder));
					});
				}

				if (status != null && supressEvent == false && ProductListVisible == false)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						if (status.Equals("ProductTextChanged", StringComparison.OrdinalIgnoreCase) && page.Product.IsFocused && !string.IsNullOrEmpty(SearchProduct))
						{
							ProductListVisible = true;
						}
					});
				}

				if (status != null && supressEvent == false && CompanyListVisible == false)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						if (status.Equals("CompanyTextChanged", StringComparison.OrdinalIgnoreCase) && page.Company.IsFocused && !string.IsNullOrEmpty(SearchCompany))
						{
							CompanyListVisible = true;
						}
					});
				}
			}
		}

		public Command ItemTapCommand { get { return itemTapCommand ?? (itemTapCommand = new Command(async (o) => await ExecuteItemTapCommand(o))); } }

		/// <summary>
		/// Acts on the tapped item by type. A Companion is selected and the view moves from
		/// companions to products. A Product tapped while the product list shows becomes the
		/// selected product. A Product tapped while the company list shows becomes the selected
		/// company and brings up the product list. The two Product checks run in turn, but a
		/// product tap shows order details, which hides the company list, so only one of them acts.
		/// </summary>
		protected async Task ExecuteItemTapCommand(object o)
		{
			await Task.Delay(10);

			if (o is Companion)
			{
				var companion = o as Companion;
				if (companion != null)
				{
					SelectedCompanion = companion;
					CompanionsVisible = false;
					ProductsVisible = true;

					Device.BeginInvokeOnMainThread(() =>
					{
						page.Product.Focus();
					});
				}
			}

			if (o is Product && ProductListVisible)
			{
				var product = o as Product;
				if (product != null)
				{
					SelectedProduct = product;
					OrderDetailsVisible = true;

					Device.BeginInvokeOnMainThread(() =>
					{
						page.Quantity.Focus();
					});
				}
			}

			if (o is Product && CompanyListVisible)
			{
				var company = o as Product;
				if (company != null)
				{
					SelectedCompany = company;
					ProductListVisible = true;

					Device.BeginInvokeOnMainThread(async () =>
					{
						page.Product.Focus();

						// cleanSearch is set under lockProduct before the product load starts.
						lock (lockProduct)
						{
							cleanSearch = true;
						}

						await Products.LoadMoreAsync();
					});
				}
			}
		}

		public Command AvailibilityTapCommand { get { return availibilityTapCommand ?? (availibilityTapCommand = new Command(async (o) => await ExecuteAvailibilityTapCommand(o))); } }

		/// <summary>
		/// Acts only for Retailers. It returns without doing anything for non-products or when no
		/// user is logged in.
		/// </summary>
		protected async Task ExecuteAvailibilityTapCommand(object item)
		{
			var product = item as Product;
			if (product == null)
				return;

			if (CRMApp.User == null)
				return;

			if (CRMApp.User != null && CRMApp.User.UserKind != null && CRMApp.User.UserKind.Equals("Retailer", StringComparison.OrdinalIgnoreCase))
			{
				var tcs = new TaskCompletionSource<bool>();
				// The popup is handed the TaskCompletionSource, and this method stays suspended
				// until the popup sets its result.
				await page.Navigation.PushPopupAsync(new OrderProduct(product, tcs));

				// A true result means an order was placed. The draft list is then shown and
				// refreshed, and the availability search gets focus back.
				if (await tcs.Task)
				{
					Device.BeginInvokeOnMainThread(async () =>
					{
						DraftOrderVisible = true;
						await DraftOrders.ReplaceAsync();

						if (page.AvailabilitySearch != null)
						{
							page.AvailabilitySearch.Focus();
						}
					});
				}
			}
		}

		/// <summary>
		/// Built once, on first access, like the other commands.
		/// </summary>
		public Command UpdateOrderCommand { get { return updateOrderCommand ?? (updateOrderCommand = new Command(async (o) => await ExecuteUpdateOrderCommand(o))); } }
	}
}
