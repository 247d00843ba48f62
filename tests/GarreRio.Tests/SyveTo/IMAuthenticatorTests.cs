/*
 * Sends requests through RestSharp with IMAuthenticator to a loopback server that records them,
 * then recomputes the signature from the request as received. The tests fix how each kind of
 * request forms the signed resource and data. A JSON body is signed as sent, query parameters are
 * percent-encoded and sorted into the resource, and multipart form fields, not the file, form the
 * data. ResponseIsValid checks a response's x-im-signature against an HMAC of its x-im-date header
 * and body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using RestSharp;
using SelreBex.SyveTo;
using Xunit;

namespace GarreRio.Tests.SyveTo
{
	/// <summary>
	/// The gallery and receipt calls are signed: authorization "IM id:base64(HMAC-SHA256(secret,
	/// "METHOD date resource data"))". The server recomputes it from what arrives, so these tests
	/// recompute it from the request as it was sent.
	/// </summary>
	public class IMAuthenticatorTests
	{
		const string Id = "NCAAF";
		const string Secret = "test-shared-secret";

		/// <summary>
		/// Base64 of HMAC-SHA256 over the UTF-8 payload, keyed with the UTF-8 secret; this is the
		/// value both sides compare.
		/// </summary>
		static string Hmac(string payload)
		{
			using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Secret)))
				return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(payload)));
		}

		static LoopbackServer.SentRequest Send(string path, Func<RestRequest> build)
		{
			// Each call gets its own server answering "{}", disposed once the received request has
			// been read.
			using (var server = new LoopbackServer("{}")) {
				var client = new RestClient(server.Url + path);
				client.Authenticator = new IMAuthenticator(Id, Secret);
				// Blocks on the async call, so the request has reached the server before Received
				// is read.
				var response = client.ExecuteTaskAsync(build()).Result;
				Assert.Equal(System.Net.HttpStatusCode.OK, response.StatusCode);
				return server.Received;
			}
		}

		static void AssertSignedAs(LoopbackServer.SentRequest sent, string resource, string data)
		{
			var date = sent.Headers["x-im-date"];
			Assert.False(string.IsNullOrEmpty(date));
			// The four parts are joined by single spaces; data is empty when the request has no
			// body to sign.
			var payload = string.Format("{0} {1} {2} {3}", sent.Method, date, resource, data);
			Assert.Equal("IM " + Id + ":" + Hmac(payload), sent.Headers["authorization"]);
		}

		[Fact]
		public void JsonBodyIsSignedAsTheJsonTextThatIsSent()
		{
			var sent = Send("api/sports/v2/gallery/abc/show", () => {
				var request = new RestRequest(Method.POST);
				request.AddJsonBody(new Dictionary<string, string> { { "userId", "10 20" }, { "privacy", "True" } });
				return request;
			});

			var body = Encoding.UTF8.GetString(sent.Body);
			Assert.Contains("\"userId\":\"10 20\"", body);
			Assert.StartsWith("application/json", sent.ContentType);
			// The resource is the path alone, because this request has no query.
			AssertSignedAs(sent, "/api/sports/v2/gallery/abc/show", body);
		}

		[Fact]
		public void QueryParametersAreStrictlyEncodedSortedAndSignedInTheResource()
		{
			var sent = Send("api/sports/v2/gallery", () => {
				var request = new RestRequest(Method.GET);
				request.AddParameter("tag", "Fan Gallery");
				request.AddParameter("teamId", "a,b~c");
				request.AddQueryParameter("locale", "en-US");
				request.AddParameter("from", "é/1");
				request.AddParameter("tag", "Abc");
				request.AddParameter("caption", "Go \U0001F3C8");
				return request;
			});

			Assert.Equal("GET", sent.Method);
			// Keys sort by name, and a repeated key sorts by value (Abc before Fan Gallery).
			// Spaces become %20, "é" and the emoji become their UTF-8 bytes escaped and "/"
			// becomes %2F, while ",", "~" and "-" stay as they are. AddParameter on a GET lands in
			// the query next to AddQueryParameter.
			AssertSignedAs(sent,
				"/api/sports/v2/gallery?caption=Go%20%F0%9F%8F%88&from=%C3%A9%2F1&locale=en-US&tag=Abc&tag=Fan%20Gallery&teamId=a,b~c",
				string.Empty);
		}

		[Fact]
		public void MultipartUploadSignsTheFormFieldsAsDataAndNotTheFile()
		{
			var file = Temp.Jpeg();
			try {
				var sent = Send("api/sports/v2/gallery", () => {
					var request = new RestRequest(Method.POST);
					request.AlwaysMultipartFormData = true;
					request.AddFile("upload", file);
					request.AddParameter("name", "2026-12-14-12-00-00Z.jpg");
					request.AddParameter("masks", "m1,m2");
					request.AddParameter("privacy", "False");
					return request;
				});

				Assert.StartsWith("multipart/form-data", sent.ContentType);
				// The fields are sorted by name and joined with &, with these values as given; the
				// uploaded file takes no part.
				AssertSignedAs(sent, "/api/sports/v2/gallery",
					"masks=m1,m2&name=2026-12-14-12-00-00Z.jpg&privacy=False");
			} finally {
				File.Delete(file);
			}
		}

		static IRestResponse Fetch(string body, IDictionary<string, string> headers)
		{
			using (var server = new LoopbackServer(body)) {
				foreach (var header in headers)
					server.ResponseHeaders[header.Key] = header.Value;
				var client = new RestClient(server.Url + "api/iap/v1/verify/android");
				// No authenticator here; the headers set on the server's response are what
				// ResponseIsValid checks.
				return client.ExecuteTaskAsync(new RestRequest(Method.POST)).Result;
			}
		}

		[Fact]
		public void ResponseIsValidOnlyWhenSignedOverDateAndBodyWithTheSecret()
		{
			const string body = "{\"isValid\":true,\"data\":{\"status\":0}}";
			const string date = "2026-12-14T12:00:00.0000000Z";
			// The signature covers the date, one space and the body.
			var signature = Hmac(date + " " + body);

			var signed = Fetch(body, new Dictionary<string, string> { { "x-im-date", date }, { "x-im-signature", signature } });
			Assert.True(IMAuthenticator.ResponseIsValid(signed, Secret));
			Assert.False(IMAuthenticator.ResponseIsValid(signed, "another-secret"));

			// Same headers with a changed body: the signature no longer matches.
			var tampered = Fetch(body.Replace("true", "false"), new Dictionary<string, string> { { "x-im-date", date }, { "x-im-signature", signature } });
			Assert.False(IMAuthenticator.ResponseIsValid(tampered, Secret));

			var unsigned = Fetch(body, new Dictionary<string, string> { { "x-im-date", date } });
			// Without x-im-signature the response is not valid.
			Assert.False(IMAuthenticator.ResponseIsValid(unsigned, Secret));
		}
	}
}
