/*
 * Wraps a remote payment service as static async calls. Each method builds a fresh ApiClient and
 * adds Workspace, Username and the SHA-256 hash of Password as URL parameters, plus parameters of
 * its own. It then resolves the base address through ApiCommon.GetUrl, falling back to defaultUrl
 * when that returns null, appends the shared path and issues a GET or POST that names one
 * operation. The methods share no mutable state, only the address and path constants. On success
 * each returns the deserialized Data; on failure it throws an Exception whose message is the
 * response Content, or Error when Content is null.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CRM.Services.Api
{
    /// <summary>
    /// Stateless, so calls can run concurrently; every call creates its own ApiClient, so
    /// parameters added in one call never leak into another.
    /// </summary>
    public static class ReceiptApi
    {

        /// <summary>
        /// Fallback base address, used when ApiCommon.GetUrl yields null, and in most methods also
        /// when it yields an empty string.
        /// </summary>
        private const string defaultUrl = "http://portal.example/";
        /// <summary>
        /// Passed as the second argument to ApiCommon.GetUrl in every method, together with key;
        /// the address actually used comes from whatever GetUrl returns.
        /// </summary>
        const string lbUrl = "http://gateway.example:9000/";
        /// <summary>
        /// First argument to ApiCommon.GetUrl in every method, so all operations here resolve the
        /// same base address.
        /// </summary>
        private const string key = "app";
        private const string suffix = "api/v2/Payment";
        /// <summary>
        /// Fetches a page of Companion records; Term is always sent, even when empty, and paging
        /// defaults to Start 0 with up to 100 items.
        /// </summary>
        public static async Task<List<Companion>> Companions(string Workspace, string Username, string Password, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                // Only the SHA-256 hash of Password goes into the request parameters; the same
                // hashing appears in every method, so a server expecting the hash must receive it
                // from each call.
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("Term", Term);
                apiClient.AddUrlParameter("Start", Start); apiClient.AddUrlParameter("Limit", Limit);

                // The ?? handles a null result only; the next line also catches an empty string,
                // which ?? would let through and which would leave the url as the bare path.
                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                // Runs after both fallbacks so the path is joined to a non-empty base.
                url += suffix;

                // The url carries only base plus path; the operation name "Companions" is passed
                // separately, and the response is deserialized as a list of Companion.
                var data = await apiClient.GetAsync<List<Companion>>(url, "Companions");
                // On failure the message prefers Content over Error: with Content null and Error
                // "timeout", the exception text is "timeout"; with both set, Content wins.
                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);

            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception object with its original stack trace,
                // so callers see exactly the failure raised above or inside ApiClient.
                throw;
            }
        }

        /// <summary>
        /// Same request shape as Companions without Term; paging defaults to Start 0 and Limit 50,
        /// and results come back as BankPayment items.
        /// </summary>
        public static async Task<List<BankPayment>> Payments(string Workspace, string Username, string Password, int Start = 0, int Limit = 50)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("Start", Start); apiClient.AddUrlParameter("Limit", Limit);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                var data = await apiClient.GetAsync<List<BankPayment>>(url, "Payments");
                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes the same parameters and returns the same BankPayment type as Payments; only the
        /// operation name "Receipts" differs, so the server decides which records come back.
        /// </summary>
        public static async Task<List<BankPayment>> Receipts(string Workspace, string Username, string Password, int Start = 0, int Limit = 50)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("Start", Start); apiClient.AddUrlParameter("Limit", Limit);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;              

                url += suffix;

                var data = await apiClient.GetAsync<List<BankPayment>>(url, "Receipts");
                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Sends the payments list as the POST body; the credentials, Source and account id travel
        /// as URL parameters, and the reply is a single ResponseModel.
        /// </summary>
        public static async Task<ResponseModel> UpdatePayments(string Workspace, string Username, string Password, string Source, List<AppPayment> payments, string BankPassword = null, long PaymentAccountId = 0)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username);
                apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("Source", Source);
                // BankPassword is added only when non-empty, so null and "" both omit it entirely,
                // and when present it is sent as given, not hashed like Password.
                if (!string.IsNullOrEmpty(BankPassword))
                    apiClient.AddUrlParameter("BankPassword", BankPassword);
                // Always sent, even at its default 0, so the server always receives an explicit
                // account id.
                apiClient.AddUrlParameter("PaymentAccountId", PaymentAccountId);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                // Unlike the GET methods, this passes a body object as the third argument, posting
                // the list of AppPayment items.
                var data = await apiClient.PostAsync<ResponseModel>(url, "UpdatePayments", payments);

                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads bank holidays page by page; the default Limit of 10 is smaller than the other list
        /// calls, so callers wanting more must page with Start or raise Limit.
        /// </summary>
        public static async Task<List<BankHoliday>> BankHolidays(string Workspace, string Username, string Password, int Start = 0, int Limit = 10)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("Start", Start); apiClient.AddUrlParameter("Limit", Limit);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                var data = await apiClient.GetAsync<List<BankHoliday>>(url, "BankHolidays");
                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts one PaymentAccount as the body; Type defaults to "Payment" and is always sent as a
        /// URL parameter.
        /// </summary>
        public static async Task<ResponseModel> UpdatePaymentAccount(string Workspace, string Username, string Password, PaymentAccount paymentAccount, string Type = "Payment")
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username);
                apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("Type", Type);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                var data = await apiClient.PostAsync<ResponseModel>(url, "UpdatePaymentAccount", paymentAccount);

                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Identical to UpdatePaymentAccount except for the operation name "UpdateReceiptAccount";
        /// note the default Type here is also "Payment", so callers must pass another Type
        /// explicitly if the server expects one.
        /// </summary>
        public static async Task<ResponseModel> UpdateReceiptAccount(string Workspace, string Username, string Password, PaymentAccount paymentAccount, string Type = "Payment")
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username);
                apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("Type", Type);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                var data = await apiClient.PostAsync<ResponseModel>(url, "UpdateReceiptAccount", paymentAccount);

                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists PaymentAccount records filtered by Type, default "Payment", with Start 0 and Limit
        /// 50 paging.
        /// </summary>
        public static async Task<List<PaymentAccount>> PaymentAccounts(string Workspace, string Username, string Password, string Type = "Payment", int Start = 0, int Limit = 50)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("Type", Type);
                apiClient.AddUrlParameter("Start", Start); apiClient.AddUrlParameter("Limit", Limit);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                var data = await apiClient.GetAsync<List<PaymentAccount>>(url, "PaymentAccounts");
                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the request from the credentials, the optional SupplierId and CustomerCode
        /// filters, and Start/Limit paging, returning Outstanding items.
        /// </summary>
        public static async Task<List<Outstanding>> Outstanding(string Workspace, string Username, string Password, string SupplierId = "", string CustomerCode = "", string CompanionId = "", int Start = 0, int Limit = 50
            , double FromDiscount = 0, double ToDiscount = 0, DateTime? FromDate = null, DateTime? ToDate = null)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                // Empty or null SupplierId means no SupplierId parameter at all rather than an
                // empty one; CustomerCode below follows the same rule.
                if (!string.IsNullOrEmpty(SupplierId))
                    apiClient.AddUrlParameter("SupplierId", SupplierId);

                if (!string.IsNullOrEmpty(CustomerCode))
                    apiClient.AddUrlParameter("CustomerCode", CustomerCode);

                // Paging is always sent, so a call with no filters still asks for Start 0 and at
                // most 50 items.
                apiClient.AddUrlParameter("Start", Start); apiClient.AddUrlParameter("Limit", Limit);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                var data = await apiClient.GetAsync<List<Outstanding>>(url, "Outstanding");
                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns a single ResponseModel rather than a list, although it sends Start and Limit;
        /// SupplierId is always added here, even when empty, unlike in Outstanding.
        /// </summary>
        public static async Task<ResponseModel> PaymentConfig(string Workspace, string Username, string Password, string SupplierId = "", string Type = "PaymentSetup", bool Default = true, int Start = 0, int Limit = 500)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("SupplierId", SupplierId);
                apiClient.AddUrlParameter("Type", Type);
                // The bool is passed as a URL parameter whatever its value, so the server always
                // sees Default, true unless the caller overrides it.
                apiClient.AddUrlParameter("Default", Default);
                apiClient.AddUrlParameter("Start", Start); apiClient.AddUrlParameter("Limit", Limit);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                var data = await apiClient.GetAsync<ResponseModel>(url, "PaymentConfig");
                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// SupplierId has no default and is always sent; paging allows up to 500 items per call by
        /// default.
        /// </summary>
        public static async Task<List<DiscountProfileItems>> DiscountProfiles(string Workspace, string Username, string Password, string SupplierId, int Start = 0
            , int Limit = 500)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("SupplierId", SupplierId);
                apiClient.AddUrlParameter("Start", Start); apiClient.AddUrlParameter("Limit", Limit);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                var data = await apiClient.GetAsync<List<DiscountProfileItems>>(url, "DiscountProfiles");
                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);


            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts the outstanding items as the body; BaseUrl is always sent as a URL parameter,
        /// empty by default.
        /// </summary>
        public static async Task<ResponseModel> UpdatePaymentLinks(string Workspace, string Username, string Password, List<Outstanding> outstandings
            , string BaseUrl = "")
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("BaseUrl", BaseUrl);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;


                var data = await apiClient.PostAsync<ResponseModel>(url, "UpdatePaymentLinks", outstandings);

                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Lists payment links; when UniqueId is null no UniqueId parameter is sent, so the server
        /// applies no id filter.
        /// </summary>
        public static async Task<List<PaymentLinks>> LinksForMe(string Workspace, string Username, string Password, Guid? UniqueId = null
            , int Start = 0, int Limit = 50)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                // Checks the nullable Guid before adding it, so a missing id never reaches the
                // request as an empty value.
                if (UniqueId != null) apiClient.AddUrlParameter("UniqueId", UniqueId);
                apiClient.AddUrlParameter("Start", Start); apiClient.AddUrlParameter("Limit", Limit);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                var data = await apiClient.GetAsync<List<PaymentLinks>>(url, "LinksForMe");
                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same shape as LinksForMe without the id filter; only the operation name "LinksSent"
        /// selects which links come back.
        /// </summary>
        public static async Task<List<PaymentLinks>> LinksSent(string Workspace, string Username, string Password, int Start = 0, int Limit = 50)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("Start", Start); apiClient.AddUrlParameter("Limit", Limit);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                var data = await apiClient.GetAsync<List<PaymentLinks>>(url, "LinksSent");
                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// UniqueId is a non-nullable Guid here and is always sent, so every call targets one link;
        /// items come back as BankPaymentItems, up to 500 by default.
        /// </summary>
        public static async Task<List<BankPaymentItems>> LinksPaymentDetails(string Workspace, string Username, string Password, Guid UniqueId, int Start = 0
            , int Limit = 500)
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username); apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("UniqueId", UniqueId);
                apiClient.AddUrlParameter("Start", Start); apiClient.AddUrlParameter("Limit", Limit);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                var data = await apiClient.GetAsync<List<BankPaymentItems>>(url, "LinksPaymentDetails");
                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts with every value carried in the URL: AccountId, OTP and BankPassword are always
        /// added, the last two defaulting to empty strings, and BankPassword is sent unhashed while
        /// Password is hashed.
        /// </summary>
        public static async Task<ResponseModel> ForgetPassword(string Workspace, string Username, string Password, long AccountId
            , string OTP = "", string BankPassword = "")
        {
            try
            {
                ApiClient apiClient = new ApiClient();
                apiClient.AddUrlParameter("Workspace", Workspace);
                apiClient.AddUrlParameter("Username", Username);
                apiClient.AddUrlParameter("Password", Utils.getHashSha256(Password));
                apiClient.AddUrlParameter("AccountId", AccountId);
                apiClient.AddUrlParameter("OTP", OTP);
                apiClient.AddUrlParameter("BankPassword", BankPassword);

                string url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(url)) url = defaultUrl;

                url += suffix;

                // PostAsync is called with only the url and operation name, so no body object
                // accompanies this request.
                var data = await apiClient.PostAsync<ResponseModel>(url, "ForgetPassword");

                if (data.Success) return data.Data;
                else throw new Exception(data.Content ?? data.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
