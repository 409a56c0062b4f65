using CRM.Helpers;
using CRM.Helpers.Models;
using System;
using System.Threading.Tasks;

namespace CRM.Services.Api
{
    /// <summary>
    /// The user's account: login, push registration, passwords, preferences, sign-up, profile and
    /// location. Passwords, the new ones included, go as their SHA-256 hex.
    /// </summary>
    public static class UserApi
    {
        private const string defaultUrl = "http://app.example/";
        private const string lbUrl = "http://lb.example:9000/";
        private const string key = "app";
        private const string suffix = "api/v2/User";

        /// <summary>
        /// The load-balancer lookup goes first, with the default as fallback. The base must end in
        /// "/" because suffix has no leading slash, e.g. base + suffix ends in ".../api/v2/User".
        /// </summary>
        private static async Task<string> Url()
        {
            var url = await ApiCommon.GetUrl(key, lbUrl) ?? defaultUrl;
            // The ?? only catches null, so this check covers an empty string from the lookup.
            if (string.IsNullOrEmpty(url))
                url = defaultUrl;
            return url + suffix;
        }

        /// <summary>
        /// Credentials travel as URL parameters on every authenticated call. The password is only
        /// ever sent as its SHA-256 hash.
        /// </summary>
        private static ApiClient Client(string Workspace, string Username, string Password)
        {
            var client = new ApiClient();
            client.AddUrlParameter("Workspace", Workspace);
            client.AddUrlParameter("Username", Username);
            client.AddUrlParameter("Password", Utils.getHashSha256(Password));
            return client;
        }

        /// <summary>
        /// Failure throws, and the server's Content wins over Error, so its message reaches the
        /// caller.
        /// </summary>
        private static T Data<T>(ApiResult<T> result)
        {
            if (result.Success)
                return result.Data;
            throw new Exception(result.Content ?? result.Error);
        }

        public static async Task<User> Login(string Workspace, string Username, string Password, string UserKind)
        {
            var client = Client(Workspace, Username, Password);
            client.AddUrlParameter("UserKind", UserKind);
            return Data(await client.GetAsync<User>(await Url(), "Login"));
        }

        public static async Task UpdateRegistration(string Workspace, string Username, string Password, string UserKind, string Token)
        {
            var client = Client(Workspace, Username, Password);
            client.AddUrlParameter("UserKind", UserKind);
            client.AddUrlParameter("Token", Token);
            // The returned bool is dropped; only a failed call matters here, and it throws.
            Data(await client.PostAsync<bool>(await Url(), "UpdateRegistration"));
        }

        /// <summary>
        /// Without OTP and NewPassword it asks for an OTP (Status "otp"); with them it sets the
        /// new password (Status "success").
        /// </summary>
        public static async Task<ResponseModel> ForgetPassword(string Workspace, string Username, string Email, string Mobile, string OTP, string NewPassword)
        {
            // No current password exists here, so the account is identified by workspace,
            // username, email and mobile.
            var client = new ApiClient();
            client.AddUrlParameter("Workspace", Workspace);
            client.AddUrlParameter("Username", Username);
            client.AddUrlParameter("Email", Email);
            client.AddUrlParameter("Mobile", Mobile);
            client.AddUrlParameter("OTP", OTP);
            client.AddUrlParameter("NewPassword", Utils.getHashSha256(NewPassword));
            return Data(await client.PostAsync<ResponseModel>(await Url(), "ForgetPassword"));
        }

        public static async Task<ResponseModel> ChangePassword(string Workspace, string Username, string Password, string NewPassword)
        {
            var client = Client(Workspace, Username, Password);
            client.AddUrlParameter("NewPassword", Utils.getHashSha256(NewPassword));
            return Data(await client.PostAsync<ResponseModel>(await Url(), "ChangePassword"));
        }

        public static async Task<Settings> Preferences(string Workspace, string Username, string Password)
        {
            return Data(await Client(Workspace, Username, Password).GetAsync<Settings>(await Url(), "Preferences"));
        }

        public static async Task<bool> UpdatePreferences(string Workspace, string Username, string Password, Settings settings)
        {
            return Data(await Client(Workspace, Username, Password).PostAsync<bool>(await Url(), "UpdatePreferences", settings));
        }

        /// <summary>
        /// Without OTP the answer carries the VerificationCode sent to the user; with it the
        /// account is made and the answer carries its UserId.
        /// </summary>
        public static async Task<SignupResponse> SignUp(User user, string OTP)
        {
            // Sign-up carries no credentials; the user goes in the body and only OTP rides the
            // URL.
            var client = new ApiClient();
            client.AddUrlParameter("OTP", OTP);
            return Data(await client.PostAsync<SignupResponse>(await Url(), "SignUp", user));
        }

        public static async Task<bool> UpdateProfile(string Workspace, string Username, string Password, string UserKind, User user)
        {
            var client = Client(Workspace, Username, Password);
            client.AddUrlParameter("UserKind", UserKind);
            return Data(await client.PostAsync<bool>(await Url(), "UpdateProfile", user));
        }

        public static async Task<bool> UpdateMyLocation(string Workspace, string Username, string Password, double Longitude, double Latitude)
        {
            var client = Client(Workspace, Username, Password);
            // Longitude is added before Latitude, unlike the usual latitude-first order.
            client.AddUrlParameter("Longitude", Longitude);
            client.AddUrlParameter("Latitude", Latitude);
            return Data(await client.PostAsync<bool>(await Url(), "UpdateMyLocation"));
        }
    }
}
