// Stand-in for the back-end's api/v2/Order methods (the app's Services/Api/OrderApi): order upload with order
// numbers, orders and their lines, bounced products, dashboard figures, and prescription (Rx) orders.
using System.Text.Json.Nodes;

namespace StandIn.Server;

public static class OrderRoutes
{
    static readonly string[] RxStatuses = ["Order Placed", "Approved", "Packed", "Out for Deliver", "Delivered", "Cancelled"];

    public static void Map(Api api)
    {
        // Lines are grouped into one order per companion and Ref; a line sent again keeps its order number.
        api.Post("Order/UpdateOrder", c =>
        {
            var answer = new List<JsonObject>();
            var made = new Dictionary<(long, string), JsonObject>();
            foreach (var line in c.BodyList)
            {
                if (!Guid.TryParse(line.S("UniqueId"), out var uid)) throw new Refused(400, "Every order line needs its UniqueId!");
                var known = c.S.All("Orders").SelectMany(o => o.Items("Items").Select(i => (o, i))).FirstOrDefault(x => x.i.Is("UniqueId", uid.ToString()));
                if (known.i != null) { answer.Add(Entity(known.i, known.o)); continue; }
                var m = c.IsRetailer ? c.Mappings().FirstOrDefault(m => m.Is("SupplierId", line.S("SupplierId")))
                                     : c.Mappings().FirstOrDefault(m => m.Is("Code", line.S("BuyerId")));
                if (m == null) throw new Refused(400, $"Unknown companion '{(c.IsRetailer ? line.S("SupplierId") : line.S("BuyerId"))}' for {line.S("ProductName")}!");
                if (line.N("Quantity") <= 0) throw new Refused(400, $"Quantity Required for: {line.S("ProductName")}");
                if (!made.TryGetValue((m.L("Id"), line.S("Ref")), out var order))
                {
                    order = c.S.Add("Orders", new JsonObject().Set("OrderNumber", Store.NextNumber("SO", c.S.All("Orders").Select(o => o.S("OrderNumber"))))
                        .Set("OrderDate", DateTime.Now).Set("SupplierId", m.S("SupplierId")).Set("Code", m.S("Code")).Set("Source", "App")
                        .Set("CreatedBy", c.Username).Set("ReceivedOn", DateTime.Now).Set("Remarks", line.S("Remarks")).Set("Items", new JsonArray()));
                    made[(m.L("Id"), line.S("Ref"))] = order;
                }
                var item = line.Copy("Id", "Ref", "OrderNumber", "OrderDate", "SupplierId", "Supplier", "BuyerId", "Buyer", "IsDraft", "Sync", "SyncOn", "Order")
                    .Set("Id", c.S.All("Orders").SelectMany(o => o.Items("Items")).Select(i => i.L("Id")).DefaultIfEmpty().Max() + 1).Set("UniqueId", uid.ToString());
                order.List("Items").Add(item);
                answer.Add(Entity(item, order));
            }
            return answer;
        });

        api.Get("Order/Orders", c => c.Page(c.Rows("Orders").OrderByDescending(x => x.Row.D("OrderDate")).Select(x => View(c, x.Row, x.M))));
        api.Get("Order/OrderItems", c =>
        {
            var (o, m) = c.Rows("Orders").FirstOrDefault(x => x.Row.Is("OrderNumber", c.Q("OrderNumber")));
            if (o == null) throw new Refused(404, $"No order #{c.Q("OrderNumber")}!");
            return o.Items("Items").Select(i => Line(c, o, m, i)).ToList();
        });

        // Lines of orders the supplier has taken but not (fully) supplied.
        api.Get("Order/BouncedProducts", c => c.Page(c.Rows("Orders").Where(x => x.Row["TakenOn"] != null).OrderByDescending(x => x.Row.D("OrderDate"))
            .SelectMany(x => x.Row.Items("Items").Where(i => i.N("SuppliedQty") < i.N("Quantity") && c.Match(i, "ProductName")).Select(i => Line(c, x.Row, x.M, i)))));

        api.Get("Order/OrderSummary", c => c.Page(InRange(c).GroupBy(x => x.Row.D("OrderDate").Value.Date).OrderBy(g => g.Key)
            .Select(g => new JsonObject().Set("Date", g.Key).Set("OrderCount", g.Count()).Set("TakenCount", g.Count(x => x.Row["TakenOn"] != null)))));

        api.Get("Order/TopStats", c => c.Page(InRange(c).GroupBy(x => x.M)
            .Select(g => new JsonObject().Set("Account", c.IsRetailer ? c.S.NameOf(g.Key.S("SupplierId")) : g.Key.S("Name"))
                .Set("OrderCount", g.Count()).Set("ItemCount", g.Sum(x => x.Row.Items("Items").Count())).Set("SearchCount", 0)
                .Set("LastReceivedOn", g.Max(x => x.Row.D("ReceivedOn"))))
            .Where(s => c.Match(s, "Account")).OrderByDescending(s => s.L("OrderCount")).ThenBy(s => s.S("Account"))));

        // The caller's own figures; LastReceivedOn is its latest order (the app's "active orderer" gate).
        api.Get("Order/OrderStats", c =>
        {
            var orders = c.Rows("Orders").Select(x => x.Row).ToList();
            return new JsonObject().Set("Account", c.User.S("Name")).Set("OrderCount", orders.Count).Set("ItemCount", orders.Sum(o => o.Items("Items").Count()))
                .Set("LastReceivedOn", orders.Max(o => o.D("ReceivedOn") ?? o.D("OrderDate")));
        });

        api.Get("Order/RxOrders", c => c.Page(c.S.All("RxOrders")
            .Where(o => o.Is("SellerId", c.Ws) && (c.Flag("IsSeen") is not bool seen || o.B("IsSeen") == seen) && c.Match(o, "CustomerName", "OrderNumber", "DoctorName"))
            .OrderByDescending(o => o.D("OrderDate"))
            .Select(o => o.Copy("Items", "Images").Set("Seller", c.User.S("Name")).Set("ProductCount", o.Items("Items").Count()).Set("ImageCount", o.Items("Images").Count())
                .Set("Amount", Math.Round(o.Items("Items").Sum(i => i.N("Quantity") * i.N("MRP")), 2)))));
        api.Get("Order/RxOrderItems", c => Rx(c).Items("Items").Select(i => i.Copy().Set("OrderNumber", c.Q("OrderNumber"))).ToList());
        api.Get("Order/RxOrderImages", c => Rx(c).Items("Images").Select(i => i.Copy().Set("Url", MiscRoutes.Absolute(c, i.S("Url")))).ToList());
        api.Post("Order/UpdateRxOrderStatus", c =>
        {
            var status = RxStatuses.FirstOrDefault(s => s.Equals(c.Q("Status"), StringComparison.OrdinalIgnoreCase)) ?? throw new Refused(400, $"Unknown status '{c.Q("Status")}'!");
            Rx(c).Set("Status", status);
            return true;
        });
        api.Post("Order/UpdateRxOrderSeen", c => { Rx(c).Set("IsSeen", c.Flag("IsSeen") ?? true); return true; });
    }

