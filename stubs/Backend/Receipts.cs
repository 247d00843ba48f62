// Stand-in for the app's web server: the receipt check (Constants.ReceiptValidationBaseUrl + "/android").
// Nothing is ever paid for here: every receipt is answered as not valid (isValid false, status 1),
// echoing the receipt's package, product and token. The answer is signed with x-im-date and
// x-im-signature as IMAuthenticator.ResponseIsValid checks, and each check is kept in receipts.json.
using System;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using static Backend.Program;

namespace Backend
{
    public static class Receipts
    {
        const string ReceiptsFile = "receipts.json";

        public static async Task<IResult> Verify(HttpContext ctx, string platform)
        {
            var request = await SignedRequest.ReadAsync(ctx);
            if (request == null)
            {
                return Results.Unauthorized();
            }
            var receipt = request.BodyJson?["receipt"] as JsonObject;
            if (receipt == null)
            {
                return Results.BadRequest();
            }
            string token = Str(receipt, "purchaseToken") ?? Str(receipt, "token");
            var data = new JsonObject
            {
                ["status"] = 1,
                ["packageName"] = Str(receipt, "packageName"),
                ["productId"] = Str(receipt, "productId"),
                ["purchaseToken"] = token,
            };
            lock (Program.Store.Lock)
            {
                var checks = Program.Store.Read(ReceiptsFile) as JsonArray ?? new JsonArray();
                checks.Add(new JsonObject
                {
                    ["date"] = DateTime.UtcNow.ToString("o"),
                    ["platform"] = platform,
                    ["keyId"] = request.KeyId,
                    ["receipt"] = receipt.DeepClone(),
                    ["signature"] = request.BodyJson?["signature"]?.DeepClone(),
                    ["isValid"] = false,
                });
                Program.Store.Write(ReceiptsFile, checks);
            }
            string body = new JsonObject { ["isValid"] = false, ["data"] = data }.ToJsonString(Program.JsonOptions);
            string date = DateTime.UtcNow.ToString("o");
            ctx.Response.Headers["x-im-date"] = date;
            ctx.Response.Headers["x-im-signature"] = Signing.Sign(date + " " + body, request.Secret);
            return Results.Bytes(Encoding.UTF8.GetBytes(body), "application/json; charset=utf-8");
        }
    }
}
