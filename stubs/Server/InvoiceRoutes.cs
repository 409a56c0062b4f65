// Stand-in for the back-end's api/v2/Invoice methods (the app's Services/Api/InvoiceApi): invoices and their lines
// (with their products' pictures).
using System.Text.Json.Nodes;

namespace StandIn.Server;

public static class InvoiceRoutes
{
    public static void Map(Api api)
    {
        api.Get("Invoice/Invoices", c => c.Page(c.Rows("Invoices").OrderByDescending(x => x.Row.D("BillDate")).Select(x =>
        {
            var items = x.Row.Items("Items").Select(Line).ToList();
            return x.Row.Copy("Items", "Code").Set("Supplier", c.S.NameOf(x.M.S("SupplierId"))).Set("BuyerId", c.BuyerId(x.M)).Set("Buyer", x.M.S("Name"))
                .Set("NetInvoiceAmount", Math.Round(items.Sum(i => i.N("NetInvoiceAmount")), 2)).Set("ProductCount", items.Count);
        })));

        api.Get("Invoice/InvoiceItems", c =>
        {
            var (inv, m) = c.Rows("Invoices").FirstOrDefault(x => x.Row.Is("BillNumber", c.Q("BillNumber")));
            if (inv == null) throw new Refused(404, $"No invoice #{c.Q("BillNumber")}!");
            return inv.Items("Items").Select(i => Line(i).From(inv, "SupplierId", "BillNumber", "BillDate", "ReceivedOn")
                .Set("Supplier", c.S.NameOf(m.S("SupplierId"))).Set("Buyer", m.S("Name"))
                .Set("ImageUrls", Images(c, m.S("SupplierId"), i.S("ProductCode")))).ToList();
        });
    }

    /// <summary>The pictures of the supplier's product on a line, as the catalogue gives them (paths the app puts on its image host).</summary>
    static JsonArray Images(Ctx c, string supplierId, string productCode) =>
        new(c.S.All("Products").Where(p => p.Is("SupplierId", supplierId) && p.Is("ProductCode", productCode))
            .SelectMany(p => (p["ImageUrls"] as JsonArray)?.Select(u => u?.DeepClone()) ?? []).ToArray());

    /// <summary>Models.InvoiceItem with its amounts worked out from quantity, rate and discount.</summary>
    static JsonObject Line(JsonObject i)
    {
        var amount = Math.Round(i.N("Quantity") * i.N("Rate"), 2);
        var discount = Math.Round(amount * i.N("Discount") / 100, 2);
        return i.Copy().Set("Amount", amount).Set("DiscountAmount", discount).Set("NetInvoiceAmount", amount - discount);
    }
}
