// Stand-in for the back-end's api/v2/ZenvoVo methods (the app's Services/Api/ZenvovoApi, the AlvoTor drug guide):
// companies, generics, products and their stockists, new-product reports, "I am a stockist".
using System.Text.Json.Nodes;

namespace StandIn.Server;

public static class ZenvoVoRoutes
{
    public static void Map(Api api)
    {
        api.Get("ZenvoVo/Companies", c => c.Page(c.S.All("AlvoCompanies")
            .Where(co => (c.Q("StockistId").Empty() || Stocks(c, c.Q("StockistId"), co.L("CompanyId"))) && c.Match(co, "Name"))
            .OrderBy(co => co.S("Name")).Select(co => co.Copy().Set("IamAStockist", Stocks(c, c.Ws, co.L("CompanyId"))))));
        api.Get("ZenvoVo/Generics", c => c.Page(c.S.All("AlvoGenerics").Where(g => c.Match(g, "Name")).OrderBy(g => g.S("Name")).Select(g => g.Copy())));

        // ProductId with GenericId: the other products of that generic (similar products).
        api.Get("ZenvoVo/Products", c => c.Page(c.S.All("AlvoProducts").Where(p =>
                (c.Long("CompanyId") == 0 || p.L("CompanyId") == c.Long("CompanyId")) && (c.Long("GenericId") == 0 || p.L("GenericId") == c.Long("GenericId"))
                && (c.Long("ProductId") == 0 || (c.Long("GenericId") == 0 ? p.L("Id") == c.Long("ProductId") : p.L("Id") != c.Long("ProductId")))
                && c.Match(p, "ProductName", "Fullname"))
            .OrderBy(p => p.S("ProductName")).Select(p => Product(c, p))));

        api.Get("ZenvoVo/Stockists", c =>
        {
            var company = c.Long("CompanyId") != 0 ? c.Long("CompanyId") : c.S.All("AlvoProducts").FirstOrDefault(p => p.L("Id") == c.Long("ProductId"))?.L("CompanyId") ?? 0;
            return c.Page(c.S.All("AlvoStockists").Where(s => s.L("CompanyId") == company).Select(s => c.S.Principal(s.S("Username")))
                .Where(u => u != null && c.Match(u, "Name", "City")).OrderBy(u => u.S("Name"))
                .Select(u => new JsonObject().From(u, "Name", "Address1", "Address2", "Address3", "City", "Mobile", "Phone", "Email").Set("UserId", u.S("Username"))));
        });

        api.Post("ZenvoVo/UpdateProduct", c =>
        {
            var p = c.BodyObject;
            if (p.S("ProductName").Empty() || p.S("ProductPack").Empty() || p.S("CompanyName").Empty()) return false;
            c.S.Add("ReportedProducts", p.Copy().Set("ReportedBy", c.Ws).Set("ReportedOn", DateTime.Now));
            return true;
        });

        api.Post("ZenvoVo/IamAStockist", c =>
        {
            var company = c.S.All("AlvoCompanies").FirstOrDefault(co => co.L("CompanyId") == c.Long("CompanyId"));
            if (company == null) return false;
            var list = c.S.Root.List("AlvoStockists");
            list.OfType<JsonObject>().Where(s => s.L("CompanyId") == c.Long("CompanyId") && s.Is("Username", c.Ws)).ToList().ForEach(s => list.Remove(s));
            if (c.Flag("IamAStockist") == true) list.Add(new JsonObject().Set("CompanyId", c.Long("CompanyId")).Set("Username", c.Ws));
            return true;
        });

    }

    static bool Stocks(Ctx c, string username, long companyId) =>
        c.S.All("AlvoStockists").Any(s => s.L("CompanyId") == companyId && s.Is("Username", username));

    static JsonObject Product(Ctx c, JsonObject p) => p.Copy()
        .Set("CompanyName", c.S.All("AlvoCompanies").FirstOrDefault(co => co.L("CompanyId") == p.L("CompanyId"))?.S("Name"))
        .Set("GenericName", c.S.All("AlvoGenerics").FirstOrDefault(g => g.L("GenericId") == p.L("GenericId"))?.S("Name"));
}
