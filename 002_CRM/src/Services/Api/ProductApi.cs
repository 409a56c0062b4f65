/*
 * Wraps the product endpoint of the CRM server as static async methods that each return typed data
 * or throw. Every method follows the same path: it builds a fresh ApiClient, adds the workspace,
 * user name, hashed password and its own filters as URL parameters, resolves the base address
 * through ApiCommon.GetUrl with a fallback constant, appends the endpoint path, and calls GetAsync
 * with an action name. A successful result returns its Data. The methods that list products first
 * pass that Data through CRMApp.BuildImageUrls. A failed result becomes an Exception carrying the
 * server content or the error text. No state is shared between calls apart from the constants.
 */
using System;
using System.Collections.Generic;
using CRM.Helpers;
using CRM.Helpers.Models;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CRM.Services.Api
{
    public static class ProductApi
    {
        /// <summary>
        /// Base address used when the lookup returns null or an empty string. It ends with a slash
        /// because suffix is joined to it by plain string concatenation.
        /// </summary>
        const string defaultUrl = "http://app.api-host.example/";
        /// <summary>
        /// Second argument to every ApiCommon.GetUrl call in this class.
        /// </summary>
        const string lbUrl = "http://balancer.example:9000/";
        /// <summary>
        /// Lookup key passed with lbUrl to ApiCommon.GetUrl. ZenvovoApi uses the same key and
        /// balancer constant.
        /// </summary>
        const string key = "app";
        /// <summary>
        /// Path appended to the resolved base. All methods here hit this one path and tell
        /// operations apart only by the action name given to GetAsync.
        /// </summary>
        const string suffix = "api/v2/Product";

        /// <summary>
        /// Fetches a page of Product records for the "Companies" action, filtered by supplier and
        /// search term. The default page size is 100.
        /// </summary>
        public static async Task<List<Product>> Companies(string Workspace, string Username, string Password, string SupplierId, string Term="", int Start=0, int Limit=100)
        {
            try
            {
                // A new client per call keeps the parameters added below from carrying over into
                // another request.
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                // The plain password is never added. Only the output of Utils.getHashSha256 goes
                // into the parameters.
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);
                // Term is added even when it is the default empty string, so the parameter is
                // always present.
                client.AddUrlParameter("Term", Term);
                // Start and Limit are passed through unchecked. Zero or negative values reach the
                // server as given.
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);


                // Null from GetUrl is caught by the ?? operator. An empty string is not null, so
                // it passes the ?? and is replaced by the check below. Either way url ends up as
                // defaultUrl.
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                // A base ending in "/" becomes base + "api/v2/Product". A looked-up base without a
                // trailing slash would be joined with no separator.
                url += suffix;
                // The base URL and the action name are given separately. The list type argument
                // decides how the response is deserialized.
                var result = await client.GetAsync<List<Product>>(url, "Companies");
                if (result.Success)
                {
                    return result.Data;
                }
                else
                {
                    // The response body is preferred as the message. result.Error is used only
                    // when Content is null.
                    throw new Exception(result.Content ?? result.Error);
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so callers get the same exception,
                // including the one built from the failed result.
                throw;
            }
        }

        /// <summary>
        /// Same flow and parameters as Companies, with the "Categories" action. The result is
        /// returned without building image URLs.
        /// </summary>
        public static async Task<List<Product>> Categories(string Workspace, string Username, string Password, string SupplierId, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                var result = await client.GetAsync<List<Product>>(url, "Categories");
                if (result.Success)
                {
                    return result.Data;
                }
                else
                {
                    throw new Exception(result.Content ?? result.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists products filtered by company, category and term for the "Products" action. Its
        /// default page size of 1000 is larger than the listing calls above.
        /// </summary>
        public static async Task<List<Product>> Products(string Workspace, string Username, string Password, string SupplierId, string Company="", string Category="", string Term="", int Start=0, int Limit=1000)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);
                // Company and Category are strings added even when empty, unlike the numeric ids
                // in ZenvovoApi that are skipped at zero.
                client.AddUrlParameter("Company", Company);
                client.AddUrlParameter("Category", Category);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                var result = await client.GetAsync<List<Product>>(url, "Products");
                if (result.Success)
                {
                    // Product lists returned to the UI go through CRMApp.BuildImageUrls, and its
                    // return value is what the caller receives.
                    return CRMApp.BuildImageUrls<Product>(result.Data);
                }
                else
                {
                    throw new Exception(result.Content ?? result.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Looks up a single product by code. No Term, Start or Limit parameters are sent.
        /// </summary>
        public static async Task<Product> ProductByCode(string Workspace, string Username, string Password, string SupplierId, string ProductCode)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("ProductCode", ProductCode);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                var result = await client.GetAsync<Product>(url, "ProductByCode");
                if (result.Success)
                {
                    // The product is returned as received, with no image URL building.
                    return result.Data;
                }
                else
                {
                    throw new Exception(result.Content ?? result.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same flow as Companies but returns Stock records for the "Stocks" action. The default
        /// Limit is 2000.
        /// </summary>
        public static async Task<List<Stock>> Stocks(string Workspace, string Username, string Password, string SupplierId, string Term = "", int Start = 0, int Limit = 2000)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                var result = await client.GetAsync<List<Stock>>(url, "Stocks");
                if (result.Success)
                {
                    return result.Data;
                }
                else
                {
                    throw new Exception(result.Content ?? result.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike the other listing methods, SupplierId is optional here and comes after
        /// PreferredCompanions. Positional callers must keep that order.
        /// </summary>
        public static async Task<List<Product>> ProductAvability(string Workspace, string Username, string Password, string PreferredCompanions="", string SupplierId="", string Term="", int Start=0, int Limit=50)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("PreferredCompanions", PreferredCompanions);
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                var result = await client.GetAsync<List<Product>>(url, "ProductAvability");
                if (result.Success)
                {
                    // The product list is passed through CRMApp.BuildImageUrls before being
                    // returned.
                    return CRMApp.BuildImageUrls<Product>(result.Data);
                }
                else
                {
                    throw new Exception(result.Content ?? result.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Asks the "LastUpdated" action for a timestamp for the supplier. No paging or term
        /// parameters are sent.
        /// </summary>
        public static async Task<DateTime?> LastUpdated(string Workspace, string Username, string Password, string SupplierId)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                var result = await client.GetAsync<DateTime?>(url, "LastUpdated");
                if (result.Success)
                {
                    // A null timestamp from a successful call is returned as null, not treated as
                    // an error.
                    return result.Data;
                }
                else
                {
                    throw new Exception(result.Content ?? result.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same request shape as LastUpdated, for the "ClosingUpdated" action.
        /// </summary>
        public static async Task<DateTime?> ClosingUpdated(string Workspace, string Username, string Password, string SupplierId )
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                var result = await client.GetAsync<DateTime?>(url, "ClosingUpdated");
                if (result.Success)
                {
                    return result.Data;
                }
                else
                {
                    throw new Exception(result.Content ?? result.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists scheme offers by preferred companions and term. No SupplierId is sent.
        /// </summary>
        public static async Task<List<Product>> SchemeOffers(string Workspace, string Username, string Password, string PreferredCompanions="", string Term="", int Start=0, int Limit=50)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("PreferredCompanions", PreferredCompanions);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                var result = await client.GetAsync<List<Product>>(url, "SchemeOffers");
                if (result.Success)
                {
                    // Image URLs are built here as in Products.
                    return CRMApp.BuildImageUrls<Product>(result.Data);
                }
                else
                {
                    throw new Exception(result.Content ?? result.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes the same parameters as SchemeOffers and differs only in the "SpecialSchemes"
        /// action name.
        /// </summary>
        public static async Task<List<Product>> SpecialSchemes(string Workspace, string Username, string Password, string PreferredCompanions = "", string Term = "", int Start = 0, int Limit = 50)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("PreferredCompanions", PreferredCompanions);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                var result = await client.GetAsync<List<Product>>(url, "SpecialSchemes");
                if (result.Success)
                {
                    // The list gets image URLs like the other product listings.
                    return CRMApp.BuildImageUrls<Product>(result.Data);
                }
                else
                {
                    throw new Exception(result.Content ?? result.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
