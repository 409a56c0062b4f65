/*
 * Wraps the back-end's companion endpoints as static calls. Each call builds a fresh ApiClient,
 * attaches the workspace, user name and hashed password plus its own filters as URL parameters,
 * and resolves a base address through ApiCommon.GetUrl. It then appends suffix and issues one GET
 * or POST named by an action string. A successful response yields its Data; an unsuccessful one
 * becomes an exception. Because GetUrl caches its host process-wide, only the first successful
 * lookup across all these methods reaches the host-request endpoint.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using CRM.Helpers.Models;
using CRM.Helpers;

namespace CRM.Services.Api
{
    /// <summary>
    /// Holds no instance state: every member is static, and calls share nothing except the URL
    /// cache inside ApiCommon.
    /// </summary>
    public class CompanionApi
    {
        /// <summary>
        /// Used when GetUrl returns null or empty, that is, when there is no CRM_SERVER setting, no
        /// cached host and the lookup failed.
        /// </summary>
        private const string defaultUrl = "http://app.example/";
        /// <summary>
        /// Base address handed to GetUrl for the host-request lookup only; the API call itself
        /// never goes to it directly.
        /// </summary>
        private const string lbUrl = "http://lb.example:9000/";
        /// <summary>
        /// Sent as appKey in the host-request lookup.
        /// </summary>
        private const string key = "app";
        /// <summary>
        /// Has no leading slash because every base from GetUrl or defaultUrl already ends in one;
        /// for a base B/ the call goes to B/api/v2/Companion.
        /// </summary>
        private const string suffix = "api/v2/Companion";

        /// <summary>
        /// Lists the caller's companions, filtered by PreferredCompanions, CompanionWorkspace and
        /// Term and paged by Start and Limit. Every filter is added unconditionally, so omitted
        /// ones still reach AddUrlParameter as empty strings.
        /// </summary>
        public static async Task<List<Companion>> MyCompanions(string Workspace, string Username, string Password, string PreferredCompanions = "", string CompanionWorkspace = "", string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                // A new ApiClient per call keeps one request's parameters out of the next.
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                // The password is never attached as given; every method in this class attaches
                // only the result of Utils.getHashSha256.
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("PreferredCompanions", PreferredCompanions);
                client.AddUrlParameter("CompanionWorkspace", CompanionWorkspace);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                // GetUrl returns null after a non-OK answer, an empty host or any exception,
                // including its three-second timeout, and ?? swaps in defaultUrl. The next check
                // also covers an empty string. Example: with CRM_SERVER unset and the lookup
                // timing out, the request goes to defaultUrl + suffix, and the next call repeats
                // the lookup because nothing was cached.
                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                // Every method in this class targets the same URL; only this action string, the
                // parameters and the expected result type differ between them.
                var response = await client.GetAsync<List<Companion>>(url, "MyCompanions", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    // The exception message is the response Content when that is non-null and
                    // otherwise its Error, so callers always get a single message string.
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                // The bare throw keeps the original stack trace, so both the exception built above
                // and any failure raised inside ApiClient reach the caller unchanged.
                throw;
            }
        }
        /// <summary>
        /// Same request shape as MyCompanions, minus the preferred-companion and workspace filters.
        /// With no paging arguments it asks for Start 0 and Limit 100.
        /// </summary>
        public static async Task<List<Companion>> MyCustomers(string Workspace, string Username, string Password, string Term = "", int Start = 0, int Limit = 100)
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

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<List<Companion>>(url, "MyCustomers", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Searches users by Term with the usual paging; ProviderId narrows the search only when
        /// positive.
        /// </summary>
        public static async Task<List<Companion>> FindUsers(string Workspace, string Username, string Password, long ProviderId = 0, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                // Zero, the default, and any negative value leave ProviderId off the request
                // entirely, unlike the other filters, which are always sent.
                if (ProviderId > 0)
                    client.AddUrlParameter("ProviderId", ProviderId);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<List<Companion>>(url, "FindUsers", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Lists the caller's mappings with a Term filter and paging; the request matches
        /// MyCustomers in every parameter and differs only in its action name.
        /// </summary>
        public static async Task<List<Companion>> MyMappings(string Workspace, string Username, string Password, string Term = "", int Start = 0, int Limit = 100)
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

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<List<Companion>>(url, "MyMappings", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Fetches outstanding amounts for a customer code and supplier id. Both are sent even when
        /// empty, and the default page is 100 rows.
        /// </summary>
        public static async Task<List<Outstanding>> Outstanding(string Workspace, string Username, string Password, string CustomerCode = "", string SupplierId = "", int Start = 0, int Limit = 100)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("CustomerCode", CustomerCode);
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<List<Outstanding>>(url, "Outstanding", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Bill-wise variant of Outstanding. Its default Limit is 500 rather than 100, so a caller
        /// that omits Limit gets up to five times as many rows per page.
        /// </summary>
        public static async Task<List<Outstanding>> OutstandingBillWise(string Workspace, string Username, string Password, string CustomerCode = "", string SupplierId = "", int Start = 0, int Limit = 500)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("CustomerCode", CustomerCode);
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<List<Outstanding>>(url, "OutstandingBillWise", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Takes the same parameters and defaults as OutstandingBillWise, but reads the response as
        /// a single ExportPdf instead of a list.
        /// </summary>
        public static async Task<ExportPdf> OutstandingBillWisePdf(string Workspace, string Username, string Password, string CustomerCode = "", string SupplierId = "", int Start = 0, int Limit = 500)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("CustomerCode", CustomerCode);
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<ExportPdf>(url, "OutstandingBillWisePdf", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Ledger entries for a customer and supplier, paged with a default Limit of 500 like the
        /// bill-wise calls.
        /// </summary>
        public static async Task<List<Ledger>> Ledger(string Workspace, string Username, string Password, string CustomerCode = "", string SupplierId = "", int Start = 0, int Limit = 500)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("CustomerCode", CustomerCode);
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<List<Ledger>>(url, "Ledger", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Ledger counterpart of OutstandingBillWisePdf: it takes the same parameters as Ledger and
        /// reads the result as one ExportPdf.
        /// </summary>
        public static async Task<ExportPdf> LedgerPdf(string Workspace, string Username, string Password, string CustomerCode = "", string SupplierId = "", int Start = 0, int Limit = 500)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("CustomerCode", CustomerCode);
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<ExportPdf>(url, "LedgerPdf", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Looks up a single companion. The identifier goes out under the Code parameter exactly as
        /// in CompanionByCode, so the two requests differ only in their action name.
        /// </summary>
        public static async Task<Companion> CompanionByUsername(string Workspace, string Username, string Password, string Code)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Code", Code);

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<Companion>(url, "CompanionByUsername", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Single-companion lookup sharing its whole parameter set with CompanionByUsername; only
        /// the action string sets it apart.
        /// </summary>
        public static async Task<Companion> CompanionByCode(string Workspace, string Username, string Password, string Code)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Code", Code);

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<Companion>(url, "CompanionByCode", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Sends only the credentials and returns a nullable timestamp, so a successful call can
        /// still yield null, which callers must handle apart from the exception path.
        /// </summary>
        public static async Task<DateTime?> LastUpdated(string Workspace, string Username, string Password)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<DateTime?>(url, "LastUpdated", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts a mapping to a companion id; CompanionCode is optional and goes out as an empty
        /// string when omitted. The server's boolean is returned as is.
        /// </summary>
        public static async Task<bool> UpdateMapping(string Workspace, string Username, string Password, string CompanionId, string CompanionCode = "")
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("CompanionCode", CompanionCode);
                client.AddUrlParameter("CompanionId", CompanionId);

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                // PostAsync gets only the URL and the action name; the URL parameters added above
                // are all the data this method supplies.
                var response = await client.PostAsync<bool>(url, "UpdateMapping");

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts a request addressed to RequesteeId. A false answer from a successful response
        /// comes back as a normal return value, not as an exception.
        /// </summary>
        public static async Task<bool> SentRequest(string Workspace, string Username, string Password, string RequesteeId)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("RequesteeId", RequesteeId);

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.PostAsync<bool>(url, "SentRequest");

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Lists pending requests with the usual Term filter and a default page of 100, read with
        /// GET, whereas SentRequest posts.
        /// </summary>
        public static async Task<List<Companion>> PendingRequest(string Workspace, string Username, string Password, string Term = "", int Start = 0, int Limit = 100)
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

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.GetAsync<List<Companion>>(url, "PendingRequest", true);

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Posts a position for a supplier and companion code. Longitude and Latitude default to
        /// 0.0 and are always attached, so a call that omits them sends 0.0 for both rather than
        /// leaving them out.
        /// </summary>
        public static async Task<bool> UpdateLocation(string Workspace, string Username, string Password, string SupplierId, string CompanionCode, double Longitude = 0.0d, double Latitude = 0.0d)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("CompanionCode", CompanionCode);
                client.AddUrlParameter("Longitude", Longitude);
                client.AddUrlParameter("Latitude", Latitude);

                var url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;

                var response = await client.PostAsync<bool>(url, "UpdateLocation");

                if (response.Success)
                {
                    return response.Data;
                }
                else
                {
                    throw new Exception(response.Content ?? response.Error);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
