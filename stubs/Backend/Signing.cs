// Stand-in for the app's web server: checks the "IM" request signatures that the app's
// SyveTo/IMAuthenticator.cs makes, and signs responses the way IMAuthenticator.ResponseIsValid checks them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Backend
{
    public static class Signing
    {
        // The characters IMAuthenticator.UrlEncodeStrict leaves as they are.
        const string Unreserved = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz1234567890-._~,";

        public static string Sign(string payload, string secret)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret ?? string.Empty)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(payload)));
            }
        }

        // Percent-encoding of the value's UTF-8 bytes: an unreserved byte is kept, any other becomes %XX.
        public static string EncodeStrict(string value)
        {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? string.Empty))
            {
                if (Unreserved.IndexOf((char)b) >= 0)
                {
                    sb.Append((char)b);
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        // Names and values encoded, sorted ordinally by name then value, joined as name=value with '&'.
        public static string Normalize(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            var encoded = parameters.Select(p => (Name: EncodeStrict(p.Key), Value: EncodeStrict(p.Value))).ToList();
            encoded.Sort((x, y) => string.CompareOrdinal(x.Name, y.Name) != 0
                ? string.CompareOrdinal(x.Name, y.Name)
                : string.CompareOrdinal(x.Value, y.Value));
            return string.Join("&", encoded.Select(p => p.Name + "=" + p.Value));
        }

        // "{METHOD} {x-im-date} {resource} {data}", as IMAuthenticator.Authenticate builds it.
        public static string Payload(string method, string date, string resource, string data)
        {
            return string.Format("{0} {1} {2} {3}", method, date, resource, data);
        }

        // Splits "IM id:signature" into its parts; false when the header has another form.
        public static bool TryParseAuthorization(string header, out string keyId, out string signature)
        {
            keyId = null;
            signature = null;
            if (string.IsNullOrEmpty(header) || !header.StartsWith("IM ", StringComparison.Ordinal))
            {
                return false;
            }
            string rest = header.Substring(3);
            int colon = rest.IndexOf(':');
            if (colon <= 0)
            {
                return false;
            }
            keyId = rest.Substring(0, colon);
            signature = rest.Substring(colon + 1);
            return signature.Length > 0;
        }

        public static bool SameSignature(string expected, string actual)
        {
            return CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(expected), Encoding.ASCII.GetBytes(actual ?? string.Empty));
        }
    }
}