    static JsonObject Entity(JsonObject item, JsonObject order) =>
        new JsonObject().Set("Id", item.L("Id")).Set("UniqueId", item.S("UniqueId")).Set("OrderNumber", order.S("OrderNumber"));

    /// <summary>Models.Order as the caller sees it, with its counts and amount.</summary>
    static JsonObject View(Ctx c, JsonObject o, JsonObject m)
    {
        var items = o.Items("Items").ToList();
        return o.Copy("Items", "Code").Set("Supplier", c.S.NameOf(m.S("SupplierId"))).Set("BuyerId", c.BuyerId(m)).Set("Buyer", m.S("Name"))
            .From(m, "Address1", "City", "Area").Set("ProductCount", items.Count).Set("SuppliedCount", items.Count(i => i.N("SuppliedQty") > 0))
            .Set("Amount", Math.Round(items.Sum(i => i.N("Quantity") * i.N("PTR")), 2));
    }

    static JsonObject Line(Ctx c, JsonObject o, JsonObject m, JsonObject i) =>
        i.Copy().Set("OrderNumber", o.S("OrderNumber")).Set("OrderDate", o.S("OrderDate")).Set("SupplierId", m.S("SupplierId"))
            .Set("Supplier", c.S.NameOf(m.S("SupplierId"))).Set("BuyerId", c.BuyerId(m)).Set("Buyer", m.S("Name")).Set("Quantity", i.N("Quantity"));

    /// <summary>Orders dated From..To (whole days).</summary>
    static IEnumerable<(JsonObject Row, JsonObject M)> InRange(Ctx c)
    {
        DateTime from = (c.When("From") ?? DateTime.Today.AddDays(-7)).Date, to = (c.When("To") ?? DateTime.Today).Date;
        return c.Rows("Orders").Where(x => x.Row.D("OrderDate")?.Date is DateTime d && d >= from && d <= to);
    }

    static JsonObject Rx(Ctx c) => c.S.All("RxOrders").FirstOrDefault(o => o.Is("SellerId", c.Ws) && o.Is("SellerId", c.Q("SellerId"))
        && o.Is("CustId", c.Q("CustId")) && o.Is("OrderNumber", c.Q("OrderNumber"))) ?? throw new Refused(404, $"No prescription order #{c.Q("OrderNumber")}!");
}
