/*
 * Wraps the payment backend's v2 endpoints as static async calls, each building a fresh ApiClient,
 * adding credentials and filters as URL parameters, resolving a base address, then issuing a GET
 * or POST by operation name. Every method follows the same order: Workspace, Username and the
 * password passed through Utils.getHashSha256 go first, then any parameters of its own.
 * ApiCommon.GetUrl is then asked for an address under key using lbUrl, falling back to defaultUrl
 * when it yields null or empty, and suffix is appended. A successful result returns its Data;
 * otherwise an Exception carries the response content, or the error text when the content is null.
 * No state is kept between calls.
 */
using CRM.Helpers.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using CRM.Helpers;
using CRM.Services.Api;
using CRM.Services;

namespace CRM.Services.Api
{
    public static class PaymentApi
    {
        private const string defaultUrl = "http://app.backend.example/";

        /// <summary>
        /// Passed to ApiCommon.GetUrl alongside key on every call. It is never used directly as the
        /// request base here.
        /// </summary>
        private const string lbUrl = "http://balancer.example:9000/";

        private const string key = "app";

        /// <summary>
        /// Has no leading slash, so any base address from the lookup must end in "/" to form a
        /// proper path, as defaultUrl does.
        /// </summary>
        private const string suffix = "api/v2/Payment";

        /// <summary>
        /// This is the only method in this class that sends Term, even when it is empty. It returns
        /// Companion models from a GET of the "Companions" operation.
        /// </summary>
        public static async Task<List<CRM.Helpers.Models.Companion>> Companions(string Workspace, string Username, string Password, string Term = "", int Start = 0, int Limit = 100)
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

