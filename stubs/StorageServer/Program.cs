// A small working replacement of the cloud storage web APIs the uploader's storages call (A360/Forge data and OSS,
// Box, Dropbox, Google Drive, OneDrive, Onshape), for running and testing here; not any real service.
// Host, routing and the in-memory store: an HttpListener on 127.0.0.1:<port>. The first path segment names the
// service host, as the client's SELSARIX_STORAGE_URL setting makes it (http://127.0.0.1:<port>/api.box.com/2.0/...).
// One account: any non-empty bearer token is accepted. The endpoints are in Services.cs.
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

namespace StorageServer
{
    /// <summary>An error answer with its HTTP status; the body is the service's error JSON.</summary>
    public class Fail : Exception
    {
        public readonly int Status; public readonly JToken Body;
        public Fail(int status, string message, JToken body = null) : base(message) { Status = status; Body = body ?? new JObject { ["error"] = message, ["status"] = status }; }
    }

    /// <summary>A file or folder (or Onshape document/element, A360 project/item): its versions are the contents.</summary>
    public class Node
    {
        public string Id, Name, ParentId, Service;
        public bool IsFolder;
        public readonly List<byte[]> Versions = new List<byte[]>();
        public readonly Dictionary<string, string> Props = new Dictionary<string, string>();
        public DateTime Created = DateTime.UtcNow, Modified = DateTime.UtcNow;
        public byte[] Content => Versions.Count == 0 ? new byte[0] : Versions[Versions.Count - 1];
        public string Sha1Hex => Hex(SHA1.Create().ComputeHash(Content));
        public static string Hex(byte[] b) => BitConverter.ToString(b).Replace("-", "").ToLowerInvariant();
    }

    /// <summary>One call: method, service host, path below it, query, headers, body and bearer token.</summary>
    public class Call
    {
        public string Method, Host, Path, Token, BaseUrl;
        public NameValueCollection Query, Headers;
        public byte[] Body;
        public Match Match;
        public string this[int group] => Match.Groups[group].Value;
        public string Text => Encoding.UTF8.GetString(Body);
        public JObject Json => Body.Length == 0 ? new JObject() : JObject.Parse(Text);
        /// <summary>The JSON of a header (Dropbox-API-Arg).</summary>
        public JObject HeaderJson(string name) => JObject.Parse(Headers[name] ?? "{}");
        public string Link(Node node) => BaseUrl + "files/" + node.Id;
    }

    /// <summary>A raw answer (file bytes) instead of JSON; Status lets a handler answer 201/202.</summary>
    public class Answer { public int Status = 200; public object Body; public Answer(int status, object body) { Status = status; Body = body; } }

    public static class Program
    {
        static readonly List<Tuple<string, Regex, Regex, Func<Call, object>, bool>> routes = new List<Tuple<string, Regex, Regex, Func<Call, object>, bool>>();
        public static readonly object Store = new object();
        /// <summary>Every node by id; links (files/{id}) and all services look nodes up here.</summary>
        public static readonly Dictionary<string, Node> Nodes = new Dictionary<string, Node>();
        /// <summary>OSS buckets: bucket key, then object key, then content.</summary>
        public static readonly Dictionary<string, SortedDictionary<string, byte[]>> Buckets = new Dictionary<string, SortedDictionary<string, byte[]>>();
        static int counter;

        /// <summary>Adds a route: hosts is a regex of service host names, pattern a regex of the path below the host.</summary>
        public static void Route(string method, string hosts, string pattern, Func<Call, object> handler, bool anonymous = false) =>
            routes.Add(Tuple.Create(method, new Regex("^(" + hosts + ")$", RegexOptions.IgnoreCase), new Regex("^" + pattern + "$"), handler, anonymous));

        public static string NewId(string prefix = "") => prefix + Interlocked.Increment(ref counter) + Guid.NewGuid().ToString("N").Substring(0, 8);

        public static Node Add(Node node) { node.Id = node.Id ?? NewId(); Nodes[node.Id] = node; return node; }

        public static Node Get(string id, string service, int status = 404) =>
            id != null && Nodes.TryGetValue(id, out var n) && n.Service == service ? n : throw new Fail(status, $"Item '{id}' was not found");

        public static IEnumerable<Node> Children(string parentId) => Nodes.Values.Where(n => n.ParentId == parentId).OrderBy(n => n.Created);

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: StorageServer.exe <port>");
                return 2;
            }

