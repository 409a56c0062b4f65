/*
 * Groups reference-data lookups (cities, states, users, receipts, promotions, and a single city or
 * state by id) together with a host probe. Every call except Welcome resolves its base through
 * ApiCommon.GetUrl with a fallback, appends the Misc suffix and GETs a named action. Only Receipts
 * and Promotions send workspace credentials; the location and user lookups send only filters and
 * paging. Welcome instead builds its URL from a host the caller supplies. Every method turns an
 * unsuccessful response into an Exception, and all exceptions propagate to the caller.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CRM.Services.Api
{
    public static class MiscApi
    {
        /// <summary>
        /// Fallback base used when the lookup yields null or an empty string; its trailing slash is
        /// what joins it to suffix.
        /// </summary>
        private const string defaultUrl = "http://app.vendor-api.example/";
        private const string lbUrl = "http://lb.vendor-api.example:9000/";
        private const string key = "app";
        private const string suffix = "api/v2/Misc";

        /// <summary>
        /// Searches cities by Term, with Start and Limit defaulting to 0 and 50.
        /// </summary>
        public static async Task<List<City>> Cities(long StateId = 0, string Term = "", int Start = 0, int Limit = 50)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                // A null lookup result is caught by ??, and an empty one by the check below; both
                // end at defaultUrl.
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<List<City>>($"{url}", "Cities");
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
        /// Searches states by Term with the same request shape as Cities, but with a default Limit
        /// of 100.
        /// </summary>
        public static async Task<List<State>> States(string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<List<State>>($"{url}", "States");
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
        /// Searches users by CityId and Term; CityId defaults to 0 and is added like the other
        /// parameters.
        /// </summary>
        public static async Task<List<User>> Users(long CityId = 0, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("CityId", CityId);
                client.AddUrlParameter("Term", Term);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<List<User>>($"{url}", "Users");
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
        /// Fetches the account's receipts as Payment records, sending the credentials with the
        /// hashed password plus Start and Limit.
        /// </summary>
        public static async Task<List<Payment>> Receipts(string Workspace, string Username, string Password, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<List<Payment>>($"{url}", "Receipts");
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
        /// Fetches a single City by id and returns one object rather than a list; only Success is
        /// checked, so what comes back for an unknown id depends on the response.
        /// </summary>
        public static async Task<City> CityById(long CityId)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("CityId", CityId);
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<City>($"{url}", "CityById");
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
        /// Single-State counterpart of CityById; only StateId is sent.
        /// </summary>
        public static async Task<State> StateById(long StateId)
        {
            try
            {
                ApiClient client = new ApiClient();
                client.AddUrlParameter("StateId", StateId);
                string url = (await ApiCommon.GetUrl(key, lbUrl)) ?? defaultUrl;
                if (string.IsNullOrEmpty(url))
                {
                    url = defaultUrl;
                }
                url = url + suffix;
                var x = await client.GetAsync<State>($"{url}", "StateById");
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
        /// Fetches the promotions for the given account; there is no paging, so the request carries
        /// only the three credential parameters.
        /// </summary>
        public static async Task<List<Promotion>> Promotions(string Workspace, string Username, string Password)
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
                var x = await client.GetAsync<List<Promotion>>($"{url}", "Promotions");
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

        public static async Task<String> Welcome(string host)
        {
            try
            {
                ApiClient client = new ApiClient();

                // This is the only call in this class that passes a third argument, false, to
                // GetAsync; the reply is typed as a string.
                var x = await client.GetAsync<string>(@"http://" + host + "/api/dns", "Welcome", false);
                if (x.Success)
                {
                    return (x.Data);
                }
                else
                {
                    throw new Exception(x.Content ?? x.Error);
                }
            }
            catch (Exception e)
            {
                e.Message.ToString();
                throw;
            }
        }
    }
}
