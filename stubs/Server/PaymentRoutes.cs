// Stand-in for the back-end's api/v2/Payment methods (the app's Services/Api/PaymentApi): payments made and received,
// manual receipts, bank (NACH/receipt) accounts, encrypted payment configuration, discount profiles, bank holidays
// and payment links.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIn.Server;

public static class PaymentRoutes
{
    public static void Map(Api api)
    {
        api.Get("Payment/Companions", c => c.Page(CompanionRoutes.Companions(c, c.Mappings())));
        api.Get("Payment/Outstanding", c => c.Page(CompanionRoutes.Bills(c)));

        // Online payments: a retailer's are those it made, a distributor's those it received.
        api.Get("Payment/Payments", c => c.Page(Online(c, c.IsRetailer)));
        api.Get("Payment/Receipts", c => c.Page(Online(c, !c.IsRetailer)));
        api.Get("Payment/ManualReceipts", c => c.Page(c.Rows("ManualReceipts").OrderByDescending(x => x.Row.D("Date"))
            .Select(x => x.Row.Copy("Code").Set("BuyerId", c.BuyerId(x.M)).Set("Buyer", x.M.S("Name")).Set("Supplier", c.S.NameOf(x.M.S("SupplierId"))))));

        api.Post("Payment/UpdateManualReceipts", c =>
        {
            if (c.IsRetailer) throw new Refused(403, "Only a distributor or its salesman records receipts!");
            foreach (var r in c.BodyList.Where(r => !c.S.All("ManualReceipts").Any(x => !r.S("UniqueId").Empty() && x.Is("UniqueId", r.S("UniqueId")))))
            {
                var m = c.Mappings().FirstOrDefault(m => m.Is("Code", r.S("BuyerId"))) ?? throw new Refused(400, "Select Customer!");
                if (r.N("Amount") <= 0) throw new Refused(400, "Amount is Required!");
                Receive(c, m, r.N("Amount"), r.S("AgainstOf"), (int)r.N("ModeOfPayment"), r.S("Bank"), r.S("ChequeNumber"), r.S("UniqueId"));
            }
            return Store.Response("Success", "Receipt updated successful!");
        });

        api.Post("Payment/UpdatePayments", c =>
        {
            if (!c.IsRetailer) throw new Refused(403, "Only a retailer pays its suppliers here!");
            var source = c.Q("Source");
            bool nach = source.Equals("NACH", StringComparison.OrdinalIgnoreCase);
            if (nach)
            {
                var account = Accounts(c, "Payment").FirstOrDefault(a => a.L("Id") == c.Long("PaymentAccountId")) ?? throw new Refused(404, "No such bank account!");
                if (!account.Is("Status", "Success")) throw new Refused(400, "This bank account is not active yet!");
                if (account.S("BankPassword") != c.Q("BankPassword")) throw new Refused(401, "Bank Password Mismatch!");
            }
            var payments = c.BodyList;
            if (payments.Count == 0) throw new Refused(400, "Nothing to pay!");
            foreach (var p in payments)
            {
                var m = c.Mappings().FirstOrDefault(m => m.Is("SupplierId", p.S("SupplierId"))) ?? throw new Refused(400, $"You are not a customer of '{p.S("SupplierId")}'!");
                if (p.N("PaymentAmount") <= 0) throw new Refused(400, "Nothing to pay!");
                var txn = Store.NextNumber("TXN", c.S.All("Payments").Select(x => x.S("TransactionId")));
                var status = nach ? "Scheduled" : "Initiated";
                p.Set("TransationId", txn).Set("PaymentDate", nach ? ValueDate(c.S) : DateTime.Now).Set("Status", status).Set("PaymentAccountId", nach ? c.Long("PaymentAccountId") : null);
                c.S.Add("Payments", new JsonObject().Set("Id", c.S.NextId("Payments")).Set("UniqueId", Guid.NewGuid()).Set("SupplierId", m.S("SupplierId")).Set("Code", m.S("Code"))
                    .Set("Date", DateTime.Now).Set("PaymentDate", p["PaymentDate"]).Set("Amount", p.N("PaymentAmount")).Set("Status", status).Set("Source", source)
                    .Set("TransactionId", txn).Set("InboundStatus", "Pending").Set("OutboundStatus", status).Set("Items", p["Items"]));
                // A link whose bills are all in this payment is paid, once the payment is scheduled: a gateway's is only initiated.
                var docs = p.Items("Items").Select(i => i.S("DocumentNumber")).ToHashSet(StringComparer.OrdinalIgnoreCase);
                foreach (var link in c.S.All("PaymentLinks").Where(l => status != "Initiated" && l.Is("SupplierId", m.S("SupplierId")) && l.Is("Code", m.S("Code"))
                    && (l.S("Status").Empty() || l.Is("Status", "LinkOpened")) && Bills(l).All(docs.Contains)))
                    link.Set("Status", "Paid").Set("TransationId", txn).Set("ReceivedAmount", p.N("PaymentAmount"));
            }
            return Store.Response("Success", nach ? "Payment scheduled" : "Payment initiated", data: JsonSerializer.Serialize(payments, J.Options),
                transactionId: payments[0].S("TransationId"));
        });

        api.Get("Payment/BankHolidays", c => c.Page(c.S.All("BankHolidays").Where(h => h.D("Date") >= DateTime.Today).OrderBy(h => h.D("Date"))));
        api.Get("Payment/PaymentAccounts", c => c.Page(Accounts(c, c.Q("Type")).Select(a => a.Copy("BankPassword", "VerifyAmount"))));

        // A NACH account: active once the bank's mandate page (a URL the app opens) is visited.
        api.Post("Payment/UpdatePaymentAccount", c =>
        {
            var a = Required(c.BodyObject, "CustomerName", "Bank", "AccountNumber", "IFSCCode", "BankPassword");
            var id = c.S.NextId("PaymentAccounts");
            c.S.Add("PaymentAccounts", a.Copy("Id").Set("Id", id).Set("UserId", c.Ws).Set("Type", "Payment").Set("PaymentType", "NACH").Set("Date", DateTime.Now).Set("Status", "Pending"));
            return Store.Response("Success", $"{c.Http.Request.Scheme}://{c.Http.Request.Host}/api/v2/Payment/Mandate?Id={id}", "Url");
        });
        api.Get("Payment/Mandate", c =>
        {
            var a = c.S.All("PaymentAccounts").FirstOrDefault(a => a.L("Id") == c.Long("Id") && a.Is("Type", "Payment")) ?? throw new Refused(404, "No such mandate!");
            a.Set("Status", "Success").Set("UMRN", a.S("UMRN") ?? $"UMRN{a.L("Id"):D10}").Set("StartDate", DateTime.Today);
            return Results.Content($"<html><body><h3>Mandate registered</h3><p>{a.S("Bank")} A/c {a.S("AccountNumber")}, UMRN {a.S("UMRN")}</p></body></html>", "text/html");
        }, auth: false);

        // A receipt account: the first call deposits a small amount, the second (with that Amount) verifies it.
        api.Post("Payment/UpdateReceiptAccount", c =>
        {
            var a = Required(c.BodyObject, "CustomerName", "Bank", "AccountNumber", "IFSCCode");
            var known = a["Id"] == null ? null : Accounts(c, "Receipt").FirstOrDefault(x => x.L("Id") == a.L("Id"));
            if (known == null)
            {
                var deposit = RandomNumberGenerator.GetInt32(101, 1000) / 100.0;
                known = c.S.Add("PaymentAccounts", a.Copy("Id", "Amount").Set("Id", c.S.NextId("PaymentAccounts")).Set("UserId", c.Ws).Set("Type", "Receipt")
                    .Set("Date", DateTime.Now).Set("Status", "Pending").Set("VerifyAmount", deposit));
                c.S.Log($"Verification deposit for account {known.L("Id")} ({a.S("AccountNumber")}): {deposit:0.00}");
                return Store.Response("Success", "We have deposited some random amount in your account", "IMPS", known.Copy("VerifyAmount").ToJsonString(J.Options));
            }
            if (Math.Abs(a.N("Amount") - known.N("VerifyAmount")) > 0.001) throw new Refused(400, "The amount doesn't match our deposit!");
            known.Set("Status", "Success").Remove("VerifyAmount");
            return Store.Response("Success", "Your account is verified!");
        });

        api.Post("Payment/ForgetPassword", c =>
        {
            var a = Accounts(c, "Payment").FirstOrDefault(a => a.L("Id") == c.Long("AccountId")) ?? throw new Refused(404, "No such bank account!");
            var key = $"account/{a.L("Id")}";
            if (c.Q("OTP").Empty()) { c.S.NewOtp(key); return Store.Response("otp", "An OTP is sent to your registered Email / Mobile."); }
            if (!c.S.TakeOtp(key, c.Q("OTP"))) throw new Refused(400, "Invalid OTP!");
            if (c.Q("BankPassword").Empty()) throw new Refused(400, "Password is required");
            a.Set("BankPassword", c.Q("BankPassword"));
            return Store.Response("Success", "Password Reset Successful!");
        });

        // Data: the JSON list of PaymentConfig, AES-CBC encrypted with key and IV from the tail of the password hash
        // the call sends (as Helpers/Aes.cs decrypts it), in base64.
        api.Get("Payment/PaymentConfig", c =>
        {
            var owner = c.IsRetailer && !c.Q("SupplierId").Empty() ? c.Supplier(c.Q("SupplierId")) : c.Ws;
            var configs = c.Page(c.S.All("PaymentConfigs").Where(p => p.Is("Workspace", owner) && (c.Q("Type").Empty() || p.Is("Type", c.Q("Type")))
                && (c.Flag("Default") != true || p.B("Default"))).Select(p => p.Copy("Workspace")));
            var hash = c.Q("Password");
            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(hash[^32..]);
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(configs, J.Options)), Encoding.UTF8.GetBytes(hash[^16..]));
            return Store.Response("Success", $"{configs.Count} payment configuration(s)", data: Convert.ToBase64String(cipher));
        });

        api.Get("Payment/DiscountProfiles", c =>
        {
            var supplier = c.Supplier(c.Q("SupplierId"));
            return c.Page(c.S.All("DiscountProfiles").Where(p => p.Is("SupplierId", supplier))
                .SelectMany(p => p.Items("Items").Select(i => i.Copy().Set("DiscountProfileId", p.L("Id")))).OrderBy(i => i.N("Days")));
        });

        api.Post("Payment/UpdatePaymentLinks", c =>
        {
            if (c.IsRetailer) throw new Refused(403, "Only a distributor sends payment links!");
            var open = CompanionRoutes.Bills(c);
            var picked = c.BodyList.Select(b => (b, bill: open.FirstOrDefault(x => x.Is("DocumentNumber", b.S("DocumentNumber")) && (b.S("Code").Empty() || x.Is("Code", b.S("Code"))))
                ?? throw new Refused(400, $"Bill {b.S("DocumentNumber")} is not outstanding!"))).ToList();
            if (picked.Count == 0) throw new Refused(400, "You need to select some bills for Link!");
            if (picked.Select(x => x.bill.S("Code")).Distinct(StringComparer.OrdinalIgnoreCase).Count() > 1) throw new Refused(400, "A link is for the bills of one customer!");
            var id = Guid.NewGuid();
            var url = $"{(c.Q("BaseUrl").Empty() ? "applinks://livecommerce.example" : c.Q("BaseUrl").TrimEnd('/'))}/payment/r/{id}";
            var pending = picked.Sum(x => x.bill.N("PendingAmount"));
            c.S.Add("PaymentLinks", new JsonObject().Set("UniqueId", id).Set("SupplierId", c.Ws).Set("Code", picked[0].bill.S("Code"))
                .Set("BillNumber", string.Join(",", picked.Select(x => x.bill.S("DocumentNumber")))).Set("PendingAmount", pending)
                .Set("Amount", Math.Round(pending - picked.Sum(x => x.b.N("DiscountAmount")), 2)).Set("DiscountPerc", picked.Max(x => x.b.N("Discount")))
                .Set("Date", DateTime.Today).Set("CreatedOn", DateTime.Now).Set("Url", url).Set("Status", null));
            return Store.Response("Success", url, "Url");
        });

        // A retailer's links are those it received; a distributor's those it sent. Opening one by UniqueId marks it opened.
        api.Get("Payment/LinksForMe", c => c.Page(Links(c, c.IsRetailer).Where(l => c.Q("UniqueId").Empty() || l.Is("UniqueId", c.Q("UniqueId")))
            .Select(l => { if (!c.Q("UniqueId").Empty() && l.S("Status").Empty()) l.Set("Status", "LinkOpened"); return LinkView(c, l); })));
        api.Get("Payment/LinksSent", c => c.Page(Links(c, !c.IsRetailer).Select(l => LinkView(c, l))));
    }

    /// <summary>Records money received from a customer: the bills named in againstOf (or the oldest) are paid down and the ledger credited.</summary>
    public static JsonObject Receive(Ctx c, JsonObject m, double amount, string againstOf, int mode, string bank, string cheque, string uniqueId = null)
    {
        var named = (againstOf ?? "").Split([',', '~'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var left = amount;
        foreach (var b in c.S.All("Outstanding").Where(b => b.Is("SupplierId", m.S("SupplierId")) && b.Is("Code", m.S("Code")) && b.N("PendingAmount") > 0
            && (named.Length == 0 || named.Contains(b.S("DocumentNumber"), StringComparer.OrdinalIgnoreCase))).OrderBy(b => b.D("DocumentDate")).ToList())
        {
            var pay = Math.Min(left, b.N("PendingAmount"));
            b.Set("PendingAmount", Math.Round(b.N("PendingAmount") - pay, 2));
            left -= pay;
        }
        var how = mode == 2 ? $"Cheque {cheque} {bank}".Trim() : "Cash";
        c.S.Add("Ledger", new JsonObject().Set("SupplierId", m.S("SupplierId")).Set("Code", m.S("Code")).Set("Date", DateTime.Now).Set("CRAmount", amount)
            .Set("Remarks", $"Receipt by {how}{(againstOf.Empty() ? "" : " against " + againstOf)}"));
        return c.S.Add("ManualReceipts", new JsonObject().Set("Id", c.S.NextId("ManualReceipts")).Set("UniqueId", uniqueId ?? Guid.NewGuid().ToString())
            .Set("SupplierId", m.S("SupplierId")).Set("Code", m.S("Code")).Set("Date", DateTime.Now).Set("Amount", amount).Set("ModeOfPayment", mode)
            .Set("AgainstOf", againstOf).Set("Bank", bank).Set("ChequeNumber", cheque).Set("Status", "Received").Set("UserId", c.Username)
            .Set("TransactionId", Store.NextNumber("RC", c.S.All("ManualReceipts").Select(r => r.S("TransactionId")))));
    }

    static IEnumerable<JsonObject> Online(Ctx c, bool mine) => mine
        ? c.Rows("Payments").OrderByDescending(x => x.Row.D("Date")).Select(x => x.Row.Copy("Code", "Items").Set("Supplier", c.S.NameOf(x.M.S("SupplierId")))
            .Set("Buyer", x.M.S("Name")).Set("BuyerId", c.BuyerId(x.M)).Set("PayerId", x.M.S("BuyerId")).Set("PayeeId", x.M.S("SupplierId")).Set("PaymentAmount", x.Row.N("Amount")))
        : [];

    static IEnumerable<JsonObject> Accounts(Ctx c, string type) =>
        c.S.All("PaymentAccounts").Where(a => a.Is("UserId", c.Ws) && (type.Empty() || a.Is("Type", type)));

    static JsonObject Required(JsonObject a, params string[] fields)
    {
        var missing = fields.Where(f => a.S(f).Empty()).ToList();
        if (missing.Count > 0) throw new Refused(400, string.Join("\r\n", missing.Select(f => f + " is required!")));
        if (!a.B("IsAgreedTerms")) throw new Refused(400, "You must be agreed to the Terms of Services!");
        return a;
    }

    static IEnumerable<JsonObject> Links(Ctx c, bool mine) => mine
        ? c.Rows("PaymentLinks").Select(x => x.Row).OrderByDescending(l => l.D("CreatedOn")) : [];

    static JsonObject LinkView(Ctx c, JsonObject l)
    {
        var m = c.S.All("Mappings").First(m => m.Is("SupplierId", l.S("SupplierId")) && m.Is("Code", l.S("Code")));
        return l.Copy("Code").Set("Supplier", c.S.NameOf(l.S("SupplierId"))).Set("BuyerId", m.S("BuyerId")).Set("BuyerCode", m.S("Code")).Set("Buyer", m.S("Name"));
    }

    static string[] Bills(JsonObject link) => (link.S("BillNumber") ?? "").Split([",", "~~"], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>The NACH debit day: the next working day (no Sunday, 2nd/4th Saturday or bank holiday).</summary>
    static DateTime ValueDate(Store s)
    {
        var d = DateTime.Today.AddDays(1);
        while (d.DayOfWeek == DayOfWeek.Sunday || (d.DayOfWeek == DayOfWeek.Saturday && (d.Day - 1) / 7 is 1 or 3) || s.All("BankHolidays").Any(h => h.D("Date") == d))
            d = d.AddDays(1);
        return d;
    }
}
