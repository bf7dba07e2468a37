// A small working replacement of the SelsaRix web API for running and testing the client here.
// Host, routing and tokens: an HttpListener on 127.0.0.1:<port>; the endpoints are in Api.cs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelsaRixApi
{
    /// <summary>An error answer: {"error": code, "message": text, "status": n}.</summary>
    public class ApiError : Exception
    {
        public readonly int Status; public readonly string Code;
        public ApiError(int status, string code, string message) : base(message) { Status = status; Code = code; }
    }

    /// <summary>One call: route values, query, body (exact bytes and as UTF-8 text) and the signed-in login.</summary>
    public class Req
    {
        public string Method, Path, Body, Login, BaseUrl, ContentType;
        public byte[] Bytes = new byte[0];
        public Dictionary<string, string> Route = new Dictionary<string, string>();
        public NameValueCollection Query;
        public string this[string name] => Route.TryGetValue(name, out var v) ? v : Query[name];
        public JToken Json => string.IsNullOrWhiteSpace(Body) ? new JObject() : JToken.Parse(Body);

        /// <summary>
        /// The parts of a multipart body (boundary from the Content-Type, else the first line): name,
        /// file name and the exact content bytes. Latin-1 maps each byte to one char, so no byte changes.
        /// </summary>
        public List<Tuple<string, string, byte[]>> Parts()
        {
            var latin1 = Encoding.GetEncoding(28591);
            var text = latin1.GetString(Bytes);
            var boundary = Regex.Match(ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            var delimiter = boundary != "" ? "--" + boundary : text.Split(new[] { "\r\n" }, 2, StringSplitOptions.None)[0];
            if (delimiter.Length < 3 || !delimiter.StartsWith("--") || !text.StartsWith(delimiter, StringComparison.Ordinal))
                throw new ApiError(400, "bad_request", "A multipart body is expected.");

            var parts = new List<Tuple<string, string, byte[]>>();
            foreach (var part in text.Split(new[] { "\r\n" + delimiter }, StringSplitOptions.None))
            {
                var split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (split < 0) continue;
                var headers = Encoding.UTF8.GetString(latin1.GetBytes(part.Substring(0, split)));
                string Header(string key) => Regex.Match(headers, "\\b" + key + "=\"([^\"]*)\"").Groups[1].Value;
                parts.Add(Tuple.Create(Header("name"), Header("filename"), latin1.GetBytes(part.Substring(split + 4))));
            }

            return parts;
        }
    }

    /// <summary>A raw answer (file bytes) instead of JSON.</summary>
    public class RawResult { public byte[] Bytes; public string ContentType; }

    public static class Program
    {
        static readonly List<Tuple<string, Regex, Func<Req, object>, bool>> routes = new List<Tuple<string, Regex, Func<Req, object>, bool>>();
        public static Options Options = new Options();

        /// <summary>Adds a route; "{name}" matches one path segment. Anonymous routes need no token.</summary>
        public static void Route(string method, string pattern, Func<Req, object> handler, bool anonymous = false)
        {
            var regex = "^" + Regex.Replace(pattern.Trim('/'), @"\{(\w+)\}", "(?<$1>[^/]+)") + "/?$";
            routes.Add(Tuple.Create(method, new Regex(regex, RegexOptions.IgnoreCase), handler, anonymous));
        }

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: SelsaRixApi.exe <port> [--plugin-version V] [--plugin-file F] [--plugin-info-file P] [--token-lifetime S] [--team-settings-auto-usage true]");
                return 2;
            }

            for (var i = 1; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--plugin-version": Options.PluginVersion = args[i + 1]; break;
                    case "--plugin-file": Options.PluginFile = args[i + 1]; break;
                    case "--plugin-info-file": Options.PluginInfoFile = args[i + 1]; break;
                    case "--token-lifetime": Options.TokenLifetime = int.Parse(args[i + 1]); break;
                    case "--team-settings-auto-usage": Options.TeamSettingsAutoUsage = bool.Parse(args[i + 1]); break;
                }
            }

            Api.Register();
            var baseUrl = $"http://127.0.0.1:{port}/";
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Console.WriteLine(baseUrl);
            Console.Out.Flush();
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context, baseUrl));
            }
        }

        static void Handle(HttpListenerContext context, string baseUrl)
        {
            var request = context.Request;
            int status = 200; object result;
            try
            {
                var rawPath = request.RawUrl.Split('?')[0].Trim('/');
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                var req = new Req { Method = request.HttpMethod, Path = rawPath, Bytes = body.ToArray(), Body = Encoding.UTF8.GetString(body.ToArray()), ContentType = request.ContentType, Query = request.QueryString, BaseUrl = baseUrl };
                var pathMatches = routes.Select(r => Tuple.Create(r, r.Item2.Match(rawPath))).Where(t => t.Item2.Success).ToList();
                var match = pathMatches.FirstOrDefault(t => t.Item1.Item1 == request.HttpMethod);
                if (match == null)
                    throw pathMatches.Any() ? new ApiError(405, "method_not_allowed", $"{request.HttpMethod} is not allowed on /{rawPath}")
                                            : new ApiError(404, "not_found", $"No endpoint /{rawPath}");

                foreach (var name in match.Item1.Item2.GetGroupNames().Where(n => !char.IsDigit(n[0])))
                    req.Route[name] = Uri.UnescapeDataString(match.Item2.Groups[name].Value);

                if (!match.Item1.Item4)
                {
                    var bearer = request.Headers["Authorization"];
                    req.Login = Tokens.Validate(req.Query["token"] ?? (bearer != null && bearer.StartsWith("Bearer ") ? bearer.Substring(7) : null), "access");
                }

                lock (Api.Store) result = match.Item1.Item3(req);
            }
            catch (ApiError e)
            {
                status = e.Status;
                result = new JObject { ["error"] = e.Code, ["message"] = e.Message, ["status"] = e.Status };
            }
            catch (Exception e)
            {
                status = e is JsonException ? 400 : 500;
                result = new JObject { ["error"] = status == 400 ? "bad_request" : "internal_error", ["message"] = e.Message, ["status"] = status };
            }

            try
            {
                var response = context.Response;
                response.StatusCode = status;
                byte[] bytes;
                if (result is RawResult raw) { bytes = raw.Bytes; response.ContentType = raw.ContentType; }
                else
                {
                    bytes = result == null ? new byte[0] : Encoding.UTF8.GetBytes(result is string s ? s : JsonConvert.SerializeObject(result));
                    response.ContentType = result is string ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
                }

                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
                Console.WriteLine($"{request.HttpMethod} /{request.RawUrl.Split('?')[0].Trim('/')} -> {status}");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("response failed: " + e.Message);
            }
        }
    }

    public class Options
    {
        public string PluginVersion = "1.0.0.0", PluginFile, PluginInfoFile;
        public int TokenLifetime = 3600;
        public bool TeamSettingsAutoUsage;
    }

    /// <summary>
    /// JWT-shaped tokens signed with HMAC-SHA256 ("sub"/"email" = login, "typ" = access or refresh,
    /// "exp" in Unix seconds). Signing keeps them verifiable across restarts; anything else is refused.
    /// </summary>
    public static class Tokens
    {
        static readonly byte[] key = Encoding.UTF8.GetBytes("selsarix-api-replacement-signing-key");

        public static string Issue(string login, string type, int lifetimeSeconds)
        {
            var header = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"));
            var exp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + lifetimeSeconds;
            var payload = B64(Encoding.UTF8.GetBytes(new JObject { ["sub"] = login, ["email"] = login, ["typ"] = type, ["exp"] = exp, ["jti"] = Guid.NewGuid().ToString("N") }.ToString(Formatting.None)));
            return header + "." + payload + "." + Sign(header + "." + payload);
        }

        /// <summary>Returns the login of a valid token of the given type, else throws 401.</summary>
        public static string Validate(string token, string type)
        {
            var parts = (token ?? string.Empty).Split('.');
            if (parts.Length != 3 || Sign(parts[0] + "." + parts[1]) != parts[2])
                throw new ApiError(401, "invalid_token", "The token is missing or not valid.");

            var payload = JObject.Parse(Encoding.UTF8.GetString(Unb64(parts[1])));
            if ((string)payload["typ"] != type)
                throw new ApiError(401, "invalid_token", "The token is not an " + type + " token.");
            if ((long)payload["exp"] <= DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                throw new ApiError(401, "token_expired", "The token has expired.");

            return (string)payload["sub"];
        }

        static string Sign(string data) { using (var h = new HMACSHA256(key)) return B64(h.ComputeHash(Encoding.UTF8.GetBytes(data))); }
        static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        static byte[] Unb64(string s) { s = s.Replace('-', '+').Replace('_', '/'); return Convert.FromBase64String(s + new string('=', (4 - s.Length % 4) % 4)); }
    }
}
