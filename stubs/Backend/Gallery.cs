// Stand-in for the app's web server: the public gallery. Items live in gallery/items.json of the
// data folder and their media under files/gallery/{id}/; likes and flags are kept as sets of user ids.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using static Backend.Program;

namespace Backend
{
    public static class Gallery
    {
        const string ItemsFile = "gallery/items.json";

        static JsonArray Items()
        {
            return Program.Store.Read(ItemsFile) as JsonArray ?? new JsonArray();
        }

        static int Setting(string name, int fallback)
        {
            var settings = Program.Store.Read("settings.json") as JsonObject;
            return settings?[name] is JsonValue v && v.TryGetValue(out int n) ? n : fallback;
        }

        static List<string> Set(JsonObject item, string key)
        {
            return (item[key] as JsonArray ?? new JsonArray()).Select(n => n.ToString()).ToList();
        }

        // Runs change on the stored item under the store lock and saves; null when the id is unknown.
        static JsonObject Change(string id, Func<JsonObject, bool> change, out bool allowed)
        {
            allowed = false;
            lock (Program.Store.Lock)
            {
                var items = Items();
                var item = items.OfType<JsonObject>().FirstOrDefault(i => Str(i, "_id") == id);
                if (item == null)
                {
                    return null;
                }
                allowed = change(item);
                if (allowed)
                {
                    item["dateModified"] = DateTime.UtcNow.ToString("o");
                    Program.Store.Write(ItemsFile, items);
                }
                return item;
            }
        }

        static IResult Answer(JsonObject item, bool allowed, JsonNode body)
        {
            if (item == null)
            {
                return Results.NotFound();
            }
            return allowed ? Program.Json(body) : Results.StatusCode(403);
        }

        // Runs change on the item when userId owns it: 404 for an unknown id, 403 for another's item.
        static IResult ChangeOwn(string id, string userId, Action<JsonObject> change)
        {
            var item = Change(id, i =>
            {
                if (Str(i, "userID") != userId)
                {
                    return false;
                }
                change(i);
                return true;
            }, out bool allowed);
            return Answer(item, allowed, new JsonObject());
        }

        static void SetPrivacy(JsonObject item, string privacy)
        {
            if (privacy != null)
            {
                item["privacy"] = !string.Equals(privacy, "False", StringComparison.OrdinalIgnoreCase);
            }
        }

        // The item as the app's RemoteGalleryItem reads it; place only when the owner made it public.
        static JsonObject ToRemote(JsonObject item, string host)
        {
            string id = Str(item, "_id");
            string mediaUrl = Program.FileUrl(host, Str(item, "file"));
            bool video = Str(item, "mediaType") == "video";
            string thumbnail = video ? Program.FileUrl(host, "images/video_poster.png") : mediaUrl;
            bool isPrivate = item["privacy"]?.GetValue<bool>() ?? true;
            JsonNode loc = null;
            if (!isPrivate && item["longitude"] != null && item["latitude"] != null)
            {
                loc = new JsonObject { ["coordinates"] = new JsonArray(item["longitude"].GetValue<double>(), item["latitude"].GetValue<double>()) };
            }
            Func<JsonObject> resolution = () => new JsonObject
            {
                ["url"] = mediaUrl,
                ["metadata"] = new JsonObject { ["width"] = item["width"]?.GetValue<int>() ?? 0, ["height"] = item["height"]?.GetValue<int>() ?? 0 },
            };
            return new JsonObject
            {
                ["_id"] = id,
                ["name"] = Str(item, "name"),
                ["description"] = "",
                ["order"] = 0,
                ["dateModified"] = Str(item, "dateModified"),
                ["thumbnail"] = thumbnail,
                ["userID"] = Str(item, "userID"),
                ["team"] = Str(item, "team"),
                ["geoLocation"] = isPrivate ? null : Str(item, "geoLocation"),
                ["masks"] = item["masks"]?.DeepClone() ?? new JsonArray(),
                ["loc"] = loc,
                ["flags"] = Set(item, "flaggers").Count,
                ["likes"] = Set(item, "likers").Count,
                ["media"] = new JsonObject
                {
                    ["_id"] = id,
                    ["name"] = Str(item, "name"),
                    ["order"] = 0,
                    ["dateModified"] = Str(item, "dateModified"),
                    ["thumbnail"] = thumbnail,
                    ["low_res"] = resolution(),
                    ["standard_res"] = resolution(),
                    ["share"] = mediaUrl,
                    ["media_type"] = video ? "video" : "image",
                },
            };
        }

