// Stand-in for the back-end's api/v2/User methods (the app's Services/Api/UserApi): login, push token,
// password reset by OTP, password change, distributor preferences, sign-up, profile and location.
// Login and Preferences answer GET, the rest POST, as UserApi sends them.
using System.Text.Json.Nodes;

namespace StandIn.Server;

public static class UserRoutes
{
    static readonly string[] Profile = ["Name", "City", "CityId", "StateId", "Address1", "Address2", "Address3", "Mobile", "Phone", "Email",
        "GSTIN", "PAN", "Dlno1", "Dlno2", "Dlno3", "Dlno4", "Bank", "IFSCCode", "AccountNumber", "VPA"];

    public static void Map(Api api)
    {
        api.Get("User/Login", c =>
        {
            var kind = c.Q("UserKind");
            if (!kind.Empty() && !c.User.Is("UserKind", kind)) throw new Refused(401, $"You are not registered as a {kind}!");
            return UserView(c);
        });

        api.Post("User/UpdateRegistration", c => { c.User.Set("Token", c.Q("Token")); return true; });

        api.Post("User/ForgetPassword", c =>
        {
            var u = c.S.FindUser(c.Q("Workspace"), c.Q("Username")) ?? throw new Refused(404, "No such Workspace / Username!");
            var key = $"{c.Q("Workspace")}/{c.Q("Username")}";
            if (c.Q("OTP").Empty())
            {
                string email = c.Q("Email"), mobile = c.Q("Mobile");
                if ((email.Empty() || !u.Is("Email", email)) && (mobile.Empty() || !u.Is("Mobile", mobile)))
                    throw new Refused(400, "Email / Mobile doesn't match the account!");
                c.S.NewOtp(key);
                return Store.Response("otp", "An OTP is sent to your registered Email / Mobile.");
            }
            if (!c.S.TakeOtp(key, c.Q("OTP"))) throw new Refused(400, "Invalid OTP!");
            return SetPassword(u, c.Q("NewPassword"));
        }, auth: false);

        api.Post("User/ChangePassword", c => SetPassword(c.User, c.Q("NewPassword")));

        api.Get("User/Preferences", c => c.S.Settings(c.Ws).Copy().Set("Workspace", c.Ws));

        api.Post("User/UpdatePreferences", c =>
        {
            if (!c.User.Is("UserKind", "Distributor")) throw new Refused(403, "Only the Distributor changes the Settings!");
            if (c.User["Settings"] is not JsonObject settings) c.User["Settings"] = settings = new JsonObject();
            foreach (var (k, v) in c.BodyObject.ToList()) if (k != "Workspace" && k != "WorkspaceId") settings.Set(k, v);
            return true;
        });

        api.Post("User/SignUp", c =>
        {
            var u = c.BodyObject;
            var mobile = u.S("Mobile");
            if (u.S("Name").Empty() || mobile.Empty()) throw new Refused(400, "Name and Mobile are required!");
            if (c.S.All("Users").Any(x => x.Is("Mobile", mobile))) throw new Refused(409, "This Mobile is already registered!");
            if (c.Q("OTP").Empty())
                return new JsonObject().Set("Status", "success").Set("VerificationCode", c.S.NewOtp("signup/" + mobile)).Set("Message", "A verification code is sent to " + mobile);
            if (!c.S.TakeOtp("signup/" + mobile, c.Q("OTP"))) throw new Refused(400, "Invalid OTP!");
            var stem = new string(u.S("Name").ToLowerInvariant().Where(char.IsAsciiLetterOrDigit).Take(12).ToArray());
            var username = stem.Empty() ? "user1" : stem;
            for (int i = 1; c.S.All("Users").Any(x => x.Is("Username", username)); i++) username = stem + i;
            // No password yet: the new user sets one with Forgot Password (OTP to this mobile).
            c.S.Add("Users", new JsonObject().From(u, Profile).Set("Id", c.S.NextId("Users")).Set("Workspace", username).Set("Username", username)
                .Set("UserKind", "Retailer").Set("IsApproved", false));
            return new JsonObject().Set("Status", "success").Set("UserId", username).Set("Message", "Signed up");
        }, auth: false);

        api.Post("User/UpdateProfile", c =>
        {
            var u = c.BodyObject;
            foreach (var k in Profile) if (u[k] != null) c.User.Set(k, u[k]);
            return true;
        });

        api.Post("User/UpdateMyLocation", c => { c.User.Set("Longitude", c.Num("Longitude")).Set("Latitude", c.Num("Latitude")); return true; });
    }

    static JsonObject SetPassword(JsonObject u, string password)
    {
        if (password.Empty()) throw new Refused(400, "Password is Required!");
        u.Set("PasswordHash", Store.HashOf(password)).Set("ChangePasswordOnLogon", false);
        return Store.Response("success", "Password Updated Successful!");
    }

    /// <summary>The user as Login answers it (Models.User), with a salesman's flags from his workspace's settings.</summary>
    static JsonObject UserView(Ctx c)
    {
        var v = c.User.Copy("PasswordHash", "Settings", "Token").Set("UserId", c.Username);
        var st = c.S.Settings(c.Ws);
        if (c.IsSalesman)
            v.Set("ShowStock", st.B("ShowStocktoSalesman")).Set("DoNotShowScheme", st.B("DoNotShowSchemetoSalesmen")).Set("ShowHalfScheme", st.B("ShowHalfSchemetoSalesmen"))
             .Set("DoNotShowOutstanding", st.B("DoNotShowOutstandingtoSalesmen")).Set("DoNotShowPrice", st.B("DoNotShowPricetoSalesmen"));
        if (!c.IsRetailer) v.Set("EnableSchemeEdit", st.B("EnableSchemeEdit")).Set("EnableSchemePEdit", st.B("EnableSchemePEdit"));
        return v;
    }
}
