/*
 * Wraps the delivery endpoints of a remote HTTP API as static async calls that return delivery
 * sheets, sheet items, companions or a status flag. Each method builds its own ApiClient and
 * attaches the workspace, the username and a SHA-256 hash of the password, then any filters and
 * paging. It resolves a base URL through ApiCommon.GetUrl, falling back to a hard-coded base,
 * appends the shared suffix, and issues a GET or POST that names the action. A successful result
 * hands back its Data, and a failed one becomes an Exception; no state is kept between calls.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.Services.Api
{
    /// <summary>
    /// The class can be instantiated, but it holds only constants and static methods, so callers
    /// use DeliveryApi.Method(...) directly.
    /// </summary>
    public class DeliveryApi
    {
        /// <summary>
        /// Fallback base used when ApiCommon.GetUrl yields null or an empty string; its trailing
        /// slash is what joins it to suffix.
        /// </summary>
        private const string defaultUrl = "http://app.vendor-api.example/";
        private const string lbUrl = "http://lb.vendor-api.example:9000/";
        /// <summary>
        /// Lookup key handed to ApiCommon.GetUrl together with lbUrl; InvoiceApi and MiscApi pass
        /// the same key.
        /// </summary>
        private const string key = "app";
        private const string suffix = "api/v2/Delivery";

        /// <summary>
        /// Fetches delivery sheets for the given account, passing Start and Limit (0 and 100 by
        /// default) as paging parameters, and returns the deserialized list.
        /// </summary>
        public static async Task<List<DeliverySheets>> DeliverySheets(string Workspace, string Username, string Password, int Start = 0, int Limit = 100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                // The password is sent only as the value returned by Utils.getHashSha256, never as
                // typed.
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                // The ?? covers a null lookup result, but an empty string passes through it, which
                // is why the check below exists; both cases end at defaultUrl.
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                // The base URL and the action name are passed separately, and the result is typed
                // as a list of DeliverySheets.
                var x = await client.GetAsync<List<DeliverySheets>>($"{url}", "DeliverySheets");
                if (x.Success)
                {
                    return (x.Data);
                }
                else
                {
                    // Content is preferred over Error as the message; if both are null, the
                    // Exception gets the runtime's default message.
                    throw new Exception(x.Content ?? x.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches the items of one sheet, identified by Ref and DeliverymanCode, and also sends
        /// the caller's coordinates, which default to 0. Limit defaults to 999 rather than 100.
        /// </summary>
        public static async Task<List<DeliverySheet>> DeliverySheetItems(string Workspace, string Username, string Password, string Ref, string DeliverymanCode, double Latitude = 0, double Longitude = 0, int Start = 0, int Limit = 999)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Ref", Ref);
                client.AddUrlParameter("DeliverymanCode", DeliverymanCode);
                client.AddUrlParameter("Latitude", Latitude);
                client.AddUrlParameter("Longitude", Longitude);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<List<DeliverySheet>>($"{url}", "DeliverySheetItems");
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
        /// Posts the given DeliverySheet object to the UpdateStatus action and returns the boolean
        /// from the response; only the credentials are added as parameters.
        /// </summary>
        public static async Task<bool> UpdateStatus(string Workspace, string Username, string Password, DeliverySheet DeliverySheet)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.PostAsync<bool>($"{url}", "UpdateStatus", DeliverySheet);
                if (x.Success)
                {
                    // A successful call can still return false, so callers must check this value
                    // and not rely only on the absence of an exception.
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
        /// Lists delivery sheets filtered by the given stages and paged by Start and Limit.
        /// </summary>
        public static async Task<List<DeliverySheet>> DeliverySheetByStage(string Workspace, string Username, string Password, List<string> Stage, int Start = 0, int Limit = 100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                // Stages go out as one comma-joined string: ["Packed", "Shipped"] becomes
                // "Packed,Shipped" and an empty list becomes "". A null list makes string.Join
                // throw ArgumentNullException before any request is made.
                client.AddUrlParameter("Stage", string.Join(",", Stage));
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<List<DeliverySheet>>($"{url}", "DeliverySheetByStage");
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
        /// Adds supplier and buyer terms, coordinates and IncludeNoLocation to the stage filter,
        /// but takes no Start or Limit, so no paging parameters are sent.
        /// </summary>
        public static async Task<List<DeliverySheet>> DeliverySheetByDistance(string Workspace, string Username, string Password, List<string> Stage, string SupplierId = "", string SupplierTerm = "", string BuyerTerm = "", double Latitude = 0, double Longitude = 0, bool IncludeNoLocation = false)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Stage", string.Join(",", Stage));
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("SupplierTerm", SupplierTerm);
                client.AddUrlParameter("BuyerTerm", BuyerTerm);
                client.AddUrlParameter("IncludeNoLocation", IncludeNoLocation);
                client.AddUrlParameter("Latitude", Latitude);
                client.AddUrlParameter("Longitude", Longitude);
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<List<DeliverySheet>>($"{url}", "DeliverySheetByDistance");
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
        /// Uses the same stage and supplier/buyer filters as DeliverySheetByDistance but sends no
        /// coordinates; instead it sends ShallSort and a Start/Limit pair defaulting to 0 and 100.
        /// </summary>
        public static async Task<List<DeliverySheet>> DeliverySheetByStageResource(string Workspace, string Username, string Password, List<string> Stage, string SupplierId = "", string SupplierTerm = "", string BuyerTerm = "", bool ShallSort = false, int Start = 0, int Limit = 100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Stage", string.Join(",", Stage));
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("SupplierTerm", SupplierTerm);
                client.AddUrlParameter("BuyerTerm", BuyerTerm);
                client.AddUrlParameter("ShallSort", ShallSort);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<List<DeliverySheet>>($"{url}", "DeliverySheetByStageResource");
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
        /// Returns Companion records rather than sheets, filtered by the comma-joined stages and a
        /// single Term, with a default Limit of 50. It still calls the Delivery suffix.
        /// </summary>
        public static async Task<List<Companion>> MappedDistributors(string Workspace, string Username, string Password, List<string> Stage, string Term = "", int Start = 0, int Limit = 50)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Stage", string.Join(",", Stage));
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<List<Companion>>($"{url}", "MappedDistributors");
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
    }
}
