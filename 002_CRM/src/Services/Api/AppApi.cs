/*
 * Fetches the latest app version for a package from the update service's v2 App endpoint. It uses
 * the configured server base URL, or a fallback default when none is set, and throws with the
 * response content or error text when the call is unsuccessful.
 */
using CRM.Helpers;
using System;
using System.Threading.Tasks;

using AppVersion = CRM.Helpers.Models.AppVersion;

namespace CRM.Services.Api
{
    public static class AppApi
    {
        private const string defaultUrl = @"http://app.updates.example/";
        private const string suffix = "api/v2/App";

        public static async Task<AppVersion> LatestVersion(string Package)
        {
            try
            {
                var m = new ApiClient();
                m.AddUrlParameter("Package", Package);
                var _url = ApiCommon.Server() ?? defaultUrl;
                // Server() may return an empty string rather than null, and the null-coalesce on
                // the previous line would not catch that.
                if (string.IsNullOrEmpty(_url))
                {
                    _url = defaultUrl;
                }

                _url += suffix;
                var r = await m.GetAsync<AppVersion>(_url, "LatestVersion", true);

                if (r.Success)
                    return r.Data;

                throw new Exception(r.Content ?? r.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
