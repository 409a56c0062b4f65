// Stand-in for the app's back-end host: builds the ASP.NET Core app on a URL with a data file, maps the
// api/v2 routes, checks Workspace/Username/Password, and lets tests and the launcher start it in-process.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIn.Server;

/// <summary>The running server. <c>await using var s = await BackEnd.StartAsync("http://127.0.0.1:0");</c> then s.Url.</summary>
public sealed class BackEnd : IAsyncDisposable
{
    public WebApplication App { get; }
    public Store Store { get; }
    /// <summary>The base URL it listens on (the real port when started on port 0).</summary>
    public string Url => App.Urls.First();

    BackEnd(WebApplication app, Store store) { App = app; Store = store; }

    /// <summary>Builds it from command-line arguments: --urls URL (default http://127.0.0.1:5080), --data FILE (default data.json beside it).</summary>
    public static BackEnd Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
        if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        var store = new Store(builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
        var app = builder.Build();
        store.Log = m => app.Logger.LogInformation("{Message}", m);
        var api = new Api(app, store);
        UserRoutes.Map(api);
        CompanionRoutes.Map(api);
        ProductRoutes.Map(api);
        OrderRoutes.Map(api);
        InvoiceRoutes.Map(api);
        DeliveryRoutes.Map(api);
        PaymentRoutes.Map(api);
        ZenvoVoRoutes.Map(api);
        MiscRoutes.Map(api);
        return new BackEnd(app, store);
    }

    /// <summary>Starts it in-process on url (port 0 picks a free port), seeded from dataFile or the default data file.</summary>
    public static async Task<BackEnd> StartAsync(string url, string dataFile = null)
    {
        var server = Create(dataFile == null ? ["--urls", url] : ["--urls", url, "--data", dataFile]);
        await server.App.StartAsync();
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }
}

/// <summary>Maps one route per API method: the app's verb, JSON out (or a handler's own IResult), a refused call as status + message.</summary>
public sealed class Api(WebApplication app, Store store)
{
    public void Get(string path, Func<Ctx, object> handler, bool auth = true) => Map(["GET"], path, handler, auth);
    public void Post(string path, Func<Ctx, object> handler, bool auth = true) => Map(["POST"], path, handler, auth);

    void Map(string[] verbs, string path, Func<Ctx, object> handler, bool auth) =>
        app.MapMethods(path.StartsWith('/') ? path : "/api/v2/" + path, verbs, async (HttpContext http) =>
        {
            var body = await new StreamReader(http.Request.Body).ReadToEndAsync();
            try
            {
                lock (store)
                {
                    var c = new Ctx(store, http, body);
                    if (auth) c.Authenticate();
                    var result = handler(c);
                    return result as IResult ?? Results.Text(JsonSerializer.Serialize(result, J.Options), "application/json");
                }
            }
            catch (Refused r) { return Results.Text(r.Message, "text/plain", statusCode: r.Status); }
            catch (Exception e) { return Results.Text(e.Message, "text/plain", statusCode: 500); }
        });
}

/// <summary>One call: its query, body and caller, and what the caller may see (their workspace's rules).</summary>
public sealed class Ctx(Store store, HttpContext http, string body)
{
    public Store S { get; } = store;
    public HttpContext Http { get; } = http;
    public JsonObject User { get; private set; }
    public string Ws => User.S("Workspace");
    public string Username => User.S("Username");
    public bool IsRetailer => User.Is("UserKind", "Retailer");
    public bool IsSalesman => User.Is("UserKind", "Salesman");

