/*
 * Two save paths for the order screen write order items into the local Orders table and then push
 * every placed, unsynced row to the server through OrderApi.UpdateOrder. Both give new rows a Ref
 * one above the largest stored Ref, mark them unsynced, and store them as drafts or placed orders
 * according to isDraft. After the upload, each returned row is matched back to the local row by
 * UniqueId and stamped with its server order number and sync time. Any exception is shown in an
 * alert and turned into a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CRM.Extensions;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Models;
using CRM.Repositories;
using CRM.Services.Api;
using CRM.Services.Database;
using Xamarin.Forms;

namespace CRM.ViewModels
{
    public partial class FreshOrderViewModel : BindableObject, IBackButtonSense
    {
        /// <summary>
        /// The preview's Save (false) and Draft (true): the order on screen is stored and the
        /// placed orders not yet sent are uploaded.
        /// </summary>
        public Task<bool> SaveNSync(bool isDraft) => PlaceOrder(isDraft);

        /// <summary>
        /// PlaceAllOrders: every draft order is stored and the placed orders are uploaded.
        /// </summary>
        public Task<bool> SaveAllNSync(bool isDraft) => AddOrder(isDraft);

        /// <summary>
        /// Each draft order in DraftOrders gets its own Ref, shared by all of its items; with
        /// isDraft true the new rows stay local, but older placed rows are still uploaded.
        /// </summary>
        public async Task<bool> AddOrder(bool isDraft)
        {
            try
            {
                
                long nextRef = 1;

                foreach (var order in DraftOrders)
                {
                    // MAX(Ref) is read again for each order, so it sees the rows just inserted for
                    // the previous order: with a stored maximum of 7 the first order gets 8 and
                    // the next gets 9.
                    var maxRef = await CRMApp.db.Orders.ExecuteScalarAsync<long?>("SELECT MAX(Ref) FROM Orders");
                    if (maxRef != null)
                        nextRef = (long)maxRef + 1;

                    foreach (var item in order.OrderItems)
                    {
                        item.OrderDate = DateTime.Today;
                        item.Ref = nextRef;
                        item.IsDraft = isDraft;
                        item.Sync = false;
                       
                        // Each item becomes a separate row, so one order is a group of rows
                        // sharing the same Ref.
                        var catalogueEntity = UtilExtentions.ToOrderEntity(item);
                        await CRMApp.db.Orders.AddAsync(catalogueEntity);
                    }
                }

                // The upload takes every placed, unsynced row in the table, not just those added
                // above, so rows left over from an earlier failed upload are retried here.
                var orders =
                    await CRMApp.db.Orders.QueryAsync(x => x.IsDraft == false && x.Sync == false);

                if (orders != null && orders.Any())
                {
                    var ordersmodel = orders.Select(x => x.ToOrderModel()).ToList();

                    var result = await OrderApi.UpdateOrder(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
                        CRMApp.User.UserKind, ordersmodel);

                    // A null or empty result leaves the rows unsynced for a later call.
                    if (result != null && result.Count>0)
                    {
                        foreach (var item in result)
                        {
                            // The server reply is tied to the local row through UniqueId; a result
                            // with no matching row is skipped.
                            var order = (await CRMApp.db.Orders.QueryAsync(x => x.UniqueId == item.UniqueId))
                                .FirstOrDefault();
                            if (order != null)
                            {
                                order.OrderNumber = item.OrderNumber;
                                order.Sync = true;
                                order.SyncOn = DateTime.Now;
                                await CRMApp.db.Orders.UpdateAsync(order);
                            }
                        }
                        // Several rows can share one server order number, so the numbers are
                        // de-duplicated before they are listed in the alert.
                        var merged_string = result.Select(x => x.OrderNumber).Distinct();
                        var list = new List<string>();
                        if (merged_string != null)
                        {
                            foreach (var i in merged_string)
                                list.Add(i);
                        }
                        await page.DisplayAlert("Orders", "Order Placed Successfully:\r\n" + string.Join(", ", list.ToList()), "Ok");
                    }
                    else
                    {
                        await page.DisplayAlert("Orders", $"Order Queued Successfully:\r\n", "Ok");
                    }
                }
                // Also reached when there was nothing to upload, so true means the local save
                // finished, not that anything was sent.
                return true;
            }
            catch (Exception ex)
            {
                // Rows inserted before the failure stay in the table unsynced.
                await page.DisplayAlert("Unable to Place Order!", ex.Message, "Ok");
                return false;
               
            }
        }

        /// <summary>
        /// All items on screen share one Ref, and the order-level remarks and delivery option are
        /// copied onto each item before it is stored.
        /// </summary>
        public async Task<bool> PlaceOrder(bool isDraft)
        {
            try
            {
                long nextRef = 1;

                var maxRef = await CRMApp.db.Orders.ExecuteScalarAsync<long?>("SELECT MAX(Ref) FROM Orders");
                if (maxRef != null)
                    nextRef = (long)maxRef + 1;

                foreach (var item in OrderItems)
                {
                    item.OrderDate = DateTime.Today;
                    item.Ref = nextRef;
                    item.IsDraft = isDraft;
                    item.Sync = false;

                    // An empty string is needed here because EndsWith below would throw on a null
                    // item remark.
                    if (item.Remarks == null && OrderRemarks != null)
                        item.Remarks = string.Empty;

                    // Blank order remarks are ignored, and an item whose remarks already end with
                    // the order remarks is left as is; otherwise "no ice" with order remarks
                    // "urgent" becomes "no ice (urgent)", and an empty item remark becomes just
                    // "urgent".
                    if (OrderRemarks != null && !item.Remarks.EndsWith(OrderRemarks) && !string.IsNullOrEmpty(OrderRemarks.Trim()))
                    {
                        if (!string.IsNullOrEmpty(item.Remarks))
                        {
                            item.Remarks += " (";
                            item.Remarks += OrderRemarks.Trim();
                            item.Remarks += ")";
                        }
                        else
                        {
                            item.Remarks = OrderRemarks.Trim();
                        }
                    }

                    item.DeliveryOption = DeliveryOption;

                    var orderEntity = UtilExtentions.ToOrderEntity(item);
                    await CRMApp.db.Orders.AddAsync(orderEntity);
                }

                // As in AddOrder, every placed, unsynced row is uploaded, including ones from
                // earlier calls.
                var orders =
                    await CRMApp.db.Orders.QueryAsync(x => x.IsDraft == false && x.Sync == false);

                if (orders != null && orders.Any())
                {
                    var ordersmodel = orders.Select(x => x.ToOrderModel()).ToList();

                    var result = await OrderApi.UpdateOrder(CRMApp.User.Workspace, CRMApp.User.Username, CRMApp.User.Password,
                        CRMApp.User.UserKind, ordersmodel);

                    if (result != null && result.Count > 0)
                    {
                        foreach (var item in result)
                        {
                            var order = (await CRMApp.db.Orders.QueryAsync(x => x.UniqueId == item.UniqueId))
                                .FirstOrDefault();
                            if (order != null)
                            {
                                order.OrderNumber = item.OrderNumber;
                                order.Sync = true;
                                order.SyncOn = DateTime.Now;
                                await CRMApp.db.Orders.UpdateAsync(order);
                            }
                        }
                        var orderNumbers = result.Select(x => x.OrderNumber).Distinct();
                        var list = new List<string>();
                        if (orderNumbers != null)
                        {
                            foreach (var number in orderNumbers)
                                list.Add(number);
                        }
                        // Unlike AddOrder, an empty server result shows no alert and still returns
                        // true.
                        await page.DisplayAlert("Orders", "Order Placed Successfully:\r\n" + string.Join(", ", list.ToList()), "Ok");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                await page.DisplayAlert("Unable to Place Order!", ex.Message, "Ok");
                return false;
            }
        }
    }
}
