/*
 * Posts a UserRegistration to one of two actions, Signin or PayNow, at one fixed HTTPS base and
 * returns the UserRegistration from the response. Unlike the other API classes here, it adds no
 * credential parameters and does no base-URL lookup. A failed response becomes an Exception
 * carrying its content or error.
 */
using CRM.Helpers;
using CRM.Helpers.Models;
using System;
using System.Threading.Tasks;

namespace CRM.Services.Api
{
    public static class ICICIApi
    {
        /// <summary>
        /// Fixed base with no trailing slash; the action name is given to the client separately and
        /// is not appended to this string.
        /// </summary>
        private const string Url = "https://banking.vendor-api.example/api/v1/ICICI";
        public static async Task<UserRegistration> Signin(UserRegistration user)
        {
            try
            {
                ApiClient client = new ApiClient();

                var x = await client.PostAsync<UserRegistration>($"{Url}", "Signin", user);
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
        public static async Task<UserRegistration> PayNow(UserRegistration user)
        {
            try
            {
                ApiClient client = new ApiClient();

                var x = await client.PostAsync<UserRegistration>($"{Url}", "PayNow", user);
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
