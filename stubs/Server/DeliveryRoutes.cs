// Stand-in for the back-end's api/v2/Delivery methods (the app's Services/Api/DeliveryApi): delivery sheets
// of a distributor, the rows its delivery man carries, a retailer's incoming deliveries, and their stages.
using System.Text.Json.Nodes;

namespace StandIn.Server;

public static class DeliveryRoutes
{
    static readonly string[] Stages = ["Shipped", "Pending", "Out-for-delivery", "Delivered", "Completed", "Void", "Rejected"];

    public static void Map(Api api)
    {
        api.Get("Delivery/DeliverySheets", c => c.Page(c.S.All("DeliverySheets").Where(s => !c.IsRetailer && Carries(c, s)).OrderByDescending(s => s.D("Date")).Select(s =>
        {
            var rows = s.Items("Rows").ToList();
            int pending = rows.Count(r => r.S("Stage").Empty() || r.Is("Stage", "Shipped"));
            return new JsonObject().Set("UserId", s.S("SupplierId")).From(s, "Ref", "Date", "DeliverymanCode")
                .Set("DeliverymanName", c.S.FindUser(s.S("SupplierId"), s.S("DeliverymanCode"))?.S("Name"))
                .Set("PendingCount", pending).Set("CompletedCount", rows.Count - pending).Set("LastUpdated", rows.Max(r => r.D("LastUpdated")) ?? s.D("Date"));
        })));

        api.Get("Delivery/DeliverySheetItems", c => c.Page(Near(c, Rows(c).Where(x => x.Sheet.Is("Ref", c.Q("Ref"))
            && (c.Q("DeliverymanCode").Empty() || x.Sheet.Is("DeliverymanCode", c.Q("DeliverymanCode")))).Select(x => View(c, x)))));
        api.Get("Delivery/DeliverySheetByStage", c => c.Page(Rows(c).Where(x => At(x.Row, c.Stages)).Select(x => View(c, x)).OrderByDescending(v => v.D("BillDate"))));
        api.Get("Delivery/DeliverySheetByDistance", c => Near(c, Filter(c)).Where(v => c.Flag("IncludeNoLocation") == true || v.N("Latitude") != 0 || v.N("Longitude") != 0).ToList());
        api.Get("Delivery/DeliverySheetByStageResource", c =>
        {
            var rows = Filter(c);
            return c.Page(c.Flag("ShallSort") == true ? rows.OrderByDescending(v => v.D("LastUpdated") ?? v.D("Date")) : rows);
        });

        // The distributors whose rows the delivery man carries, with a count per asked stage.
        api.Get("Delivery/MappedDistributors", c => c.Page(Filter(c).GroupBy(v => v.S("UserId"), StringComparer.OrdinalIgnoreCase)
            .Select(g => (g, u: c.S.Principal(g.Key))).Where(x => x.u != null && c.Match(x.u, "Name"))
            .Select(x => c.UserCompanion(x.u).Set("SCount", new JsonArray(c.Stages.Select(st =>
                (JsonNode)new JsonObject().Set("Stage", st).Set("Count", x.g.Count(v => At(v, [st])))).ToArray())))));

        api.Post("Delivery/UpdateStatus", c =>
        {
            var b = c.BodyObject;
            var (sheet, row, m) = Rows(c).FirstOrDefault(x => b["Id"] != null ? x.Row.L("Id") == b.L("Id") : x.Sheet.Is("Ref", b.S("Ref")) && x.Row.Is("BillNumber", b.S("BillNumber")));
            var to = Stages.FirstOrDefault(s => s.Equals(b.S("Stage"), StringComparison.OrdinalIgnoreCase));
            if (row == null || to == null || !Allowed(c, row.S("Stage") ?? "", to)) return false;
            row.Set("Stage", to).Set("LastUpdated", DateTime.Now);
            if (to == "Delivered")
            {
                row.From(b, "Latitude", "Longitude", "RecipientName", "RecipientMobile", "ReceiptMode", "ReceiptBank", "ReceiptChequeNumber", "ReceiptUTR", "ReceiptAmount", "Remarks", "Documents")
                    .Set("DeliveredOn", b.D("DeliveredOn") ?? DateTime.Now);
                if (b.N("ReceiptAmount") > 0)
                    PaymentRoutes.Receive(c, m, b.N("ReceiptAmount"), row.S("BillNumber"), b.Is("ReceiptMode", "Cheque") ? 2 : 1, b.S("ReceiptBank"), b.S("ReceiptChequeNumber"));
            }
            if (to == "Completed") row.Set("HasBuyerConfirmed", true).From(b, "BuyerRemarks");
            return true;
        });
    }

    static bool Carries(Ctx c, JsonObject sheet) => sheet.Is("SupplierId", c.Ws) && (!c.IsSalesman || sheet.Is("DeliverymanCode", c.Username));

