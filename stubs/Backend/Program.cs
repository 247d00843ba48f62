// Stand-in for the app's web server (the maker's sports API, app actions, public gallery, push
// registry, receipt check and health check). It listens on 127.0.0.1 and answers every call the app
// makes from its data folder (seeded from stubs/Backend/data) and from what the app sends.
// Settings: --urls or env PORT (default 5080); env BACKEND_DATA_DIR (default a new temp folder);
// env BACKEND_KEY_ID / BACKEND_SHARED_SECRET add a signing key to those in data/keys.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

namespace Backend
{
    public static class Program
    {
        static Store _Store;

        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                string port = Environment.GetEnvironmentVariable("PORT");
                builder.WebHost.UseUrls("http://127.0.0.1:" + (string.IsNullOrEmpty(port) ? "5080" : port));
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            // A gallery upload is as large as the app sends: a 15 s video of raw frames is some 200 MB.
            builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
            builder.Services.Configure<FormOptions>(o => o.MultipartBodyLengthLimit = long.MaxValue);

            string dataDir = Environment.GetEnvironmentVariable("BACKEND_DATA_DIR");
            if (string.IsNullOrEmpty(dataDir))
            {
                dataDir = Path.Combine(Path.GetTempPath(), "garrerio-backend-" + Guid.NewGuid().ToString("N"));
            }
            _Store = new Store(dataDir, Path.Combine(AppContext.BaseDirectory, "data"));

            var app = builder.Build();
            Map(app);
            app.Lifetime.ApplicationStarted.Register(() =>
            {
                var addresses = app.Services.GetService(typeof(Microsoft.AspNetCore.Hosting.Server.IServer)) is Microsoft.AspNetCore.Hosting.Server.IServer server
                    ? server.Features.Get<IServerAddressesFeature>()?.Addresses : null;
                Console.WriteLine("Backend listening on " + string.Join(" ", addresses ?? new string[0]));
                Console.WriteLine("Backend data folder " + _Store.Dir);
            });
            app.Run();
        }

        static void Map(WebApplication app)
        {
            // Reachability (Constants.ReachabilityUrl): only a 200 counts.
            app.MapGet("/health", () => Results.Text("OK", "text/plain"));

            app.MapGet("/api/action/v1/{brand}", AppAction);
            app.MapGet("/api/sports/v2/leagues/{league}", League);
            app.MapGet("/api/sports/v2/{league}/{conf}/{team}/monolithic", Manifest);
            app.MapGet("/api/sports/v2/{league}/{conf}/{team}/links/{name}", Link);
            app.MapGet("/files/masks/{maskId}.zip", MaskZip);
            app.MapGet("/files/{**path}", StaticFile);

            // Typed as Func so that the IResult is written (a bare HttpContext handler would bind as RequestDelegate).
            app.MapGet("/api/sports/v2/gallery", (Func<HttpContext, Task<IResult>>)Gallery.List);
            app.MapPost("/api/sports/v2/gallery", (Func<HttpContext, Task<IResult>>)Gallery.Upload);
            app.MapPost("/api/sports/v2/gallery/{id}/show", Gallery.Show);
            app.MapDelete("/api/sports/v2/gallery/{id}", Gallery.Hide);
            app.MapPost("/api/sports/v2/gallery/{id}/location", Gallery.Location);
            app.MapPut("/api/sports/v2/gallery/like/{id}", (HttpContext ctx, string id) => Gallery.Like(ctx, id, true));
            app.MapPut("/api/sports/v2/gallery/unlike/{id}", (HttpContext ctx, string id) => Gallery.Like(ctx, id, false));
            app.MapPut("/api/sports/v2/gallery/flag/{id}", Gallery.Flag);

            app.MapPost("/api/devices/v1/register", (Func<HttpContext, Task<IResult>>)(ctx => Devices.Register(ctx, null)));
            app.MapPost("/api/devices/v1/register/{platform}", (HttpContext ctx, string platform) => Devices.Register(ctx, platform));
            app.MapPost("/api/iap/v1/verify/{platform}", Receipts.Verify);
        }

        public static Store Store { get { return _Store; } }

        // scheme://host:port of this request; every URL the backend hands out is built on it.
        public static string Host(HttpContext ctx)
        {
            return ctx.Request.Scheme + "://" + ctx.Request.Host + ctx.Request.PathBase;
        }

