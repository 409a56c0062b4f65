/*
 * Fetches invoices and their line items from the Invoice endpoints, following the same path as the
 * other API classes. Each call creates a fresh ApiClient and sends credentials with a
 * SHA-256-hashed password. The base URL comes from ApiCommon.GetUrl or the fallback, with the
 * shared suffix appended. Failed responses become exceptions that propagate to the caller.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.Services.Api
{
    public static class InvoiceApi
    {
        private const string defaultUrl = "http://app.vendor-api.example/";
        private const string lbUrl = "http://lb.vendor-api.example:9000/";
        private const string key = "app";
        private const string suffix = "api/v2/Invoice";

        /// <summary>
        /// Returns invoices for the account. PreferredCompanions is forwarded as a single string
        /// exactly as given (empty by default), and Start and Limit default to 0 and 100.
        /// </summary>
        public static async Task<List<Invoice>> Invoices(string Workspace, string Username, string Password, string PreferredCompanions = "", int Start = 0, int Limit = 100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("PreferredCompanions", PreferredCompanions);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                // As in the other API classes, the resolved base must end in '/', because suffix
                // is appended with no separator.
                url = url + suffix;
                var x = await client.GetAsync<List<Invoice>>($"{url}", "Invoices");
                if (x.Success)
                {
                    return (x.Data);
                }
                else
                {
                    throw new Exception(x.Content ?? x.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks up the items of one bill, identified by SupplierId, BuyerId and BillNumber
        /// together; none of these has a default, so callers must supply all three.
        /// </summary>
        public static async Task<List<InvoiceItem>> InvoiceItems(string Workspace, string Username, string Password, string SupplierId, string BuyerId, string BillNumber)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("BuyerId", BuyerId);
                client.AddUrlParameter("BillNumber", BillNumber);
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<List<InvoiceItem>>($"{url}", "InvoiceItems");
                if (x.Success)
                {
                    // Unlike Invoices, this passes the list through CRMApp.BuildImageUrls before
                    // returning it, so callers receive its output rather than the raw deserialized
                    // list.
                    return CRMApp.BuildImageUrls<InvoiceItem>(x.Data);
                }
                else
                {
                    throw new Exception(x.Content ?? x.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
