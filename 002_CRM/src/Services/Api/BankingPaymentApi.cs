/*
 * Fetches payment lists from a fixed banking gateway endpoint. Each call builds its own ApiClient
 * and sends the caller's identifiers as URL parameters, with the password passed through
 * Utils.getHashSha256 first. A successful response returns its Data; a failed one becomes an
 * Exception.
 */
using System;
using System.Collections.Generic;
using CRM.Helpers;
using CRM.Helpers.Models;
using CRM.Services;
using CRM.Services.Api;

namespace CRM.Services.Api
{
    public static class BankingPaymentApi
    {
        /// <summary>
        /// Unlike PaymentApi, this address is fixed and is not resolved at call time.
        /// </summary>
        private const string Url = "https://banking.gateway.example/api/v1/Payment";

        /// <summary>
        /// Sends Bank, CorpId, UserId, the hashed password, Start and Limit as URL parameters, then
        /// issues a GET for the "Payments" operation.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<Payment>> Payments(string Bank, string CorpId, string UserId, string Password, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("Bank", Bank);
                client.AddUrlParameter("CorpId", CorpId);
                client.AddUrlParameter("UserId", UserId);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                // If the call fails, the exception message is the response content, or the error
                // text when the content is null.
                var result = await client.GetAsync<List<Payment>>(Url, "Payments", true);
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
        /// Identifies the caller by VPA and hashed password only, with no bank or corporate ids,
        /// and otherwise follows the same request-and-unwrap sequence as Payments.
        /// </summary>
        public static async System.Threading.Tasks.Task<List<Payment>> UPIPayments(string VPA, string Password, string Term = "", int Start = 0, int Limit = 100)
        {
            try
            {
                var client = new ApiClient();
                client.AddUrlParameter("VPA", VPA);
                client.AddUrlParameter("Password", Utils.getHashSha256(Password));
                client.AddUrlParameter("Start", Start);
                client.AddUrlParameter("Limit", Limit);

                var result = await client.GetAsync<List<Payment>>(Url, "UPIPayments", true);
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
