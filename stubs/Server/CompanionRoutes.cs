// Stand-in for the back-end's api/v2/Companion methods (the app's Services/Api/CompanionApi): companions and
// their mappings, requests, locations, outstanding bills and the ledger, with their PDFs.
using System.Text.Json.Nodes;

namespace StandIn.Server;

public static class CompanionRoutes
{
    public static void Map(Api api)
    {
        api.Get("Companion/MyCompanions", c => c.Page(Companions(c, c.Mappings().Where(m =>
            c.Q("CompanionWorkspace").Empty() || m.Is(c.IsRetailer ? "SupplierId" : "BuyerId", c.Q("CompanionWorkspace"))))));
        api.Get("Companion/MyMappings", c => c.Page(Companions(c, c.Mappings().Where(m => !m.S("BuyerId").Empty()))));

        // Registered users one can connect with: distributors for a retailer, retailers for the others.
        api.Get("Companion/FindUsers", c => c.Page(c.S.All("Users")
            .Where(u => u.Is("UserKind", c.IsRetailer ? "Distributor" : "Retailer") && c.Match(u, "Name", "Username", "City"))
            .OrderBy(u => u.S("Name")).Select(c.UserCompanion)));

        // Requests the caller sent (a retailer) or received (a distributor), shown as the other party.
        api.Get("Companion/PendingRequest", c => c.Page(c.S.All("Requests")
            .Where(r => r.Is("From", c.Ws) || r.Is("To", c.Ws))
            .Select(r => c.S.Principal(r.Is("From", c.Ws) ? r.S("To") : r.S("From"))).Where(u => u != null && c.Match(u, "Name", "Username"))
            .Select(c.UserCompanion)));

        api.Post("Companion/SentRequest", c =>
        {
            var to = c.S.Principal(c.Q("RequesteeId"));
            if (to == null || !to.Is("UserKind", "Distributor") || c.Mapping(to.S("Username"), c.Ws) != null) return false;
            if (!c.S.All("Requests").Any(r => r.Is("From", c.Ws) && r.Is("To", to.S("Username"))))
                c.S.Add("Requests", new JsonObject().Set("From", c.Ws).Set("To", to.S("Username")).Set("Date", DateTime.Now));
            return true;
        });

        // A distributor adds a registered retailer to its customers (and so answers its request).
        api.Post("Companion/UpdateMapping", c =>
        {
            var u = c.S.Principal(c.Q("CompanionId"));
            if (c.IsRetailer || u == null || !u.Is("UserKind", "Retailer")) return false;
            var code = c.Q("CompanionCode");
            var m = c.Mapping(c.Ws, u.S("Username"));
            if (m == null)
                m = c.S.Add("Mappings", new JsonObject().From(u, "Name", "Address1", "Address2", "Address3", "City", "Phone", "Email", "GSTIN", "PAN", "Longitude", "Latitude")
                    .Set("Id", c.S.NextId("Mappings")).Set("SupplierId", c.Ws).Set("BuyerId", u.S("Username")).Set("Cell", u.S("Mobile"))
                    .Set("Dlic1", u.S("Dlno1")).Set("Dlic2", u.S("Dlno2"))
                    .Set("Code", code.Empty() ? Store.NextNumber("C", c.S.All("Mappings").Where(x => x.Is("SupplierId", c.Ws)).Select(x => x.S("Code"))) : code));
            else if (!code.Empty()) m.Set("Code", code);
            m.Set("LastUpdated", DateTime.Now);
            c.S.Root.List("Requests").OfType<JsonObject>().Where(r => r.Is("From", u.S("Username")) && r.Is("To", c.Ws)).ToList()
                .ForEach(r => c.S.Root.List("Requests").Remove(r));
            return true;
        });

        api.Post("Companion/UpdateLocation", c =>
        {
            var m = c.IsRetailer ? null : c.Mappings().FirstOrDefault(m => m.Is("Code", c.Q("CompanionCode")));
            m?.Set("Longitude", c.Num("Longitude")).Set("Latitude", c.Num("Latitude")).Set("LastUpdated", DateTime.Now);
            return m != null;
        });

        api.Get("Companion/CompanionByUsername", c => Lookup(c, false));
        api.Get("Companion/CompanionByCode", c => Lookup(c, true));
        api.Get("Companion/LastUpdated", c => c.Mappings().Select(m => m.D("LastUpdated")).Max() is DateTime d ? J.Dt(d) : null);

        // One row per companion with its total (the app reads the first row, or matches Code == BuyerId).
        api.Get("Companion/Outstanding", c => c.Page(Bills(c).GroupBy(b => (b.S("SupplierId"), b.S("Code"))).Select(g => g.First()
            .Copy("DocumentNumber", "DocumentDate", "CummTotal").Set("Amount", g.Sum(b => b.N("Amount"))).Set("PendingAmount", g.Sum(b => b.N("PendingAmount"))))));
        api.Get("Companion/OutstandingBillWise", c => c.Page(Bills(c)));
        api.Get("Companion/OutstandingBillWisePdf", c => Pdf(c, "Outstanding", ["Bill #", "Date", "Amount", "Pending", "Total"],
            c.Page(Bills(c)).Select(b => new[] { b.S("DocumentNumber"), Day(b.D("DocumentDate")), Amt(b.N("Amount")), Amt(b.N("PendingAmount")), Amt(b.N("CummTotal")) })));
        api.Get("Companion/Ledger", c => c.Page(Ledger(c)));
        api.Get("Companion/LedgerPdf", c => Pdf(c, "Ledger", ["Date", "Particulars", "Debit", "Credit", "Balance"],
            c.Page(Ledger(c)).Select(l => new[] { Day(l.D("Date")), l.S("Remarks"), Amt(l.N("DRAmount")), Amt(l.N("CRAmount")), Amt(l.N("Balance")) })));
    }

