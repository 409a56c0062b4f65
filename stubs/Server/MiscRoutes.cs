// Stand-in for the back-end's host request (Services/Api/ApiCommon.GetUrl), api/v2/Misc methods (the app's
// Services/Api/MiscApi: cities and promotions), api/v2/App/LatestVersion
// (Services/Api/AppApi) and the images the answers point to.
using System.Text.Json.Nodes;

namespace StandIn.Server;

public static class MiscRoutes
{
    // A 1x1 grey PNG, answered for every image path.
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGO4AwAA5gDlGgZDfQAAAABJRU5ErkJggg==");

    public static void Map(Api api)
    {
        // The host:port the app is to call, as a JSON string: this server's own.
        api.Get("/api/HostRequest", c => c.Http.Request.Host.Value, auth: false);
        api.Get("/images/{*path}", c => Results.Bytes(Png, "image/png"), auth: false);

        api.Get("Misc/Cities", c => c.Page(c.S.All("Cities").Where(x => c.Match(x, "Name")).OrderBy(x => x.S("Name")).Select(x => City(c, x))), auth: false);
        api.Get("Misc/CityById", c => c.S.All("Cities").Where(x => x.L("Id") == c.Long("CityId")).Select(x => City(c, x)).FirstOrDefault()
            ?? throw new Refused(404, "No such city!"), auth: false);
        api.Get("Misc/Promotions", c => c.S.All("Promotions").Select(p => p.Copy().Set("ImageUrl", Absolute(c, p.S("ImageUrl")))).ToList());

        api.Get("App/LatestVersion", c => (c.S.Root["AppVersion"] as JsonObject ?? new JsonObject()).Copy().Set("Package", c.Q("Package")), auth: false);
    }

    /// <summary>A path of this server ("/images/...") as a full URL.</summary>
    public static string Absolute(Ctx c, string url) => url?.StartsWith('/') == true ? $"{c.Http.Request.Scheme}://{c.Http.Request.Host}{url}" : url;

    static JsonObject City(Ctx c, JsonObject city) =>
        city.Copy().Set("State", c.S.All("States").FirstOrDefault(s => s.L("Id") == city.L("StateId"))?.S("Name"));
}
