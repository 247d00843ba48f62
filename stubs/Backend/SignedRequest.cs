// Stand-in for the app's web server: reads a request signed by the app's IMAuthenticator and checks
// its signature with the shared secret of its key id (data/keys.json, or env BACKEND_KEY_ID and
// BACKEND_SHARED_SECRET). A request that fails the check gets 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace Backend
{
    public sealed class SignedRequest
    {
        public string KeyId { get; private set; }
        public string Secret { get; private set; }
        public string Body { get; private set; }
        public IFormCollection Form { get; private set; }

        public JsonObject BodyJson
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(Body) ? null : JsonNode.Parse(Body) as JsonObject;
                }
                catch (System.Text.Json.JsonException)
                {
                    return null;
                }
            }
        }

        public string Field(string name)
        {
            if (Form != null)
            {
                return Form.TryGetValue(name, out var values) ? values.ToString() : null;
            }
            return BodyJson?[name] is JsonValue v ? v.ToString() : null;
        }

        // The request read and checked, or null when its signature is missing or wrong.
        public static async Task<SignedRequest> ReadAsync(HttpContext ctx)
        {
            var request = new SignedRequest();
            string rawTarget = ctx.Features.Get<IHttpRequestFeature>()?.RawTarget ?? ctx.Request.Path.ToString();
            string resource = rawTarget.Split('?')[0];
            string data;
            if (ctx.Request.HasFormContentType && ctx.Request.ContentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                // Multipart: the data is the normalized form fields (files left out); the resource is the path.
                request.Form = await ctx.Request.ReadFormAsync();
                data = Signing.Normalize(request.Form.SelectMany(f => f.Value.Select(v => new KeyValuePair<string, string>(f.Key, v))));
            }
            else
            {
                // Otherwise: the data is the raw body, and the query parameters, normalized, join the resource.
                using (var reader = new StreamReader(ctx.Request.Body, new UTF8Encoding(false)))
                {
                    request.Body = await reader.ReadToEndAsync();
                }
                data = request.Body;
                var query = ctx.Request.Query.SelectMany(q => q.Value.Select(v => new KeyValuePair<string, string>(q.Key, v))).ToList();
                if (query.Count > 0)
                {
                    resource += "?" + Signing.Normalize(query);
                }
            }

            string date = ctx.Request.Headers["x-im-date"].ToString();
            if (!Signing.TryParseAuthorization(ctx.Request.Headers["authorization"].ToString(), out string keyId, out string signature)
                || string.IsNullOrEmpty(date))
            {
                Console.Error.WriteLine("Backend: unsigned request " + ctx.Request.Method + " " + rawTarget);
                return null;
            }
            request.KeyId = keyId;
            request.Secret = SecretOf(keyId);
            if (request.Secret == null)
            {
                Console.Error.WriteLine("Backend: unknown key id " + keyId);
                return null;
            }
            string payload = Signing.Payload(ctx.Request.Method, date, resource, data);
            if (!Signing.SameSignature(Signing.Sign(payload, request.Secret), signature))
            {
                Console.Error.WriteLine("Backend: bad signature for payload [" + payload + "]");
                return null;
            }
            return request;
        }

        static string SecretOf(string keyId)
        {
            string envId = Environment.GetEnvironmentVariable("BACKEND_KEY_ID");
            string envSecret = Environment.GetEnvironmentVariable("BACKEND_SHARED_SECRET");
            if (!string.IsNullOrEmpty(envId) && envId == keyId && envSecret != null)
            {
                return envSecret;
            }
            var keys = Program.Store.Read("keys.json") as JsonObject;
            return Program.Str(keys, keyId);
        }
    }
}
