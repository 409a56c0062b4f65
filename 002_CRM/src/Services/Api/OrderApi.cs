/*
 * Wraps the order actions of a remote HTTP service in static async methods, one per action, each
 * returning the decoded payload or throwing. Every method follows the same path: it creates a
 * fresh ApiClient, adds the workspace and user name plus the password run through
 * Utils.getHashSha256, and adds its own query values. It then resolves a base address through
 * ApiCommon.GetUrl with a fallback constant, appends the shared path segment, and issues a GET or
 * POST naming the action. A successful result yields its Data; otherwise an Exception carrying the
 * response content or error text is thrown. The four constants are the only state shared between
 * calls.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CRM.Services.Api
{
    /// <summary>
    /// Static and stateless: each method builds its own client, so concurrent calls never see each
    /// other's query parameters.
    /// </summary>
    public static class OrderApi
    {
        /// <summary>
        /// Fallback base used when ApiCommon.GetUrl returns null or an empty string; it ends with a
        /// slash, so appending suffix yields a well-formed path.
        /// </summary>
        private const string defaultUrl = "http://api.backend.example/";
        /// <summary>
        /// Passed as the second argument to ApiCommon.GetUrl together with key; no method here uses
        /// it directly as a base, and what GetUrl does with it is decided there.
        /// </summary>
        private const string lbUrl = "http://balancer.backend.example:9000/";
        /// <summary>
        /// Lookup key handed to ApiCommon.GetUrl by every method, so all order calls resolve their
        /// base address the same way.
        /// </summary>
        private const string key = "app";
        /// <summary>
        /// Path segment appended to whichever base is chosen; it has no leading slash, so the base
        /// must end with one, as both constants do. A resolved base without a trailing slash would
        /// be joined to it with no separator.
        /// </summary>
        private const string suffix = "api/v2/Order";

        /// <summary>
        /// Posts orderItems as the request body to the UpdateOrder action and returns the list of
        /// UpdateEntity from the response. Unlike the GET methods it sends no paging values;
        /// UserKind is its only query value beyond the credentials.
        /// </summary>
        public static async Task<List<UpdateEntity>> UpdateOrder(string Workspace, string Username, string Password, string UserKind, List<OrderItem> orderItems)
        {
            try
            {
                // A new client per call keeps this request's query parameters apart from those of
                // any other request.
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                // The password is not sent as given: the return value of Utils.getHashSha256 goes
                // into the query. Every method in this class does the same, so the server must
                // expect that form.
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("UserKind", UserKind);
                // Two-stage fallback: the ?? covers a null from GetUrl, and the check on the next
                // line covers an empty string, which ?? lets through. For example, if GetUrl
                // returns "", the next line replaces it with defaultUrl before suffix is appended.
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                // Plain string concatenation, not URI combining: base plus suffix forms the
                // endpoint root, and the action name passed as the second argument to the client
                // call names the operation.
                url += suffix;
                // The third argument is the request body; the type argument fixes the type of
                // apiResult.Data returned on success.
                var apiResult = await client.PostAsync<List<UpdateEntity>>(url, $"UpdateOrder", orderItems);
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                // Content is preferred over Error; Error is used only when Content is null, so an
                // empty Content yields an exception with an empty message.
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                // The bare throw rethrows the caught exception with its stack trace intact.
                // Callers therefore receive either the failure raised above or whatever the client
                // or GetUrl threw.
                throw;
            }
        }

        /// <summary>
        /// Reads a page of orders for the user. Start and Limit default to 0 and 100 and are always
        /// sent, and PreferredCompanions is sent even when left as the empty default.
        /// </summary>
        public static async Task<List<Order>> Orders(string Workspace, string Username, string Password, string PreferredCompanions = "", int Start = 0, int Limit = 100)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("PreferredCompanions", PreferredCompanions);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                // Every GET in this class passes true as the final argument to GetAsync; what it
                // controls is defined by ApiClient.
                var apiResult = await client.GetAsync<List<Order>>(url, $"Orders", true);
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches the lines of one order identified by SupplierId, BuyerId and OrderNumber; no
        /// paging values are sent.
        /// </summary>
        public static async Task<List<OrderItem>> OrderItems(string Workspace, string Username, string Password, string SupplierId, string BuyerId, string OrderNumber)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("BuyerId", BuyerId);
                client.AddUrlParameter("OrderNumber", OrderNumber);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                var apiResult = await client.GetAsync<List<OrderItem>>(url, $"OrderItems", true);
                if (apiResult.Success)
                {
                    // The only method that does not return Data directly: the list goes through
                    // CRMApp.BuildImageUrls, and the caller gets that call's return value.
                    return CRMApp.BuildImageUrls<OrderItem>(apiResult.Data);
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists bounced products filtered by Term and paged by Start and Limit. The element type
        /// is OrderItem, as in OrderItems, but the list is returned without the BuildImageUrls
        /// step.
        /// </summary>
        public static async Task<List<OrderItem>> BouncedProducts(string Workspace, string Username, string Password, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                var apiResult = await client.GetAsync<List<OrderItem>>(url, $"BouncedProducts", true);
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Product history for one SupplierId, with Term, Start and Limit sent on every call,
        /// including an empty Term.
        /// </summary>
        public static async Task<List<Product>> OrderHistory(string Workspace, string Username, string Password, string SupplierId, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                var apiResult = await client.GetAsync<List<Product>>(url, $"OrderHistory", true);
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Summaries for a date range. From and To are required, and UserKind, Term, Start and
        /// Limit are added whether or not their defaults are kept.
        /// </summary>
        public static async Task<List<OrderSummary>> OrderSummary(string Workspace, string Username, string Password, DateTime From, DateTime To, string UserKind = "", string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                // DateTime values are handed to AddUrlParameter as they are; ApiClient decides how
                // they are formatted in the query and whether their Kind affects that.
                client.AddUrlParameter("From", From);
                client.AddUrlParameter("To", To);
                client.AddUrlParameter("UserKind", UserKind);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                var apiResult = await client.GetAsync<List<OrderSummary>>(url, $"OrderSummary", true);
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes the same parameter set as OrderSummary but defaults Limit to 10 instead of 100. It
        /// returns a list of TopStats, whereas OrderStats returns a single TopStats.
        /// </summary>
        public static async Task<List<TopStats>> TopStats(string Workspace, string Username, string Password, DateTime From, DateTime To, string UserKind = "", string Term = "", int Start = 0, int Limit = 10)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("From", From);
                client.AddUrlParameter("To", To);
                client.AddUrlParameter("UserKind", UserKind);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                var apiResult = await client.GetAsync<List<TopStats>>(url, $"TopStats", true);
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists orders from the RxOrders action, decoded as ZenvoVoOrder, with an optional seen
        /// filter plus Term and paging values.
        /// </summary>
        public static async Task<List<ZenvoVoOrder>> RxOrders(string Workspace, string Username, string Password, bool? IsSeen = null, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                // A null IsSeen adds no IsSeen parameter at all, rather than an empty value; true
                // or false is sent as given.
                if (IsSeen.HasValue)
                    client.AddUrlParameter("IsSeen", IsSeen);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                var apiResult = await client.GetAsync<List<ZenvoVoOrder>>(url, $"RxOrders", true);
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches the items of one order keyed by SellerId, CustId and OrderNumber. The query
        /// carries the credentials and these three keys.
        /// </summary>
        public static async Task<List<ZenvoVoOrderItem>> RxOrderItems(string Workspace, string Username, string Password, string SellerId, string CustId, string OrderNumber, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SellerId", SellerId);
                client.AddUrlParameter("CustId", CustId);
                client.AddUrlParameter("OrderNumber", OrderNumber);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                var apiResult = await client.GetAsync<List<ZenvoVoOrderItem>>(url, $"RxOrderItems", true);
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the same query as RxOrderItems but calls the RxOrderImages action and decodes a
        /// ZenvoVoOrderImage list.
        /// </summary>
        public static async Task<List<ZenvoVoOrderImage>> RxOrderImages(string Workspace, string Username, string Password, string SellerId, string CustId, string OrderNumber, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SellerId", SellerId);
                client.AddUrlParameter("CustId", CustId);
                client.AddUrlParameter("OrderNumber", OrderNumber);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                var apiResult = await client.GetAsync<List<ZenvoVoOrderImage>>(url, $"RxOrderImages", true);
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the status of one order; all input, Status included, travels as query parameters.
        /// It returns the bool from the response, so a false in a successful response is returned,
        /// not thrown.
        /// </summary>
        public static async Task<bool> UpdateRxOrderStatus(string Workspace, string Username, string Password, string SellerId, string CustId, string OrderNumber, string Status)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SellerId", SellerId);
                client.AddUrlParameter("CustId", CustId);
                client.AddUrlParameter("OrderNumber", OrderNumber);
                client.AddUrlParameter("Status", Status);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                // PostAsync is called without a body argument, unlike in UpdateOrder.
                var apiResult = await client.PostAsync<bool>(url, $"UpdateRxOrderStatus");
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Marks one order as seen or not seen. Unlike in RxOrders, IsSeen is non-nullable here and
        /// is sent on every call.
        /// </summary>
        public static async Task<bool> UpdateRxOrderSeen(string Workspace, string Username, string Password, string SellerId, string CustId, string OrderNumber, bool IsSeen)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SellerId", SellerId);
                client.AddUrlParameter("CustId", CustId);
                client.AddUrlParameter("OrderNumber", OrderNumber);
                client.AddUrlParameter("IsSeen", IsSeen);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                var apiResult = await client.PostAsync<bool>(url, $"UpdateRxOrderSeen");
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches one TopStats object for the named Feature. UserKind is sent even when left
        /// empty.
        /// </summary>
        public static async Task<TopStats> OrderStats(string Workspace, string Username, string Password, string Feature, string Term = "", int Start = 0, int Limit = 5, string UserKind = "")
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Feature", Feature);
                client.AddUrlParameter("UserKind", UserKind);
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                    url = defaultUrl;
                url += suffix;
                // The type argument is a single object, not a list, so a successful response must
                // decode as one TopStats.
                var apiResult = await client.GetAsync<TopStats>(url, $"OrderStats", true);
                if (apiResult.Success)
                {
                    return apiResult.Data;
                }
                throw new Exception(apiResult.Content ?? apiResult.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
