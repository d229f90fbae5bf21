// Stand-in for the API gateway's signing SDK, which no package registry serves. It holds only the
// members BWSginService calls and computes the SDK-HMAC-SHA256 scheme of shared/APIG-SIGNING.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace APIGATEWAY_SDK
{
    public class HttpRequest
    {
        public string method;
        public Uri url;
        public WebHeaderCollection headers = new WebHeaderCollection();
        public string body = "";

        public HttpRequest(string method, Uri url)
        {
            this.method = method;
            this.url = url;
        }
    }

    public class Signer
    {
        const string Algorithm = "SDK-HMAC-SHA256";
        const string DateHeader = "X-Sdk-Date";

        public string Key;
        public string Secret;

        public HttpWebRequest Sign(HttpRequest r)
        {
            if (r.headers[DateHeader] == null)
            {
                r.headers.Add(DateHeader, DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'"));
            }
            var signed = new SortedDictionary<string, string>(StringComparer.Ordinal);
            signed["host"] = r.url.Authority;
            foreach (string name in r.headers.AllKeys)
            {
                signed[name.ToLowerInvariant()] = r.headers[name].Trim();
            }
            string signedHeaders = string.Join(";", signed.Keys);
            string canonicalRequest = string.Join("\n",
                r.method.ToUpperInvariant(),
                CanonicalUri(r.url),
                CanonicalQuery(r.url),
                string.Concat(signed.Select(h => h.Key + ":" + h.Value + "\n")),
                signedHeaders,
                HexSha256(r.body ?? ""));
            string stringToSign = Algorithm + "\n" + r.headers[DateHeader] + "\n" + HexSha256(canonicalRequest);
            string signature;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Secret ?? "")))
            {
                signature = Hex(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            }

            var request = (HttpWebRequest)WebRequest.Create(r.url);
            request.Method = r.method;
            foreach (string name in r.headers.AllKeys)
            {
                request.Headers.Add(name, r.headers[name]);
            }
            request.Headers.Add("Authorization", Algorithm + " Access=" + Key + ", SignedHeaders=" + signedHeaders + ", Signature=" + signature);
            return request;
        }

        static string CanonicalUri(Uri url)
        {
            string path = string.Join("/", url.AbsolutePath.Split('/').Select(s => Uri.EscapeDataString(Uri.UnescapeDataString(s))));
            return path.EndsWith("/") ? path : path + "/";
        }

        static string CanonicalQuery(Uri url)
        {
            return string.Join("&", url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2).Select(x => Uri.EscapeDataString(Uri.UnescapeDataString(x))).ToArray())
                .OrderBy(p => p[0], StringComparer.Ordinal)
                .Select(p => p[0] + "=" + (p.Length > 1 ? p[1] : "")));
        }

        static string HexSha256(string text)
        {
            using (var sha = SHA256.Create())
            {
                return Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }
}