                // The address is resolved again on every call; nothing is cached. The
                // null-coalesce covers a null result, and the following check covers an empty
                // string, so Url is never empty when suffix is appended.
                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                // Ordinary failures are turned into an Exception below. The surrounding catch
                // rethrows with "throw;", so the original stack trace is kept.
                var result = await client.GetAsync<List<CRM.Helpers.Models.Companion>>(Url, "Companions", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Pages bank payments with a default Limit of 50. It sends only credentials and paging,
        /// with no filters.
        /// </summary>
        public static async Task<List<BankPayment>> Payments(string Workspace, string Username, string Password, int Start = 0, int Limit = 50)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.GetAsync<List<BankPayment>>(Url, "Payments", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Same parameters and result type as Payments; only the operation name "Receipts" differs,
        /// so the backend decides what is returned.
        /// </summary>
        public static async Task<List<BankPayment>> Receipts(string Workspace, string Username, string Password, int Start = 0, int Limit = 50)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.GetAsync<List<BankPayment>>(Url, "Receipts", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// POSTs the payments list as the request body, while credentials, Source and
        /// PaymentAccountId travel as URL parameters. PaymentAccountId is always sent, so the
        /// default 0 reaches the server as "0".
        /// </summary>
        public static async Task<ResponseModel> UpdatePayments(string Workspace, string Username, string Password, string Source, List<AppPayment> payments, string BankPassword = null, long PaymentAccountId = 0)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Source", Source);
                // BankPassword is added only when it is non-empty; a null or "" value leaves the
                // parameter out entirely. It is added as given and is not passed through the hash.
                if (!string.IsNullOrEmpty(BankPassword))
                    client.AddUrlParameter("BankPassword", BankPassword);
                client.AddUrlParameter("PaymentAccountId", PaymentAccountId);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.PostAsync<ResponseModel>(Url, "UpdatePayments", payments);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Uses a smaller default page (Limit 10) than the other list calls. It returns BankHoliday
        /// items.
        /// </summary>
        public static async Task<List<BankHoliday>> BankHolidays(string Workspace, string Username, string Password, int Start = 0, int Limit = 10)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.GetAsync<List<BankHoliday>>(Url, "BankHolidays", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// POSTs one PaymentAccount as the body. Type defaults to "Payment" and is always sent.
        /// </summary>
        public static async Task<ResponseModel> UpdatePaymentAccount(string Workspace, string Username, string Password, PaymentAccount paymentAccount, string Type = "Payment")
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Type", Type);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.PostAsync<ResponseModel>(Url, "UpdatePaymentAccount", paymentAccount);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Takes the same parameters as UpdatePaymentAccount, including the same "Payment" default
        /// for Type. The two calls differ only in the operation name "UpdateReceiptAccount", so a
        /// caller updating a receipt account may need to pass Type explicitly.
        /// </summary>
        public static async Task<ResponseModel> UpdateReceiptAccount(string Workspace, string Username, string Password, PaymentAccount paymentAccount, string Type = "Payment")
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Type", Type);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.PostAsync<ResponseModel>(Url, "UpdateReceiptAccount", paymentAccount);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Lists accounts filtered by Type, which defaults to "Payment" and is always sent, with a
        /// default page of 50.
        /// </summary>
        public static async Task<List<PaymentAccount>> PaymentAccounts(string Workspace, string Username, string Password, string Type = "Payment", int Start = 0, int Limit = 50)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Type", Type);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.GetAsync<List<PaymentAccount>>(Url, "PaymentAccounts", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Returns outstanding items for the given filters.
        /// </summary>
        public static async Task<List<Outstanding>> Outstanding(string Workspace, string Username, string Password, string SupplierId = "", string CustomerCode = "", string CompanionId = "", int Start = 0, int Limit = 50, double FromDiscount = 0, double ToDiscount = 0, DateTime? FromDate = null, DateTime? ToDate = null)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                // SupplierId and CustomerCode are optional filters, added only when non-empty.
                // With both empty, the request carries only credentials and paging.
                if (!string.IsNullOrEmpty(SupplierId))
                    client.AddUrlParameter("SupplierId", SupplierId);
                if (!string.IsNullOrEmpty(CustomerCode))
                    client.AddUrlParameter("CustomerCode", CustomerCode);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.GetAsync<List<Outstanding>>(Url, "Outstanding", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// This is a GET that returns a single ResponseModel rather than a list. SupplierId is
        /// always sent, even when empty, along with Type (default "PaymentSetup"), the Default flag
        /// and a page of up to 500.
        /// </summary>
        public static async Task<ResponseModel> PaymentConfig(string Workspace, string Username, string Password, string SupplierId = "", string Type = "PaymentSetup", bool Default = true, int Start = 0, int Limit = 500)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("Type", Type);
                client.AddUrlParameter("Default", Default);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.GetAsync<ResponseModel>(Url, "PaymentConfig", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// SupplierId has no default here and is always sent. The method returns
        /// DiscountProfileItems with a default Limit of 500.
        /// </summary>
        public static async Task<List<DiscountProfileItems>> DiscountProfiles(string Workspace, string Username, string Password, string SupplierId, int Start = 0, int Limit = 500)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("SupplierId", SupplierId);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.GetAsync<List<DiscountProfileItems>>(Url, "DiscountProfiles", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// POSTs the outstandings list as the body. BaseUrl is always sent as a URL parameter, so
        /// the default "" is still included.
        /// </summary>
        public static async Task<ResponseModel> UpdatePaymentLinks(string Workspace, string Username, string Password, List<Outstanding> outstandings, string BaseUrl = "")
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("BaseUrl", BaseUrl);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.PostAsync<ResponseModel>(Url, "UpdatePaymentLinks", outstandings);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// UniqueId is optional. With a value it narrows the result; with null the parameter is
        /// omitted and only credentials and paging are sent.
        /// </summary>
        public static async Task<List<PaymentLinks>> LinksForMe(string Workspace, string Username, string Password, Guid? UniqueId = null, int Start = 0, int Limit = 50)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                if (UniqueId.HasValue)
                    client.AddUrlParameter("UniqueId", UniqueId);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.GetAsync<List<PaymentLinks>>(Url, "LinksForMe", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Sends credentials and paging only. It differs from LinksForMe in its operation name and
        /// in having no UniqueId filter.
        /// </summary>
        public static async Task<List<PaymentLinks>> LinksSent(string Workspace, string Username, string Password, int Start = 0, int Limit = 50)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.GetAsync<List<PaymentLinks>>(Url, "LinksSent", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Unlike LinksForMe, UniqueId here is a non-nullable Guid and is always sent. A default
        /// Guid is therefore transmitted as the all-zero value rather than omitted.
        /// </summary>
        public static async Task<List<BankPaymentItems>> LinksPaymentDetails(string Workspace, string Username, string Password, Guid UniqueId, int Start = 0, int Limit = 500)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("UniqueId", UniqueId);
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.GetAsync<List<BankPaymentItems>>(Url, "LinksPaymentDetails", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// A POST with no body: everything, including AccountId, OTP and BankPassword, goes in URL
        /// parameters. OTP and BankPassword are always added even when empty, and BankPassword is
        /// not passed through the hash.
        /// </summary>
        public static async Task<ResponseModel> ForgetPassword(string Workspace, string Username, string Password, long AccountId, string OTP = "", string BankPassword = "")
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("AccountId", AccountId);
                client.AddUrlParameter("OTP", OTP);
                client.AddUrlParameter("BankPassword", BankPassword);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                // Called without a payload argument. The request therefore depends on whatever
                // ApiClient.PostAsync sends when no body is given.
                var result = await client.PostAsync<ResponseModel>(Url, "ForgetPassword");
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Has the same shape as Payments and Receipts, with a default page of 50. Only the
        /// operation name "ManualReceipts" differs.
        /// </summary>
        public static async Task<List<BankPayment>> ManualReceipts(string Workspace, string Username, string Password, int Start = 0, int Limit = 50)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.GetAsync<List<BankPayment>>(Url, "ManualReceipts", true);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Sends no paging or filter parameters. The Receipts list is posted as the body under the
        /// "UpdateManualReceipts" operation, and the server's ResponseModel is returned.
        /// </summary>
        public static async Task<ResponseModel> UpdateManualReceipts(string Workspace, string Username, string Password, List<BankPayment> Receipts)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Workspace", Workspace);
                client.AddUrlParameter("Username", Username);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));

                var Url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
                if (string.IsNullOrEmpty(Url))
                    Url = defaultUrl;

                Url = Url + suffix;

                var result = await client.PostAsync<ResponseModel>(Url, "UpdateManualReceipts", Receipts);
                if (result.Success)
                    return result.Data;
                else
                    throw new Exception(result.Content ?? result.Error);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
