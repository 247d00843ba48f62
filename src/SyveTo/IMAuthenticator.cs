/*
 * Signs outgoing RestSharp requests with HMAC-SHA256 and checks signatures on responses with the
 * same shared secret. Authenticate gathers query and form parameters, builds a payload of method,
 * timestamp, resource and data, signs it and adds the date and authorization headers. Parameters
 * are strictly percent-encoded and sorted ordinally so both sides build the same string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using SelreBex.MiscUtilsXamarin;
using RestSharp;
using RestSharp.Authenticators;

namespace SelreBex.SyveTo
{
	public class IMAuthenticator : IAuthenticator
	{
		private const string Digit = "1234567890";

		private const string Lower = "abcdefghijklmnopqrstuvwxyz";

		private const string Upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

		private const string AlphaNumeric =
			"ABCDEFGHIJKLMNOPQRSTUVWXYZ" + "abcdefghijklmnopqrstuvwxyz" + "1234567890";

		private const string Unreserved =
			"ABCDEFGHIJKLMNOPQRSTUVWXYZ" + "abcdefghijklmnopqrstuvwxyz" + "1234567890" + "-._~,";


		/// <summary>
		/// Filled once per process by the static constructor and assigned to every client before
		/// signing.
		/// </summary>
		static private string _UserAgent;

		private readonly string _Id;
		private readonly string _SharedSecret;
		private readonly string _XImDate;

		static IMAuthenticator()
		{
		    _UserAgent = MiscUtils.GetUserAgent();
		}

		public IMAuthenticator(string id, string sharedSecret)
		{
			_Id = id;
			_SharedSecret = sharedSecret;
			// Taken once per instance in round-trip UTC form, so every request signed by one
			// instance carries the same date in its header and payload.
			_XImDate = DateTime.UtcNow.ToString("o");
		}

		public void Authenticate(IRestClient client, IRestRequest request)
		{
            client.UserAgent = _UserAgent;
			var baseUri = new Uri(client.BaseUrl, request.Resource);
            string data;
            var parameters = new List<Parameter>();
            // Copies are made so the in-place encoding during normalization leaves the client's
            // and request's own parameters untouched.
            foreach (var p in client.DefaultParameters.Where(p => p.Type == ParameterType.GetOrPost || p.Type == ParameterType.QueryString))
            {
                parameters.Add(new Parameter(p.Name, p.Value, p.Type));
            }
		    foreach (var p in request.Parameters.Where(p => p.Type == ParameterType.GetOrPost || p.Type == ParameterType.QueryString))
			{
                parameters.Add(new Parameter(p.Name, p.Value, p.Type));
            }
			string resource = baseUri.PathAndQuery;

            // Without files or forced multipart, parameters join the signed resource as a query
            // string and the body is signed; otherwise the normalized parameters are the signed
            // data.
            if (!request.AlwaysMultipartFormData && !request.Files.Any())
            {
                request.AddHeader("content-type","application/json");
                var body = request.Parameters.Find(param => param.Type == ParameterType.RequestBody);
                // The signed body prefers request.Body over the body parameter's value; with no
                // body parameter it is empty.
                data = body == null ? string.Empty : (request.Body != null ? request.Body.Value : body.Value).ToString();
                if (parameters.Count > 0)
                {
                    resource += "?" + NormalizeRequestParameters(parameters);
                }
            }
            else
            {
                data = NormalizeRequestParameters(parameters);
            }
            // For example POST, resource /a?b=1 and body {} give the payload "POST <date> /a?b=1
            // {}".
            string payload = string.Format("{0} {1} {2} {3}", request.Method, _XImDate, resource, data);
            string signature = GetSignature(payload, _SharedSecret);

            request.AddHeader("x-im-date", _XImDate);
            request.AddHeader("authorization", String.Format("IM {0}:{1}", _Id, signature));
        }

		public static bool ResponseIsValid(IRestResponse response, string sharedSecret)
		{
			if (response.Headers != null)
			{
				// Header names are matched exactly; no headers, or a missing date or signature
				// header, makes the response invalid.
				var imDateHeader = response.Headers.FirstOrDefault(parameter => parameter.Name == "x-im-date");
				var imSignatureHeader = response.Headers.FirstOrDefault(parameter => parameter.Name == "x-im-signature");
				if (imDateHeader == null || imSignatureHeader == null)
				{
					return false;
				}
				// The response payload is the date header value, a space, then the raw content.
				var payload = string.Format("{0} {1}", imDateHeader.Value, response.Content);
				var actualSignature = GetSignature(payload, sharedSecret);
				return actualSignature.Equals(imSignatureHeader.Value.ToString());
			}

			return false;
		}

		private static string GetSignature(string payload, string secret)
		{
			// A null secret signs with an empty key; the 32-byte hash becomes 44 Base64
			// characters.
			secret = secret ?? string.Empty;
			var encoder = new UTF8Encoding();
			var secretBytes = encoder.GetBytes(secret);
			var payloadBytes = encoder.GetBytes(payload);

			using (var hmac = new HMACSHA256(secretBytes))
			{
				var hash = hmac.ComputeHash(payloadBytes);
				return Convert.ToBase64String(hash);
			}
		}

		private static string NormalizeRequestParameters(List<Parameter> parameters)
		{
			// For example b=2, a=1 and a=0 normalize to "a=0&a=1&b=2".
			var normalizedParameters = SortParametersExcludingSignature(parameters);
			var list = normalizedParameters.ConvertAll(p => p.Name + '=' + p.Value);
			var normalizedString = String.Join("&", list);
			return normalizedString;
		}

		private static List<Parameter> SortParametersExcludingSignature(List<Parameter> parameters)
		{
			// Only the list is new; encoding rewrites Name and Value on the shared Parameter
			// objects, and a null Value throws.
			var sortedParameters = new List<Parameter>(parameters);

			sortedParameters.ForEach(
				p =>
				{
					p.Name = UrlEncodeStrict(p.Name);
					p.Value = UrlEncodeStrict(p.Value.ToString());
				});

			// Ordinal order by encoded name, with equal names ordered by encoded value.
			sortedParameters.Sort(
				(x, y) => 
				    string.CompareOrdinal(x.Name, y.Name) != 0 
                    ? string.CompareOrdinal(x.Name, y.Name) 
                    : string.CompareOrdinal(x.Value.ToString(), y.Value.ToString()));

			return sortedParameters;
		}

		private static string UrlEncodeStrict(string value)
		{
			var result = string.Empty;

			foreach (Rune symbol in value.EnumerateRunes())
			{
				// Characters outside the unreserved set become one %XX per UTF-8 byte, e.g. a
				// space becomes "%20"; a character outside the basic plane is encoded whole.
				result += Unreserved.Contains(symbol.ToString()) ? symbol.ToString() : PercentEncode(symbol.ToString());
			}

			return result;
		}

		private static string PercentEncode(string s)
		{
			var utf8Bytes = Encoding.UTF8.GetBytes(s);
			var hashStringBuilder = new StringBuilder();

			foreach (byte b in utf8Bytes)
			{
				// Uppercase hex per byte, so é becomes %C3%A9.
				hashStringBuilder.Append(string.Format("%{0:X2}", b));
			}

			return hashStringBuilder.ToString();
		}
	}
}
