// Stand-in for the app's web server: the push registry (Constants.PushNotificationRegistrationBaseUrl).
// The request is the one RemoteNotificationManagerAndroid.UploadDeviceToken sends: a
// signed POST of JSON {"token": device token, "platform", "appVersion", ..., "properties": {name: value}};
// the device is stored in devices.json under its token, later properties merged into earlier ones.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Backend
{
    public static class Devices
    {
        const string DevicesFile = "devices.json";

        public static async Task<IResult> Register(HttpContext ctx, string platform)
        {
            var request = await SignedRequest.ReadAsync(ctx);
            if (request == null)
            {
                return Results.Unauthorized();
            }
            var body = request.BodyJson;
            string token = Program.Str(body, "token");
            if (string.IsNullOrEmpty(token))
            {
                return Results.BadRequest();
            }
            JsonObject device;
            lock (Program.Store.Lock)
            {
                var devices = Program.Store.Read(DevicesFile) as JsonObject ?? new JsonObject();
                device = devices[token] as JsonObject ?? new JsonObject { ["dateCreated"] = DateTime.UtcNow.ToString("o") };
                var properties = device["properties"] as JsonObject ?? new JsonObject();
                foreach (var field in body.Where(f => f.Key != "properties").ToList())
                {
                    device[field.Key] = field.Value?.DeepClone();
                }
                foreach (var property in (body["properties"] as JsonObject ?? new JsonObject()).ToList())
                {
                    properties[property.Key] = property.Value?.DeepClone();
                }
                device["properties"] = properties;
                if (platform != null)
                {
                    device["platform"] ??= platform;
                }
                device["keyId"] = request.KeyId;
                device["dateModified"] = DateTime.UtcNow.ToString("o");
                devices[token] = device;
                Program.Store.Write(DevicesFile, devices);
                device = (JsonObject)device.DeepClone();
            }
            return Program.Json(device);
        }
    }
}
