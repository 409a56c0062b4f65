// Stand-in for the back-end's database: the state in memory, seeded from one JSON data file, with the
// JSON helpers the routes use. Records keep the field names of the app's models (Helpers/Models.cs).
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace StandIn.Server;

/// <summary>A refused call: answered with this status and the message as the body, which the app shows.</summary>
public sealed class Refused(int status, string message) : Exception(message)
{
    public int Status { get; } = status;
}

public static class J
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static readonly JsonSerializerOptions Options = new() { PropertyNamingPolicy = null, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static string S(this JsonObject o, string k) =>
        o?[k] is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;
    public static double N(this JsonObject o, string k) =>
        o?[k] is JsonValue v && (v.TryGetValue(out double d) || double.TryParse(o.S(k), NumberStyles.Float, Inv, out d)) ? d : 0;
    public static long L(this JsonObject o, string k) => (long)o.N(k);
    public static bool B(this JsonObject o, string k) =>
        o?[k] is JsonValue v && (v.TryGetValue(out bool b) ? b : bool.TryParse(o.S(k), out b) && b);
    public static DateTime? D(this JsonObject o, string k) =>
        DateTime.TryParse(o.S(k), Inv, DateTimeStyles.None, out var d) ? d : null;
    public static bool Is(this JsonObject o, string k, string v) =>
        string.Equals(o.S(k) ?? "", v ?? "", StringComparison.OrdinalIgnoreCase);
    public static bool Empty(this string s) => string.IsNullOrEmpty(s);
    public static string Dt(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss", Inv);
    public static IEnumerable<JsonObject> Items(this JsonObject o, string k) => (o[k] as JsonArray)?.OfType<JsonObject>() ?? [];
    public static JsonArray List(this JsonObject o, string k) => (JsonArray)(o[k] ??= new JsonArray());

    public static JsonObject Copy(this JsonObject o, params string[] drop)
    {
        var c = o.DeepClone().AsObject();
        foreach (var k in drop) c.Remove(k);
        return c;
    }

    /// <summary>Sets a field; dates are written as the app's models expect them (no offset).</summary>
    public static JsonObject Set(this JsonObject o, string k, object v)
    {
        o[k] = v switch
        {
            null => null,
            JsonNode n => n.Parent == null ? n : n.DeepClone(),
            DateTime d => Dt(d),
            _ => JsonSerializer.SerializeToNode(v, Options),
        };
        return o;
    }

    /// <summary>Copies the named fields from one record to another.</summary>
    public static JsonObject From(this JsonObject o, JsonObject src, params string[] keys)
    {
        foreach (var k in keys) o[k] = src?[k]?.DeepClone();
        return o;
    }

    /// <summary>Rewrites every string value of a tree through f (relative dates in the data, offsets in bodies).</summary>
    public static void Walk(JsonNode n, Func<string, string> f)
    {
        if (n is JsonObject o)
            foreach (var k in o.Select(p => p.Key).ToList()) Rewrite(o[k], v => o[k] = v, f);
        else if (n is JsonArray a)
            for (int i = 0; i < a.Count; i++) { int j = i; Rewrite(a[j], v => a[j] = v, f); }
    }

    static void Rewrite(JsonNode n, Action<string> set, Func<string, string> f)
    {
        if (n is JsonValue v && v.TryGetValue(out string s)) { var r = f(s); if (r != s) set(r); }
        else Walk(n, f);
    }

    static readonly Regex Relative = new(@"^today(?<d>[+-]\d+)?(?: (?<t>\d\d:\d\d))?$");
    static readonly Regex WithOffset = new(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d(\.\d+)?(Z|[+-]\d\d:\d\d)?$");

    /// <summary>"today", "today-3" or "today+2 10:30" in the data file: a date relative to the day the server starts.</summary>
    public static string ResolveRelative(string s)
    {
        var m = Relative.Match(s);
        if (!m.Success) return s;
        var d = DateTime.Today.AddDays(m.Groups["d"].Success ? int.Parse(m.Groups["d"].Value, Inv) : 0);
        if (m.Groups["t"].Success) d = d.Add(TimeSpan.Parse(m.Groups["t"].Value, Inv));
        return Dt(d);
    }

    /// <summary>Dates the app sends with an offset or fraction are kept as local dates without them.</summary>
    public static string LocalDate(string s) =>
        WithOffset.IsMatch(s) && DateTime.TryParse(s, Inv, DateTimeStyles.None, out var d) ? Dt(d) : s;
}

public sealed class Store
{
    public JsonObject Root { get; }
    /// <summary>The OTPs handed out, by "workspace/username" (lower case), "signup/mobile" or "account/id".</summary>
    public Dictionary<string, string> Otps { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Action<string> Log { get; set; } = Console.WriteLine;

    public Store(string dataFile)
    {
        Root = JsonNode.Parse(File.ReadAllText(dataFile), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
        J.Walk(Root, J.ResolveRelative);
        foreach (var name in new[] { "Users", "Mappings", "Products", "PaymentAccounts" })
            foreach (var o in All(name).Where(o => o["Id"] == null)) o.Set("Id", NextId(name));
        foreach (var u in All("Users").Where(u => u["Password"] != null))
        {
            u.Set("PasswordHash", Sha(u.S("Password")));
            u.Remove("Password");
        }
    }

    public static string Sha(string s) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(s)));

    /// <summary>A password the app sends: its SHA-256 hex as is, or plain text, which is hashed here.</summary>
    public static string HashOf(string p) => Regex.IsMatch(p ?? "", "^[0-9a-fA-F]{64}$") ? p.ToLowerInvariant() : Sha(p);

    public IEnumerable<JsonObject> All(string name) => Root.List(name).OfType<JsonObject>();
    public JsonObject Add(string name, JsonObject o) { Root.List(name).Add(o); return o; }
    public long NextId(string name) => All(name).Select(o => o.L("Id")).DefaultIfEmpty().Max() + 1;

    /// <summary>The next number after the highest one used with this prefix, in as many digits: SO1005 → SO1006, C005 → C006.</summary>
    public static string NextNumber(string prefix, IEnumerable<string> used)
    {
        var last = used.Where(u => u != null && u.StartsWith(prefix) && long.TryParse(u[prefix.Length..], out _)).MaxBy(u => long.Parse(u[prefix.Length..])) ?? prefix + "1000";
        return prefix + (long.Parse(last[prefix.Length..]) + 1).ToString().PadLeft(last.Length - prefix.Length, '0');
    }

    public JsonObject FindUser(string workspace, string username) =>
        All("Users").FirstOrDefault(u => u.Is("Workspace", workspace) && u.Is("Username", username));

    /// <summary>A retailer or distributor, whose workspace is their username.</summary>
    public JsonObject Principal(string username) => username.Empty() ? null : FindUser(username, username);
    public string NameOf(string username) => Principal(username)?.S("Name") ?? username;
    public JsonObject Settings(string workspace) => Principal(workspace)?["Settings"] as JsonObject ?? new JsonObject();

    public string NewOtp(string key)
    {
        var otp = RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
        Otps[key] = otp;
        Log($"OTP for {key}: {otp}");
        return otp;
    }

    /// <summary>True, and the OTP is used up, when it is the one handed out for that key.</summary>
    public bool TakeOtp(string key, string otp)
    {
        if (otp.Empty() || !Otps.TryGetValue(key, out var sent) || sent != otp.Trim()) return false;
        Otps.Remove(key);
        return true;
    }

    /// <summary>The last password-reset OTP made for a user (tests and the console read it).</summary>
    public string Otp(string workspace, string username) => Otps.GetValueOrDefault($"{workspace}/{username}");

    public static JsonObject Response(string status, string message, string action = null, string data = null, string transactionId = null) =>
        new JsonObject().Set("Status", status).Set("Action", action).Set("Message", message).Set("TransationId", transactionId).Set("Data", data);
}
