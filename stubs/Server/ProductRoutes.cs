// Stand-in for the back-end's api/v2/Product methods (the app's Services/Api/ProductApi): a supplier's catalogue,
// companies, categories, stock and its dates, availability across suppliers, scheme offers.
using System.Text.Json.Nodes;

namespace StandIn.Server;

public static class ProductRoutes
{
    public static void Map(Api api)
    {
        api.Get("Product/Companies", c => c.Page(Catalogue(c).Where(p => c.Match(p, "CompanyName")).DistinctBy(p => p.S("CompanyName"))
            .OrderBy(p => p.S("CompanyName")).Select(p => new JsonObject().Set("CompanyName", p.S("CompanyName")))));
        api.Get("Product/Categories", c => c.Page(Catalogue(c).Where(p => !p.S("Category").Empty() && c.Match(p, "Category")).DistinctBy(p => p.S("Category"))
            .OrderBy(p => p.S("Category")).Select(p => new JsonObject().Set("Category", p.S("Category")))));
        api.Get("Product/Products", c => c.Page(Catalogue(c)
            .Where(p => (c.Q("Company").Empty() || p.Is("CompanyName", c.Q("Company"))) && (c.Q("Category").Empty() || p.Is("Category", c.Q("Category"))) && c.Match(p, "ProductName", "ProductCode"))
            .OrderBy(p => p.S("ProductName")).Select(p => View(c, p))));
        api.Get("Product/Stocks", c => c.Page(Catalogue(c).Where(p => c.Match(p, "ProductName", "ProductCode"))
            .Select(p => new JsonObject().From(p, "ProductCode", "Closing", "ClosingUpdated"))));
        api.Get("Product/LastUpdated", c => Catalogue(c).Select(p => p.D("LastUpdated")).Max() is DateTime d ? J.Dt(d) : null);
        api.Get("Product/ClosingUpdated", c => Catalogue(c).Select(p => p.D("ClosingUpdated")).Max() is DateTime d ? J.Dt(d) : null);

        // Across the caller's suppliers (a retailer's), or its own workspace's catalogue.
        api.Get("Product/ProductAvability", c => c.Page(Everywhere(c).Where(p => c.Match(p, "ProductName", "ProductCode"))
            .OrderBy(p => p.S("ProductName")).ThenBy(p => p.S("SupplierId")).Select(p => View(c, p))));
        api.Get("Product/SchemeOffers", c => c.Page(Everywhere(c).Where(p => !p.S("Schemes").Empty() && Running(p) && c.Match(p, "ProductName"))
            .OrderBy(p => p.S("ProductName")).Select(p => View(c, p))));
        api.Get("Product/SpecialSchemes", c => c.Page(Everywhere(c).Where(p => p.N("SchemeQuantity") > 0 && p.N("SchemeFreeQuantity") > 0 && Running(p) && c.Match(p, "ProductName"))
            .OrderBy(p => p.D("SchemeExpiryDate")).Select(p => View(c, p))));
    }

    /// <summary>The catalogue the call names: SupplierId for a retailer (one it buys from), the own workspace otherwise.</summary>
    public static IEnumerable<JsonObject> Catalogue(Ctx c)
    {
        var supplier = c.Supplier(c.Q("SupplierId"));
        return c.S.All("Products").Where(p => p.Is("SupplierId", supplier));
    }

    static IEnumerable<JsonObject> Everywhere(Ctx c)
    {
        var suppliers = new HashSet<string>(c.IsRetailer ? c.Mappings().Select(m => m.S("SupplierId")) : new[] { c.Ws }, StringComparer.OrdinalIgnoreCase);
        if (c.IsRetailer && !c.Q("SupplierId").Empty()) suppliers.IntersectWith([c.Q("SupplierId")]);
        return c.S.All("Products").Where(p => suppliers.Contains(p.S("SupplierId")));
    }

    static bool Running(JsonObject p) =>
        (p.D("SchemeStartDate") ?? DateTime.MinValue) <= DateTime.Now && (p.D("SchemeExpiryDate") ?? DateTime.MaxValue) >= DateTime.Today;

    /// <summary>Models.Product with its supplier's name and numbers.</summary>
    static JsonObject View(Ctx c, JsonObject p)
    {
        var s = c.S.Principal(p.S("SupplierId"));
        return p.Copy().Set("Supplier", s?.S("Name")).Set("SupplierCell", s?.S("Mobile")).Set("SupplierPhone", s?.S("Phone"));
    }
}
