/*
 * Wraps the ZenvoVo endpoint with the same request pattern as ProductApi. Each call builds a fresh
 * ApiClient, adds hashed credentials and filters as URL parameters, resolves the base address
 * through ApiCommon.GetUrl with a fallback, appends the endpoint path and calls GetAsync or
 * PostAsync with an action name. Numeric id filters are added only when positive. Dashboard uses
 * the device id in place of caller-supplied credentials. Failures surface as an Exception carrying
 * the server content or error text.
 */
using System;
using System.Collections.Generic;
using CRM.CrossDevice;
using CRM.Helpers;
using CRM.Helpers.Models;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CRM.Services.Api
{
    public static class ZenvovoApi
    {
        /// <summary>
        /// Fallback base used when the lookup gives null or an empty string. It must end with a
        /// slash because suffix is concatenated directly.
        /// </summary>
        const string defaultUrl = "http://app.api-host.example/";
        const string lbUrl = "http://balancer.example:9000/";
        const string key = "app";
        /// <summary>
        /// Endpoint path for every method in this class. Operations differ only by action name.
        /// </summary>
        const string suffix = "api/v2/ZenvoVo";

        /// <summary>
        /// Lists ZenvovoCompany records for a stockist and search term. StockistId is optional and
        /// sent even when empty.
        /// </summary>
        public static async Task<List<ZenvovoCompany>> Companies(string Workspace, string Username, string Password, string StockistId="", string Term = "", int Start=0, int Limit=100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("StockistId", StockistId);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                // Null is replaced by ?? and an empty string by the check below, so url is never
                // empty before the suffix is added.
                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                var result = await client.GetAsync<List<ZenvovoCompany>>(url, "Companies");
                if (result.Success)
                {
                    return result.Data;
                }
                else
                {
                    // Content is preferred as the message, with Error used only when Content is
                    // null.
                    throw new Exception(result.Content ?? result.Error);
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Lists generics by term with paging. No stockist or company filter is sent.
        /// </summary>
        public static async Task<List<ZenvovoGeneric>> Generics(string Workspace, string Username, string Password, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                var result = await client.GetAsync<List<ZenvovoGeneric>>(url, "Generics");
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
        /// Lists products, optionally narrowed by product, company or generic id. An id left at its
        /// default of zero is not sent at all.
        /// </summary>
        public static async Task<List<Product>> Products(string Workspace, string Username, string Password, long ProductId = 0, long CompanyId = 0, long GenericId = 0, string Term="", int Start=0, int Limit=100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));

                // With ProductId=0, CompanyId=12 and GenericId=0, only CompanyId=12 is added.
                // Negative ids are omitted the same way.
                if (ProductId>0)
                {
                    client.AddUrlParameter("ProductId", ProductId);
                }

                if (CompanyId > 0)
                {
                    client.AddUrlParameter("CompanyId", CompanyId);
                }

                if (GenericId > 0)
                {
                    client.AddUrlParameter("GenericId", GenericId);
                }

                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                // The list is returned as received. No image URL building is applied, unlike
                // ProductApi.Products.
                var result = await client.GetAsync<List<Product>>(url, "Products");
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
        /// Lists User records acting as stockists, with the same skip-at-zero rule for ProductId
        /// and CompanyId.
        /// </summary>
        public static async Task<List<User>> Stockists(string Workspace, string Username, string Password, long ProductId = 0, long CompanyId = 0, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));

                if (ProductId > 0)
                {
                    client.AddUrlParameter("ProductId", ProductId);
                }

                if (CompanyId > 0)
                {
                    client.AddUrlParameter("CompanyId", CompanyId);
                }

                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                // The response is deserialized as a list of User.
                var result = await client.GetAsync<List<User>>(url, "Stockists");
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
        /// Posts the given product as the request body for the "UpdateProduct" action. The method
        /// returns the server's boolean reply.
        /// </summary>
        public static async Task<bool> UpdateProduct(string Workspace, string Username, string Password, Product product)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                // Only the credentials travel as URL parameters. The product object is the body.
                var result = await client.PostAsync<bool>(url, "UpdateProduct", product);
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
        /// Posts the stockist flag for a company. Unlike Products, CompanyId is always added, even
        /// when it is zero.
        /// </summary>
        public static async Task<bool> IamAStockist(string Workspace, string Username, string Password, bool IamAStockist, long CompanyId=0)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("IamAStockist", IamAStockist);
                client.AddUrlParameter("CompanyId", CompanyId);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;
                // No body is passed to PostAsync. The flag and company travel only as URL
                // parameters.
                var result = await client.PostAsync<bool>(url, "IamAStockist");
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
        /// Fetches dashboard rows without caller credentials. The device id fills the workspace,
        /// user name and hashed password parameters.
        /// </summary>
        public static async Task<List<ZenvoVoDashboard>> Dashboard(string Term = "", int Start = 0, int Limit = 100, string DeviceId = "")
        {
            try
            {
                // CrossDeviceInfo.Current.Id supplies one value that is used three times below.
                // Its hash, not the raw id, becomes the password parameter.
                var _workspace = CrossDeviceInfo.Current.Id;
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", _workspace);
                client.AddUrlParameter("Username", _workspace);
                client.AddUrlParameter("Password", Utils.getHashSha256(_workspace));
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url += suffix;


                
                // Uses the same base and suffix resolution as the other methods, with the
                // "Dashboard" action.
                var result = await client.GetAsync<List<ZenvoVoDashboard>>(url, "Dashboard");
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
    }
}