            Services.Register();
            Route("GET", ".*", "", q => new JObject { ["name"] = "storage replacement", ["status"] = "ok" }, true);
            // What the server holds (for checks): every file and OSS object, with its service and SHA-1; ?sha1= filters.
            Route("GET", ".*", "files", q => new JArray(Nodes.Values.Where(n => !n.IsFolder && n.Versions.Count > 0)
                    .Select(n => new JObject { ["service"] = n.Service, ["id"] = n.Id, ["name"] = n.Name, ["size"] = n.Content.Length, ["sha1"] = n.Sha1Hex, ["versions"] = n.Versions.Count })
                .Concat(Buckets.SelectMany(b => b.Value.Select(o => new JObject { ["service"] = "oss", ["id"] = $"urn:adsk.objects:os.object:{b.Key}/{o.Key}", ["name"] = o.Key, ["size"] = o.Value.Length, ["sha1"] = Node.Hex(SHA1.Create().ComputeHash(o.Value)), ["versions"] = 1 })))
                .Where(f => q.Query["sha1"] == null || (string)f["sha1"] == q.Query["sha1"])), true);
            Route("GET", ".*", "files/([^/]+)", q => Nodes.TryGetValue(q[1], out var n) && !n.IsFolder ? new Answer(200, n.Content) : throw new Fail(404, "No such file"), true);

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
            // The path is the first segment (the service host) and the rest; "files/{id}" and "" have no host.
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath.Trim('/'));
            var slash = path.IndexOf('/');
            string host = slash < 0 || !path.Substring(0, slash).Contains('.') ? "" : path.Substring(0, slash);
            string rest = host == "" ? path : path.Substring(slash + 1);
            try
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                var auth = request.Headers["Authorization"] ?? "";
                var call = new Call
                {
                    Method = request.HttpMethod, Host = host, Path = rest, Query = request.QueryString, Headers = request.Headers, Body = body.ToArray(),
                    BaseUrl = baseUrl, Token = Regex.Replace(auth, @"^\s*Bearer\b", "", RegexOptions.IgnoreCase).Trim()
                };
                var matches = routes.Where(r => r.Item2.IsMatch(host) && r.Item3.IsMatch(rest)).ToList();
                var route = matches.FirstOrDefault(r => r.Item1 == request.HttpMethod)
                            ?? throw (matches.Any() ? new Fail(405, $"{request.HttpMethod} is not allowed on /{path}") : new Fail(404, $"No endpoint /{path}"));
                if (!route.Item5 && call.Token == "")
                    throw new Fail(401, "The request has no access token");
                call.Match = route.Item3.Match(rest);
                lock (Store) result = route.Item4(call);
            }
            catch (Fail e) { status = e.Status; result = e.Body; }
            catch (Exception e) { status = e is JsonException ? 400 : 500; result = new JObject { ["error"] = e.Message, ["status"] = status }; }

            if (result is Answer answer) { status = answer.Status; result = answer.Body; }
            try
            {
                var response = context.Response;
                response.StatusCode = status;
                byte[] bytes = result as byte[];
                response.ContentType = bytes != null ? "application/octet-stream" : "application/json; charset=utf-8";
                bytes = bytes ?? (result == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result)));
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
                Console.WriteLine($"{request.HttpMethod} /{path} -> {status}");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("response failed: " + e.Message);
            }
        }

        /// <summary>
        /// The parts of a multipart body: (name, file name, content type, bytes). The boundary comes from the
        /// content type, else from the body's first line.
        /// </summary>
        public static List<Tuple<string, string, string, byte[]>> Multipart(Call call)
        {
            var boundary = Regex.Match(call.Headers["Content-Type"] ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            var body = call.Body;
            if (boundary == "")
            {
                var firstLine = Encoding.ASCII.GetString(body, 0, Math.Min(body.Length, 200)).Split('\r')[0];
                boundary = firstLine.StartsWith("--") ? firstLine.Substring(2) : throw new Fail(400, "Not a multipart body");
            }

            var parts = new List<Tuple<string, string, string, byte[]>>();
            var marker = Encoding.ASCII.GetBytes("--" + boundary);
            var positions = new List<int>();
            for (int i = 0; i <= body.Length - marker.Length; i++)
            {
                int j = 0;
                while (j < marker.Length && body[i + j] == marker[j]) j++;
                if (j == marker.Length) { positions.Add(i); i += marker.Length - 1; }
            }

            for (int p = 0; p + 1 < positions.Count; p++)
            {
                int start = positions[p] + marker.Length + 2, end = positions[p + 1] - 2;
                var text = Encoding.UTF8.GetString(body, start, Math.Max(0, Math.Min(end - start, 8192)));
                int headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0) continue;
                var headers = text.Substring(0, headerEnd);
                int contentStart = start + Encoding.UTF8.GetByteCount(text.Substring(0, headerEnd + 4));
                var content = new byte[Math.Max(0, end - contentStart)];
                Array.Copy(body, contentStart, content, 0, content.Length);
                parts.Add(Tuple.Create(Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value, Regex.Match(headers, "filename=\"([^\"]*)\"").Groups[1].Value,
                                       Regex.Match(headers, @"Content-Type:\s*([^\r\n]+)", RegexOptions.IgnoreCase).Groups[1].Value.Trim(), content));
            }

            return parts;
        }

        /// <summary>"bytes a-b/total" of a Content-Range header.</summary>
        public static long[] ContentRange(Call call)
        {
            var m = Regex.Match(call.Headers["Content-Range"] ?? "", @"bytes (\d+)-(\d+)/(\d+)");
            return m.Success ? new[] { long.Parse(m.Groups[1].Value), long.Parse(m.Groups[2].Value), long.Parse(m.Groups[3].Value) } : throw new Fail(400, "Missing or bad Content-Range");
        }
    }
}