        // GET {api}/gallery?tag=&teamId=&locale=&from=: shown items (not hidden, under the flag limit)
        // with the tag and of the team, newest first, a page from the offset "from"; next_cursor is the
        // offset of the next page, or null after the last.
        public static async Task<IResult> List(HttpContext ctx)
        {
            if (await SignedRequest.ReadAsync(ctx) == null)
            {
                return Results.Unauthorized();
            }
            string tag = ctx.Request.Query["tag"].FirstOrDefault();
            string teamId = ctx.Request.Query["teamId"].FirstOrDefault();
            int.TryParse(ctx.Request.Query["from"].FirstOrDefault(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int from);
            int pageSize = Setting("galleryPageSize", 40);
            int flagLimit = Setting("flagsToHide", 3);
            var shown = Items().OfType<JsonObject>()
                .Where(i => i["visible"]?.GetValue<bool>() == true && Set(i, "flaggers").Count < flagLimit)
                .Where(i => tag == null || Set(i, "tags").Contains(tag))
                .Where(i => teamId == null || Str(i, "team") == teamId)
                .OrderByDescending(i => Str(i, "dateCreated"), StringComparer.Ordinal)
                .ToList();
            from = Math.Max(0, from);
            string host = Program.Host(ctx);
            var page = new JsonArray(shown.Skip(from).Take(pageSize).Select(i => (JsonNode)ToRemote(i, host)).ToArray());
            return Program.Json(new JsonObject
            {
                ["gallery"] = page,
                ["next_cursor"] = from + pageSize < shown.Count ? (from + pageSize).ToString(CultureInfo.InvariantCulture) : null,
            });
        }

        // POST {api}/gallery (multipart: file "upload"; name, masks, teamId, userId, privacy): stores the
        // media and a new shown item owned by userId; answers the item with its new "_id".
        public static async Task<IResult> Upload(HttpContext ctx)
        {
            var request = await SignedRequest.ReadAsync(ctx);
            if (request == null)
            {
                return Results.Unauthorized();
            }
            var upload = request.Form?.Files["upload"];
            string userId = request.Field("userId");
            string teamId = request.Field("teamId");
            if (upload == null || string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(teamId))
            {
                return Results.BadRequest();
            }
            string id = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLowerInvariant();
            string name = request.Field("name") ?? upload.FileName;
            string fileName = Regex.Replace(Path.GetFileName(upload.FileName ?? name), "[^A-Za-z0-9._-]", "-");
            string relative = "gallery/" + id + "/" + fileName;
            string path = Program.Store.PathOf(Path.Combine("files", relative));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var output = File.Create(path))
            {
                await upload.CopyToAsync(output);
            }
            string ext = Path.GetExtension(fileName).ToLowerInvariant();
            bool video = ext == ".mp4" || ext == ".3gp" || (upload.ContentType ?? "").StartsWith("video/", StringComparison.OrdinalIgnoreCase);
            var size = video ? (0, 0) : ImageSize.Read(path);
            var item = new JsonObject
            {
                ["_id"] = id,
                ["name"] = name,
                ["userID"] = userId,
                ["team"] = teamId,
                ["masks"] = new JsonArray((request.Field("masks") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(m => (JsonNode)m).ToArray()),
                ["privacy"] = !string.Equals(request.Field("privacy"), "False", StringComparison.OrdinalIgnoreCase),
                ["visible"] = true,
                ["tags"] = new JsonArray("FanGallery"),
                ["likers"] = new JsonArray(),
                ["flaggers"] = new JsonArray(),
                ["mediaType"] = video ? "video" : "image",
                ["file"] = relative,
                ["width"] = size.Item1,
                ["height"] = size.Item2,
                ["dateCreated"] = DateTime.UtcNow.ToString("o"),
                ["dateModified"] = DateTime.UtcNow.ToString("o"),
            };
            lock (Program.Store.Lock)
            {
                var items = Items();
                items.Add(item);
                Program.Store.Write(ItemsFile, items);
            }
            return Program.Json(ToRemote((JsonObject)item.DeepClone(), Program.Host(ctx)));
        }

        // POST {api}/gallery/{id}/show {userId, privacy}: the owner shows the item again.
        public static async Task<IResult> Show(HttpContext ctx, string id)
        {
            var request = await SignedRequest.ReadAsync(ctx);
            if (request == null)
            {
                return Results.Unauthorized();
            }
            string userId = request.Field("userId");
            string privacy = request.Field("privacy");
            return ChangeOwn(id, userId, i =>
            {
                i["visible"] = true;
                SetPrivacy(i, privacy);
            });
        }

        // DELETE {api}/gallery/{id} {userId}: the owner hides the item (kept, as show uses it again).
        public static async Task<IResult> Hide(HttpContext ctx, string id)
        {
            var request = await SignedRequest.ReadAsync(ctx);
            if (request == null)
            {
                return Results.Unauthorized();
            }
            string userId = request.Field("userId");
            return ChangeOwn(id, userId, i => i["visible"] = false);
        }

        // POST {api}/gallery/{id}/location {userId, longitude, latitude, privacy}: the owner sets the place.
        public static async Task<IResult> Location(HttpContext ctx, string id)
        {
            var request = await SignedRequest.ReadAsync(ctx);
            if (request == null)
            {
                return Results.Unauthorized();
            }
            string userId = request.Field("userId");
            string privacy = request.Field("privacy");
            if (!double.TryParse(request.Field("longitude"), NumberStyles.Float, CultureInfo.InvariantCulture, out double lon)
                || !double.TryParse(request.Field("latitude"), NumberStyles.Float, CultureInfo.InvariantCulture, out double lat))
            {
                return Results.BadRequest();
            }
            return ChangeOwn(id, userId, i =>
            {
                i["longitude"] = lon;
                i["latitude"] = lat;
                i["geoLocation"] = string.Format(CultureInfo.InvariantCulture, "{0:F3}, {1:F3}", lat, lon);
                SetPrivacy(i, privacy);
            });
        }

        // PUT {api}/gallery/like/{id} and /unlike/{id} {userId}: adds or removes the user among the likers.
        public static Task<IResult> Like(HttpContext ctx, string id, bool like)
        {
            return Mark(ctx, id, "likers", like, "likes");
        }

        // PUT {api}/gallery/flag/{id} {userId}: adds the user (or, with none, a new id) among the
        // flaggers; at the limit the item leaves the list.
        public static Task<IResult> Flag(HttpContext ctx, string id)
        {
            return Mark(ctx, id, "flaggers", true, "flags");
        }

        // Adds (member) or removes the request's user in the item's set under key; answers its size as count.
        static async Task<IResult> Mark(HttpContext ctx, string id, string key, bool member, string count)
        {
            var request = await SignedRequest.ReadAsync(ctx);
            if (request == null)
            {
                return Results.Unauthorized();
            }
            string userId = request.Field("userId");
            if (string.IsNullOrEmpty(userId) && key == "flaggers")
            {
                // The app flags without a sign-in: such a flag counts once, under an id of its own.
                userId = "anonymous-" + Guid.NewGuid().ToString("N");
            }
            if (string.IsNullOrEmpty(userId))
            {
                return Results.BadRequest();
            }
            var item = Change(id, i => SetMember(i, key, userId, member), out bool allowed);
            return Answer(item, item != null, new JsonObject { [count] = item == null ? 0 : Set(item, key).Count });
        }

        static bool SetMember(JsonObject item, string key, string userId, bool member)
        {
            var set = Set(item, key);
            set.Remove(userId);
            if (member)
            {
                set.Add(userId);
            }
            item[key] = new JsonArray(set.Select(s => (JsonNode)s).ToArray());
            return true;
        }
    }
}