    public string Q(string k) => Http.Request.Query[k].ToString();
    public int Int(string k, int def) => int.TryParse(Q(k), out var i) ? i : def;
    public long Long(string k) => long.TryParse(Q(k), out var i) ? i : 0;
    public double Num(string k) =>
        double.TryParse(Q(k), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ||
        double.TryParse(Q(k), NumberStyles.Float, CultureInfo.CurrentCulture, out d) ? d : 0;
    public bool? Flag(string k) => bool.TryParse(Q(k), out var b) ? b : null;
    public DateTime? When(string k) => DateTime.TryParse(Q(k), CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
    public string[] Stages => Q("Stage").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    JsonNode parsed;
    public JsonNode Body
    {
        get
        {
            if (parsed != null || body.Empty()) return parsed;
            try { parsed = JsonNode.Parse(body); } catch (JsonException) { throw new Refused(400, "The body is not valid JSON!"); }
            J.Walk(parsed, J.LocalDate);
            return parsed;
        }
    }
    public JsonObject BodyObject => Body as JsonObject ?? throw new Refused(400, "The body must be an object!");
    public List<JsonObject> BodyList => (Body as JsonArray)?.OfType<JsonObject>().ToList() ?? throw new Refused(400, "The body must be a list!");

    public void Authenticate()
    {
        var u = S.FindUser(Q("Workspace"), Q("Username"));
        if (u == null || u.S("PasswordHash").Empty() || !u.Is("PasswordHash", Q("Password")))
            throw new Refused(401, "Invalid Workspace, Username or Password!");
        User = u;
    }

    /// <summary>Start = rows already loaded, Limit = page size.</summary>
    public List<JsonObject> Page(IEnumerable<JsonObject> rows) => rows.Skip(Math.Max(0, Int("Start", 0))).Take(Math.Max(0, Int("Limit", 100))).ToList();

    /// <summary>The Term filter: a leading * (or %) searches anywhere in the fields, otherwise their start; case is ignored.</summary>
    public bool Match(JsonObject o, params string[] fields)
    {
        var t = Q("Term").Trim().ToLowerInvariant();
        bool anywhere = t.StartsWith('*') || t.StartsWith('%');
        t = t.TrimStart('*', '%');
        return t == "" || fields.Any(f => (o.S(f) ?? "").ToLowerInvariant() is var v && (anywhere ? v.Contains(t) : v.StartsWith(t)));
    }

    /// <summary>A salesman of a workspace set to "Partywise" sees only the customers with his SalesmanCode.</summary>
    public bool Partywise => IsSalesman && S.Settings(Ws).Is("SalesmanPartyListToShow", "Partywise");

    /// <summary>The caller's companions: a retailer's suppliers, or the customers of a distributor's workspace.</summary>
    public IEnumerable<JsonObject> Mappings() => IsRetailer
        ? S.All("Mappings").Where(m => m.Is("BuyerId", Ws))
        : S.All("Mappings").Where(m => m.Is("SupplierId", Ws) && (!Partywise || m.Is("SalesmanCode", User.S("SalesmanCode"))));

    /// <summary>Companions narrowed by the SupplierId (a retailer's) and customer code (or username) the app sends.</summary>
    public IEnumerable<JsonObject> Scope(string supplierId, string code) => Mappings().Where(m =>
        (!IsRetailer || supplierId.Empty() || m.Is("SupplierId", supplierId)) && (code.Empty() || m.Is("Code", code) || m.Is("BuyerId", code)));

    /// <summary>Rows of a table (kept by SupplierId + customer Code) that belong to companions in scope.</summary>
    public IEnumerable<(JsonObject Row, JsonObject M)> Rows(string table, string supplierId = "", string code = "")
    {
        var scope = Scope(supplierId, code).ToList();
        return from r in S.All(table)
               let m = scope.FirstOrDefault(m => m.Is("SupplierId", r.S("SupplierId")) && m.Is("Code", r.S("Code")))
               where m != null
               select (r, m);
    }

    /// <summary>The buyer as the caller's app knows it: a retailer its own workspace, a distributor the customer code.</summary>
    public string BuyerId(JsonObject m) => IsRetailer ? m.S("BuyerId") : m.S("Code");

    /// <summary>Whose catalogue or settings a call reads: a retailer names a supplier it buys from; others read their workspace's.</summary>
    public string Supplier(string supplierId)
    {
        if (!IsRetailer) return Ws;
        if (Mappings().Any(m => m.Is("SupplierId", supplierId))) return supplierId;
        throw new Refused(403, $"You are not a customer of '{supplierId}'!");
    }

    public JsonObject Mapping(string supplierId, string buyerId) =>
        S.All("Mappings").FirstOrDefault(m => m.Is("SupplierId", supplierId) && m.Is("BuyerId", buyerId));

    public double Pending(JsonObject m) =>
        S.All("Outstanding").Where(b => b.Is("SupplierId", m.S("SupplierId")) && b.Is("Code", m.S("Code"))).Sum(b => b.N("PendingAmount"));

    /// <summary>A companion as the caller sees it (Models.Companion): a retailer sees the supplier, a distributor the customer.</summary>
    public JsonObject Companion(JsonObject m)
    {
        JsonObject c;
        var supplierId = m.S("SupplierId");
        if (IsRetailer)
        {
            var s = S.Principal(supplierId);
            var st = S.Settings(supplierId);
            c = new JsonObject().From(s, "Name", "Address1", "Address2", "Address3", "City", "Phone", "Email", "GSTIN", "PAN", "Bank", "AccountNumber", "IFSCCode", "VPA", "Longitude", "Latitude")
                .From(m, "LimitDays", "LimitAmount", "LimitBills", "LimitGraceDays", "MinimumOrderingAmount", "IsLocked", "IsPreferred", "LastUpdated")
                .Set("Cell", s?.S("Mobile")).Set("Dlic1", s?.S("Dlno1")).Set("Dlic2", s?.S("Dlno2")).Set("UserId", supplierId)
                .Set("ShowClosing", st.B("ShowStocktoCustomers")).Set("DoNotShowPrice", st.B("DoNotShowPricetoCustomers"))
                .Set("DoNotShowScheme", st.B("DoNotShowSchemetoCustomers")).Set("ShowHalfScheme", st.B("ShowHalfSchemetoCustomers"))
                .Set("EnableSchemeEdit", st.B("EnableSchemeEdit")).Set("EnableSchemePEdit", st.B("EnableSchemePEdit"));
        }
        else c = m.Copy("SupplierId", "BuyerId").Set("UserId", m.S("BuyerId") ?? "");
        var pending = Pending(m);
        return c.Set("Id", m.L("Id")).Set("Code", m.S("Code")).Set("CompanionCode", m.S("Code")).Set("CompanionId", c.S("UserId"))
            .Set("Receivable", pending).Set("Outstanding", pending).Set("IsMapped", true)
            .Set("AccountCount", S.All("PaymentAccounts").Count(a => a.Is("UserId", supplierId) && a.Is("Type", "Receipt") && a.Is("Status", "Success")))
            .Set("PaymentConfigCount", S.All("PaymentConfigs").Count(p => p.Is("Workspace", supplierId)));
    }

    /// <summary>A registered user shown as a companion (find, requests, lookups by username).</summary>
    public JsonObject UserCompanion(JsonObject u) =>
        new JsonObject().From(u, "Name", "Address1", "Address2", "Address3", "City", "Phone", "Email", "GSTIN", "PAN", "Bank", "AccountNumber", "IFSCCode", "VPA", "Longitude", "Latitude")
            .Set("Id", u.L("Id")).Set("UserId", u.S("Username")).Set("CompanionId", u.S("Username")).Set("Code", u.S("Username")).Set("CompanionCode", "")
            .Set("Cell", u.S("Mobile")).Set("Dlic1", u.S("Dlno1")).Set("Dlic2", u.S("Dlno2"))
            .Set("IsMapped", (IsRetailer ? Mapping(u.S("Username"), Ws) : Mapping(Ws, u.S("Username"))) != null);
}
