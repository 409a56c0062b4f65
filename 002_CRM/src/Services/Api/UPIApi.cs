/*
 * Posts a UserRegistration object to a fixed payments address for two actions, sign-in and
 * pay-now, and returns the UserRegistration the server sends back. Unlike the other API classes,
 * it resolves no base address and adds no credential URL parameters. The user object itself is the
 * request body. A failed result becomes an Exception with the response content or error text.
 */
using System;
using CRM.Helpers;
using CRM.Helpers.Models;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CRM.Services.Api
{
    public static class UPIApi
    {
        /// <summary>
        /// Complete address used as is. No lookup or fallback applies here.
        /// </summary>
        const string Url = "https://payments.example/api/v1/UPI";

        public static async Task<UserRegistration> Signin(UserRegistration user)
        {
            try
            {
                ApiClient client = new ApiClient();
                // The caller's user object is sent as the body, and the reply is a new
                // UserRegistration rather than the one passed in.
                var result = await client.PostAsync<UserRegistration>(Url, "Signin", user);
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

        public static async Task<UserRegistration> PayNow(UserRegistration user)
        {
            try
            {
                ApiClient client = new ApiClient();
                // Same request as Signin with the "PayNow" action.
                var result = await client.PostAsync<UserRegistration>(Url, "PayNow", user);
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