        public static readonly System.Text.Json.JsonSerializerOptions JsonOptions = new System.Text.Json.JsonSerializerOptions
        {
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        public static IResult Json(JsonNode node)
        {
            return Results.Bytes(Encoding.UTF8.GetBytes(node.ToJsonString(JsonOptions)), "application/json; charset=utf-8");
        }

        // The entry of a locale table for "xx-YY": exact, then same language, then "en", then the first.
        public static JsonNode PickLocale(JsonObject table, string locale)
        {
            if (table == null || table.Count == 0)
            {
                return null;
            }
            locale = locale ?? "en";
            string lang = locale.Split('-', '_')[0];
            foreach (var key in new[] { locale, lang, "en" })
            {
                var hit = table.FirstOrDefault(p => string.Equals(p.Key, key, StringComparison.OrdinalIgnoreCase));
                if (hit.Key != null)
                {
                    return hit.Value;
                }
            }
            var sameLang = table.FirstOrDefault(p => p.Key.StartsWith(lang + "-", StringComparison.OrdinalIgnoreCase));
            return (sameLang.Key != null ? sameLang.Value : table.First().Value);
        }

        // A deep copy in which relative "thumbnail"/"galleryThumbnail" paths become URLs of /files on this host.
        public static JsonNode WithUrls(JsonNode node, string host)
        {
            var copy = node?.DeepClone();
            Absolutize(copy, host);
            return copy;
        }

        static void Absolutize(JsonNode node, string host)
        {
            if (node is JsonObject obj)
            {
                foreach (var key in obj.Select(p => p.Key).ToList())
                {
                    if ((key == "thumbnail" || key == "galleryThumbnail") && obj[key] is JsonValue v && v.TryGetValue(out string s) && !s.Contains("://"))
                    {
                        obj[key] = FileUrl(host, s);
                    }
                    else
                    {
                        Absolutize(obj[key], host);
                    }
                }
            }
            else if (node is JsonArray arr)
            {
                foreach (var item in arr)
                {
                    Absolutize(item, host);
                }
            }
        }

        public static string FileUrl(string host, string relative)
        {
            return host + "/files/" + relative.TrimStart('/');
        }

        // The string under key, or null.
        internal static string Str(JsonNode node, string key)
        {
            return node?[key] is JsonValue v && v.TryGetValue(out string s) ? s : null;
        }

        // GET {actions}/{brand}?location=&locale=&platform=: the stored action for brand, location and
        // platform, its text in the asked locale; with none stored, a "Continue" action named after them.
        static IResult AppAction(string brand, string location, string locale, string platform)
        {
            var actions = _Store.Read("appactions.json") as JsonArray ?? new JsonArray();
            var action = actions.OfType<JsonObject>().FirstOrDefault(a =>
                string.Equals(Str(a, "brand"), brand, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Str(a, "location"), location, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Str(a, "platform"), platform, StringComparison.OrdinalIgnoreCase));
            if (action == null)
            {
                return Json(new JsonObject
                {
                    ["_id"] = string.Format("{0}-{1}-{2}", brand, location, platform),
                    ["text"] = "",
                    ["allowCancel"] = true,
                    ["okAction"] = "",
                    ["maxDisplay"] = 0,
                    ["verb"] = "Continue",
                });
            }
            return Json(new JsonObject
            {
                ["_id"] = Str(action, "_id"),
                ["text"] = PickLocale(action["text"] as JsonObject, locale)?.DeepClone() ?? "",
                ["allowCancel"] = action["allowCancel"]?.DeepClone() ?? true,
                ["okAction"] = Str(action, "okAction") ?? "",
                ["maxDisplay"] = action["maxDisplay"]?.DeepClone() ?? 0,
                ["verb"] = Str(action, "verb") ?? "Continue",
            });
        }

        static JsonObject ReadLeague(string league)
        {
            return Store.IsSafeName(league) ? _Store.Read("leagues/" + league + ".json") as JsonObject : null;
        }

        // The team entry of the league catalog, only when it sits in the named conference.
        static JsonObject FindTeam(JsonObject catalog, string conf, string team)
        {
            var conference = (catalog?["conferences"] as JsonArray)?.OfType<JsonObject>()
                .FirstOrDefault(c => Str(c, "code") == conf);
            return (conference?["teams"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(t => Str(t, "code") == team);
        }

        // GET {api}/leagues/{league}?locale=: the league, its conferences and teams, and the
        // localizations of the asked locale.
        static IResult League(HttpContext ctx, string league, string locale)
        {
            var catalog = ReadLeague(league);
            if (catalog == null)
            {
                return Results.NotFound();
            }
            string host = Host(ctx);
            var result = new JsonObject
            {
                ["name"] = Str(catalog, "name"),
                ["code"] = Str(catalog, "code"),
                ["thumbnail"] = catalog["thumbnail"]?.DeepClone(),
                ["conferences"] = catalog["conferences"]?.DeepClone() ?? new JsonArray(),
                ["localizations"] = PickLocale(catalog["localizations"] as JsonObject, locale)?.DeepClone(),
            };
            return Json(WithUrls(result, host));
        }

        static JsonObject ReadManifest(string league, string conf, string team, out JsonObject teamEntry)
        {
            teamEntry = null;
            if (!Store.IsSafeName(conf) || !Store.IsSafeName(team))
            {
                return null;
            }
            teamEntry = FindTeam(ReadLeague(league), conf, team);
            return teamEntry == null ? null : _Store.Read("manifests/" + league + "/" + team + ".json") as JsonObject;
        }

        // GET {api}/{league}/{conf}/{team}/monolithic?locale=: the team's categories and packs. Each mask
        // gets its thumbnail and zip URLs on this host, and the pack's product fields when the pack is sold.
        static IResult Manifest(HttpContext ctx, string league, string conf, string team)
        {
            var manifest = ReadManifest(league, conf, team, out JsonObject teamEntry);
            if (manifest == null)
            {
                return Results.NotFound();
            }
            string host = Host(ctx);
            var packs = new JsonArray();
            foreach (var pack in (manifest["contentPacks"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                var outPack = (JsonObject)pack.DeepClone();
                string packType = Str(pack, "packageType") ?? "free";
                outPack["packageType"] = packType;
                outPack["looks"] ??= new JsonArray();
                var masks = new JsonArray();
                foreach (var mask in (pack["masks"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    var outMask = (JsonObject)mask.DeepClone();
                    string maskId = Str(mask, "_id");
                    outMask["packageType"] ??= packType;
                    if (packType == "purchase")
                    {
                        outMask["productId"] ??= pack["productId"]?.DeepClone();
                        outMask["price"] ??= pack["price"]?.DeepClone();
                        outMask["formattedPrice"] ??= pack["formattedPrice"]?.DeepClone();
                    }
                    outMask["triggers"] ??= new JsonArray();
                    outMask["thumbnail"] ??= "thumbs/" + maskId + ".png";
                    outMask["source"] = host + "/files/masks/" + maskId + ".zip";
                    masks.Add(outMask);
                }
                outPack["masks"] = masks;
                packs.Add(outPack);
            }
            var result = new JsonObject
            {
                ["team"] = teamEntry.DeepClone(),
                ["categories"] = manifest["categories"]?.DeepClone() ?? new JsonArray(),
                ["contentPacks"] = packs,
            };
            return Json(WithUrls(result, host));
        }

        // GET {api}/{league}/{conf}/{team}/links/{name}[?longitude=&latitude=]: the team's stored link,
        // with the place added to it when the app sends one.
        static IResult Link(HttpContext ctx, string league, string conf, string team, string name, string longitude, string latitude)
        {
            var manifest = ReadManifest(league, conf, team, out JsonObject teamEntry);
            string url = Str(manifest?["links"], name);
            if (url == null)
            {
                return Results.NotFound();
            }
            if (!string.IsNullOrEmpty(longitude) && !string.IsNullOrEmpty(latitude))
            {
                url += (url.Contains('?') ? "&" : "?") + "latitude=" + Uri.EscapeDataString(latitude)
                    + "&longitude=" + Uri.EscapeDataString(longitude);
            }
            return Json(new JsonObject { ["url"] = url });
        }

        // GET /files/masks/{maskId}.zip: a zip built from the files in the mask's folder files/masks/{maskId}/.
        static IResult MaskZip(HttpContext ctx, string maskId)
        {
            string dir = Store.IsSafeName(maskId) ? _Store.PathOf("files/masks/" + maskId) : null;
            if (dir == null || !Directory.Exists(dir))
            {
                return Results.NotFound();
            }
            using (var mem = new MemoryStream())
            {
                using (var zip = new System.IO.Compression.ZipArchive(mem, System.IO.Compression.ZipArchiveMode.Create, true))
                {
                    foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var entry = zip.CreateEntry(Path.GetRelativePath(dir, file).Replace('\\', '/'));
                        entry.LastWriteTime = new DateTimeOffset(File.GetLastWriteTimeUtc(file));
                        using (var output = entry.Open())
                        using (var input = File.OpenRead(file))
                        {
                            input.CopyTo(output);
                        }
                    }
                }
                return Bytes(mem.ToArray(), "application/zip");
            }
        }

        // GET /files/{path}: a file of the data folder's files/ (images, gallery media), with ETag and ranges.
        static IResult StaticFile(string path)
        {
            string full = path == null ? null : _Store.PathOf(Path.Combine("files", path));
            if (full == null || !File.Exists(full))
            {
                return Results.NotFound();
            }
            return Bytes(File.ReadAllBytes(full), ContentType(full));
        }

        // 200 with exact length and a strong ETag of the content; 304 on a matching If-None-Match.
        static IResult Bytes(byte[] content, string contentType)
        {
            string tag = "\"" + Convert.ToHexString(SHA256.HashData(content)).Substring(0, 32).ToLowerInvariant() + "\"";
            return Results.File(content, contentType, null, true, null, new EntityTagHeaderValue(tag));
        }

        public static string ContentType(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".mp4": return "video/mp4";
                case ".json": return "application/json";
                case ".zip": return "application/zip";
                default: return "application/octet-stream";
            }
        }
    }
}