    /// <summary>Rows the caller sees: its workspace's (a delivery man only his own sheets'), or a retailer's incoming ones.</summary>
    static IEnumerable<(JsonObject Sheet, JsonObject Row, JsonObject M)> Rows(Ctx c) =>
        from s in c.S.All("DeliverySheets")
        where c.IsRetailer || Carries(c, s)
        from r in s.Items("Rows")
        let m = c.S.All("Mappings").FirstOrDefault(m => m.Is("SupplierId", s.S("SupplierId")) && m.Is("Code", r.S("Code")))
        where m != null && (!c.IsRetailer || m.Is("BuyerId", c.Ws))
        select (s, r, m);

    /// <summary>Who may move a row from one stage to another: the buyer only confirms receipt.</summary>
    static bool Allowed(Ctx c, string from, string to) => c.IsRetailer
        ? to == "Completed" && from is not ("Completed" or "Void" or "Rejected")
        : from switch
        {
            "" or "Pending" or "Shipped" => to is "Out-for-delivery" or "Delivered" or "Void" or "Rejected",
            "Out-for-delivery" => to is "Delivered" or "Rejected",
            _ => false,
        };

    /// <summary>An empty stage counts as "Pending".</summary>
    static bool At(JsonObject row, string[] stages) => stages.Length == 0 || stages.Any(s => s.Equals(row.S("Stage").Empty() ? "Pending" : row.S("Stage"), StringComparison.OrdinalIgnoreCase));

    static IEnumerable<JsonObject> Filter(Ctx c) => Rows(c).Where(x => At(x.Row, c.Stages) && (c.Q("SupplierId").Empty() || x.Sheet.Is("SupplierId", c.Q("SupplierId"))))
        .Select(x => View(c, x)).Where(v => (v.S("SupplierName") ?? "").Contains(c.Q("SupplierTerm"), StringComparison.OrdinalIgnoreCase)
            && (v.S("CustomerName") ?? "").Contains(c.Q("BuyerTerm"), StringComparison.OrdinalIgnoreCase));

    /// <summary>With the device's position (Latitude/Longitude not 0): Distance in km, nearest first, rows without a location last.</summary>
    static IEnumerable<JsonObject> Near(Ctx c, IEnumerable<JsonObject> rows)
    {
        double lat = c.Num("Latitude"), lon = c.Num("Longitude");
        if (lat == 0 && lon == 0) return rows;
        return rows.Select(v => v.N("Latitude") == 0 && v.N("Longitude") == 0 ? v : v.Set("Distance", Math.Round(Km(lat, lon, v.N("Latitude"), v.N("Longitude")), 2)))
            .OrderBy(v => v["Distance"] == null).ThenBy(v => v.N("Distance")).ToList();
    }

    static double Km(double lat1, double lon1, double lat2, double lon2)
    {
        double r(double d) => d * Math.PI / 180;
        var a = Math.Pow(Math.Sin(r(lat2 - lat1) / 2), 2) + Math.Cos(r(lat1)) * Math.Cos(r(lat2)) * Math.Pow(Math.Sin(r(lon2 - lon1) / 2), 2);
        return 6371 * 2 * Math.Asin(Math.Sqrt(a));
    }

    /// <summary>Models.DeliverySheet: the row with its sheet, customer, supplier and delivery man.</summary>
    static JsonObject View(Ctx c, (JsonObject Sheet, JsonObject Row, JsonObject M) x)
    {
        var (s, r, m) = x;
        var man = c.S.FindUser(s.S("SupplierId"), s.S("DeliverymanCode"));
        var invoice = c.S.All("Invoices").FirstOrDefault(i => i.Is("SupplierId", s.S("SupplierId")) && i.Is("BillNumber", r.S("BillNumber")));
        return r.Copy("Code").Set("UserId", s.S("SupplierId")).From(s, "Ref", "Date", "DeliverymanCode")
            .Set("DeliverymanName", man?.S("Name")).Set("DeliverymanMobile", man?.S("Mobile")).Set("SupplierName", c.S.NameOf(s.S("SupplierId")))
            .Set("CustomerCode", m.S("Code")).Set("CompanionId", m.S("BuyerId")).Set("CustomerName", m.S("Name"))
            .From(m, "Address1", "Address2", "Address3", "City", "Phone", "GSTIN", "Dlic1", "Dlic2").Set("Mobile", m.S("Cell"))
            .Set("Latitude", r["Latitude"] ?? m["Latitude"]).Set("Longitude", r["Longitude"] ?? m["Longitude"])
            .Set("ItemCount", invoice?.Items("Items").Count()).Set("ReceiptAmount", r.N("ReceiptAmount"));
    }
}