    public static IEnumerable<JsonObject> Companions(Ctx c, IEnumerable<JsonObject> mappings) =>
        mappings.Select(c.Companion).Where(x => c.Match(x, "Name", "Code", "UserId")).OrderBy(x => x.S("Name"));

    /// <summary>A companion by the username or customer code the app holds; a registered user otherwise.</summary>
    static JsonObject Lookup(Ctx c, bool codeFirst)
    {
        var code = c.Q("Code");
        var byUser = c.Mappings().FirstOrDefault(m => m.Is(c.IsRetailer ? "SupplierId" : "BuyerId", code));
        var byCode = c.Mappings().FirstOrDefault(m => m.Is("Code", code));
        var m = codeFirst ? byCode ?? byUser : byUser ?? byCode;
        if (m != null) return c.Companion(m);
        var u = c.S.Principal(code) ?? (c.User.Is("Username", code) ? c.User : null);
        return u != null ? c.UserCompanion(u) : throw new Refused(404, $"No companion '{code}'!");
    }

    /// <summary>Unpaid bills in scope, oldest first, with the running total per companion.</summary>
    public static List<JsonObject> Bills(Ctx c)
    {
        var rows = new List<JsonObject>();
        foreach (var g in c.Rows("Outstanding", c.Q("SupplierId"), c.Q("CustomerCode")).Where(x => x.Row.N("PendingAmount") > 0).GroupBy(x => x.M))
        {
            double total = 0;
            foreach (var (b, m) in g.OrderBy(x => x.Row.D("DocumentDate")))
                rows.Add(b.Copy().Set("BuyerId", m.S("Code")).Set("CompanionId", c.IsRetailer ? m.S("SupplierId") : m.S("BuyerId"))
                    .Set("CummTotal", Math.Round(total += b.N("PendingAmount"), 2)));
        }
        return rows;
    }

    /// <summary>Ledger lines in scope, by date, with the running balance (debit less credit) per companion.</summary>
    static List<JsonObject> Ledger(Ctx c)
    {
        var rows = new List<JsonObject>();
        foreach (var g in c.Rows("Ledger", c.Q("SupplierId"), c.Q("CustomerCode")).GroupBy(x => x.M))
        {
            double balance = 0;
            foreach (var (l, m) in g.OrderBy(x => x.Row.D("Date")))
                rows.Add(l.Copy("SupplierId", "Code").Set("UserId", m.S("SupplierId")).Set("CompanionCode", m.S("Code")).Set("CompanionId", m.S("BuyerId"))
                    .Set("Balance", Math.Round(balance += l.N("DRAmount") - l.N("CRAmount"), 2)));
        }
        return rows;
    }

    static string Day(DateTime? d) => d?.ToString("dd-MM-yyyy") ?? "";
    static string Amt(double a) => a == 0 ? "" : a.ToString("0.00");

    /// <summary>Models.ExportPdf: the rows as a PDF, its bytes in base64.</summary>
    static JsonObject Pdf(Ctx c, string what, string[] head, IEnumerable<string[]> rows)
    {
        var m = c.Scope(c.Q("SupplierId"), c.Q("CustomerCode")).FirstOrDefault() ?? throw new Refused(404, "No such companion!");
        var title = $"{what}: {m.S("Name")} ({m.S("Code")}) - {c.S.NameOf(m.S("SupplierId"))} - {DateTime.Now:dd-MM-yyyy}";
        return new JsonObject().Set("Status", "Success").Set("Message", what + ".pdf").Set("bytes", Convert.ToBase64String(PdfWriter.Table(title, head, rows)));
    }
}
