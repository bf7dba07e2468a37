// A small working replacement of the cloud storage web APIs the uploader's storages call, for running and testing
// here: the endpoints of each service (only the requests the storages make), answered from the files kept in
// Program's store. Folders, versions, upload sessions and links are real state; nothing is canned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using static StorageServer.Program;

namespace StorageServer
{
    /// <summary>A chunked upload in progress (Box, Dropbox, OneDrive).</summary>
    public class Session
    {
        public string Id, Name, FolderId, FileId;
        public long Size;
        public int PartSize;
        public bool Closed;
        public readonly MemoryStream Data = new MemoryStream();
        public readonly SortedDictionary<long, byte[]> Parts = new SortedDictionary<long, byte[]>();
    }

    public static class Services
    {
        const string Forge = @"developer\.api\.autodesk\.com", BoxApi = @"api\.box\.com", BoxUpload = @"upload\.box\.com",
                     DbxApi = @"api\.dropboxapi\.com", DbxContent = @"content\.dropboxapi\.com", Google = @"www\.googleapis\.com",
                     Graph = @"graph\.microsoft\.com", Onshape = @"cad\.onshape\.com|demo-c\.dev\.onshape\.com";
        const string FolderMime = "application/vnd.google-apps.folder", A360Bucket = "wip.dm.prod";
        const int BoxPartSize = 8 * 1024 * 1024;

        static readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        static readonly Dictionary<string, Node> dropbox = new Dictionary<string, Node>();
        static readonly HashSet<string> reservedObjects = new HashSet<string>();
        static Node boxRoot, googleRoot, oneDriveRoot;
        static string hubKey, hubId;

        public static void Register()
        {
            boxRoot = Add(new Node { Id = "0", Name = "All Files", IsFolder = true, Service = "box" });
            googleRoot = Add(new Node { Name = "My Drive", IsFolder = true, Service = "google" });
            googleRoot.Props["mimeType"] = FolderMime;
            oneDriveRoot = Add(new Node { Name = "root", IsFolder = true, Service = "onedrive" });
            hubKey = "pe" + Guid.NewGuid().ToString("N").Substring(0, 8);
            hubId = "a." + B64("personal:" + hubKey);
            Buckets[A360Bucket] = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            RegisterBox();
            RegisterDropbox();
            RegisterGoogle();
            RegisterOneDrive();
            RegisterOnshape();
            RegisterForge();
        }

        static Session NewSession(Session s) { s.Id = NewId("s"); sessions[s.Id] = s; return s; }
        static Session FindSession(string id, Func<Fail> missing) => sessions.TryGetValue(id ?? "", out var s) ? s : throw missing();
        static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        static string Sha1B64(byte[] b) => Convert.ToBase64String(SHA1.Create().ComputeHash(b));
        static string Time(DateTime t) => t.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
        static Node Child(Node parent, string name) => Children(parent.Id).FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        static IEnumerable<Node> Descendants(string id) => Children(id).SelectMany(c => new[] { c }.Concat(Descendants(c.Id)));

        // ---------------------------------------------------------------- Box: api.box.com/2.0, upload.box.com/api/2.0

        static Fail BoxFail(int status, string code, string message) =>
            new Fail(status, message, new JObject { ["type"] = "error", ["status"] = status, ["code"] = code, ["message"] = message });

        static Node BoxItem(string id, bool folder)
        {
            var n = id != null && Nodes.TryGetValue(id, out var found) && found.Service == "box" ? found : null;
            return n != null && n.IsFolder == folder ? n : throw BoxFail(404, "not_found", $"Not found: {(folder ? "folder" : "file")} '{id}'");
        }

        static void BoxNameFree(Node folder, string name)
        {
            if (string.IsNullOrWhiteSpace(name)) throw BoxFail(400, "bad_request", "A name is required");
            var existing = Child(folder, name);
            if (existing != null)
                throw new Fail(409, "Item with the same name already exists", new JObject { ["type"] = "error", ["status"] = 409, ["code"] = "item_name_in_use",
                    ["context_info"] = new JObject { ["conflicts"] = BoxJson(existing) } });
        }

        static JObject BoxJson(Node n) => new JObject
        {
            ["type"] = n.IsFolder ? "folder" : "file", ["id"] = n.Id, ["name"] = n.Name, ["etag"] = n.Versions.Count.ToString(),
            ["size"] = n.IsFolder ? Descendants(n.Id).Sum(c => (long)c.Content.Length) : n.Content.Length, ["sha1"] = n.IsFolder ? null : n.Sha1Hex,
            ["file_version"] = n.IsFolder ? null : new JObject { ["type"] = "file_version", ["id"] = n.Id + "-" + n.Versions.Count },
            ["parent"] = n.ParentId == null ? null : new JObject { ["type"] = "folder", ["id"] = n.ParentId },
            ["modified_at"] = Time(n.Modified)
        };

        static Answer BoxEntries(Node n) => new Answer(201, new JObject { ["total_count"] = 1, ["entries"] = new JArray(BoxJson(n)) });

        static JObject BoxSessionJson(Session s) => new JObject
        {
            ["id"] = s.Id, ["type"] = "upload_session", ["part_size"] = s.PartSize, ["total_parts"] = (int)((s.Size + s.PartSize - 1) / s.PartSize),
            ["num_parts_processed"] = s.Parts.Count, ["session_expires_at"] = Time(DateTime.UtcNow.AddDays(7))
        };

        static string BoxPartId(long offset) => (offset / BoxPartSize + 1).ToString("X8");

        static void RegisterBox()
        {
            Route("GET", BoxApi, "2.0/folders/([^/]+)/items", q =>
            {
                var items = Children(BoxItem(q[1], true).Id).Select(BoxJson).ToList();
                return new JObject { ["total_count"] = items.Count, ["entries"] = new JArray(items), ["offset"] = 0, ["limit"] = 1000 };
            });
            Route("POST", BoxApi, "2.0/folders", q =>
            {
                var parent = BoxItem((string)q.Json["parent"]?["id"], true);
                var name = (string)q.Json["name"];
                BoxNameFree(parent, name);
                return new Answer(201, BoxJson(Add(new Node { Name = name, ParentId = parent.Id, IsFolder = true, Service = "box" })));
            });
            Route("POST", BoxUpload, "api/2.0/files/content", q =>
            {
                var parts = Multipart(q);
                var attributes = JObject.Parse(Encoding.UTF8.GetString(parts.FirstOrDefault(p => p.Item1 == "attributes")?.Item4 ?? throw BoxFail(400, "bad_request", "No attributes part")));
                var file = parts.FirstOrDefault(p => p.Item1 == "file") ?? throw BoxFail(400, "bad_request", "No file part");
                var folder = BoxItem((string)attributes["parent"]?["id"], true);
                var name = (string)attributes["name"] ?? file.Item2;
                BoxNameFree(folder, name);
                var node = Add(new Node { Name = name, ParentId = folder.Id, Service = "box" });
                node.Versions.Add(file.Item4);
                return BoxEntries(node);
            });
            Route("POST", BoxUpload, "api/2.0/files/([^/]+)/content", q =>
            {
                var node = BoxItem(q[1], false);
                node.Versions.Add((Multipart(q).FirstOrDefault(p => p.Item1 == "file") ?? throw BoxFail(400, "bad_request", "No file part")).Item4);
                node.Modified = DateTime.UtcNow;
                return BoxEntries(node);
            });
            Route("POST", BoxUpload, "api/2.0/files/upload_sessions", q =>
            {
                var folder = BoxItem((string)q.Json["folder_id"], true);
                BoxNameFree(folder, (string)q.Json["file_name"]);
                var session = NewSession(new Session { Name = (string)q.Json["file_name"], FolderId = folder.Id, Size = (long)q.Json["file_size"], PartSize = BoxPartSize });
                return new Answer(201, BoxSessionJson(session));
            });
            Route("POST", BoxUpload, "api/2.0/files/([^/]+)/upload_sessions", q =>
            {
                var node = BoxItem(q[1], false);
                var session = NewSession(new Session { Name = (string)q.Json["file_name"] ?? node.Name, FileId = node.Id, Size = (long)q.Json["file_size"], PartSize = BoxPartSize });
                return new Answer(201, BoxSessionJson(session));
            });
            Route("PUT", BoxUpload, "api/2.0/files/upload_sessions/([^/]+)", q =>
            {
                var s = FindSession(q[1], () => BoxFail(404, "not_found", "No upload session " + q[1]));
                var range = ContentRange(q);
                if (Regex.Match(q.Headers["Digest"] ?? "", "sha=(.+)").Groups[1].Value != Sha1B64(q.Body))
                    throw BoxFail(412, "sha1_mismatch", "The Digest header does not match the part");
                if (range[2] != s.Size || range[1] - range[0] + 1 != q.Body.Length || range[0] % s.PartSize != 0 || (q.Body.Length != s.PartSize && range[1] != s.Size - 1))
                    throw BoxFail(416, "range_not_satisfiable", "The part does not fit the session");
                s.Parts[range[0]] = q.Body;
                return new JObject { ["part"] = new JObject { ["part_id"] = BoxPartId(range[0]), ["offset"] = range[0], ["size"] = q.Body.Length, ["sha1"] = Node.Hex(SHA1.Create().ComputeHash(q.Body)) } };
            });
            Route("POST", BoxUpload, "api/2.0/files/upload_sessions/([^/]+)/commit", q =>
            {
                var s = FindSession(q[1], () => BoxFail(404, "not_found", "No upload session " + q[1]));
                var listed = (q.Json["parts"] as JArray ?? throw BoxFail(400, "bad_request", "No parts")).Select(p => (string)p["part_id"]).ToList();
                var data = new MemoryStream();
                foreach (var part in s.Parts.Where(p => listed.Contains(BoxPartId(p.Key))))
                {
                    if (data.Length != part.Key) break;
                    data.Write(part.Value, 0, part.Value.Length);
                }
                if (data.Length != s.Size || listed.Count != s.Parts.Count)
                    throw BoxFail(400, "missing_parts", "The listed parts do not make up the file");
                var content = data.ToArray();
                if (Regex.Match(q.Headers["Digest"] ?? "", "sha=(.+)").Groups[1].Value != Sha1B64(content))
                    throw BoxFail(412, "sha1_mismatch", "The Digest header does not match the file");
                Node node;
                if (s.FileId != null)
                    node = BoxItem(s.FileId, false);
                else
                {
                    var folder = BoxItem(s.FolderId, true);
                    BoxNameFree(folder, s.Name);
                    node = Add(new Node { Name = s.Name, ParentId = folder.Id, Service = "box" });
                }
                node.Versions.Add(content);
                node.Modified = DateTime.UtcNow;
                sessions.Remove(s.Id);
                return BoxEntries(node);
            });
        }

        // ---------------------------------------------------------------- Dropbox: api.dropboxapi.com/2, content.dropboxapi.com/2

        static Fail DbxFail(string summary, JObject error = null) =>
            new Fail(409, summary, new JObject { ["error_summary"] = summary + "/..", ["error"] = error ?? new JObject { [".tag"] = summary.Split('/')[0] } });

        static string DbxMode(JToken mode) => mode == null ? "add" : mode.Type == JTokenType.Object ? (string)mode[".tag"] : (string)mode;

        static Node DbxFile(string path) =>
            path != null && dropbox.TryGetValue(path.ToLowerInvariant(), out var n) ? n : throw DbxFail("path/not_found");

        static JObject DbxJson(Node n) => new JObject
        {
            [".tag"] = "file", ["name"] = n.Name, ["id"] = n.Id, ["path_lower"] = n.Props["path"].ToLowerInvariant(), ["path_display"] = n.Props["path"],
            ["rev"] = n.Versions.Count.ToString("x9"), ["size"] = n.Content.Length, ["server_modified"] = n.Modified.ToString("yyyy-MM-ddTHH:mm:ssZ"),
            ["client_modified"] = n.Modified.ToString("yyyy-MM-ddTHH:mm:ssZ")
        };

        static JObject DbxLink(Call q, Node n) => new JObject
        {
            [".tag"] = "file", ["url"] = q.Link(n) + "?dl=0", ["name"] = n.Name, ["id"] = n.Id, ["path_lower"] = n.Props["path"].ToLowerInvariant(),
            ["link_permissions"] = new JObject { ["resolved_visibility"] = new JObject { [".tag"] = n.Props["link"] } }
        };

        static Node DbxSave(string path, string mode, byte[] content)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith("/") || path.EndsWith("/") || path.Contains("//"))
                throw DbxFail("path/malformed_path");
            if (dropbox.TryGetValue(path.ToLowerInvariant(), out var node))
            {
                if (mode != "overwrite") throw DbxFail("path/conflict");
            }
            else
            {
                node = Add(new Node { Id = NewId("id:"), Name = path.Substring(path.LastIndexOf('/') + 1), Service = "dropbox" });
                node.Props["path"] = path;
                dropbox[path.ToLowerInvariant()] = node;
            }
            node.Versions.Add(content);
            node.Modified = DateTime.UtcNow;
            return node;
        }

        /// <summary>The session of a cursor; the offset must be the number of bytes it holds.</summary>
        static Session DbxCursor(JToken cursor)
        {
            var s = FindSession((string)cursor?["session_id"], () => DbxFail("lookup_failed/not_found"));
            if (s.Closed) throw DbxFail("lookup_failed/closed");
            if ((long?)cursor["offset"] != s.Data.Length)
                throw DbxFail("lookup_failed/incorrect_offset", new JObject { [".tag"] = "incorrect_offset", ["correct_offset"] = s.Data.Length });
            return s;
        }

        static void RegisterDropbox()
        {
            Route("POST", DbxContent, "2/files/upload", q =>
            {
                var arg = q.HeaderJson("Dropbox-API-Arg");
                return DbxJson(DbxSave((string)arg["path"], DbxMode(arg["mode"]), q.Body));
            });
            Route("POST", DbxContent, "2/files/upload_session/start", q =>
            {
                var s = NewSession(new Session { Closed = (bool?)q.HeaderJson("Dropbox-API-Arg")["close"] ?? false });
                s.Data.Write(q.Body, 0, q.Body.Length);
                return new JObject { ["session_id"] = s.Id };
            });
            Route("POST", DbxContent, "2/files/upload_session/append_v2", q =>
            {
                var arg = q.HeaderJson("Dropbox-API-Arg");
                var s = DbxCursor(arg["cursor"]);
                s.Data.Write(q.Body, 0, q.Body.Length);
                s.Closed = (bool?)arg["close"] ?? false;
                return null;
            });
            Route("POST", DbxContent, "2/files/upload_session/finish", q =>
            {
                var arg = q.HeaderJson("Dropbox-API-Arg");
                var s = sessions.TryGetValue((string)arg["cursor"]?["session_id"] ?? "", out var open) && open.Closed ? open : DbxCursor(arg["cursor"]);
                if ((long?)arg["cursor"]["offset"] != s.Data.Length)
                    throw DbxFail("lookup_failed/incorrect_offset", new JObject { [".tag"] = "incorrect_offset", ["correct_offset"] = s.Data.Length });
                s.Data.Write(q.Body, 0, q.Body.Length);
                sessions.Remove(s.Id);
                return DbxJson(DbxSave((string)arg["commit"]?["path"], DbxMode(arg["commit"]?["mode"]), s.Data.ToArray()));
            });
            Route("POST", DbxApi, "2/sharing/list_shared_links", q =>
            {
                var path = (string)q.Json["path"];
                var files = path == null ? dropbox.Values.ToList() : new List<Node> { DbxFile(path) };
                return new JObject { ["links"] = new JArray(files.Where(f => f.Props.ContainsKey("link")).Select(f => DbxLink(q, f))), ["has_more"] = false };
            });
            Route("POST", DbxApi, "2/sharing/create_shared_link_with_settings", q =>
            {
                var node = DbxFile((string)q.Json["path"]);
                if (node.Props.ContainsKey("link"))
                    throw DbxFail("shared_link_already_exists", new JObject { [".tag"] = "shared_link_already_exists", ["metadata"] = DbxLink(q, node) });
                node.Props["link"] = (string)q.Json["settings"]?["requested_visibility"] ?? "public";
                return DbxLink(q, node);
            });
        }

        // ---------------------------------------------------------------- Google Drive v3: www.googleapis.com

        static Node GoogleNode(string id) => id == "root" ? googleRoot : Get(id, "google");

        static JObject GoogleJson(Call q, Node n) => new JObject
        {
            ["kind"] = "drive#file", ["id"] = n.Id, ["name"] = n.Name, ["mimeType"] = n.Props["mimeType"], ["parents"] = new JArray(n.ParentId),
            ["trashed"] = false, ["version"] = n.Versions.Count.ToString(), ["createdTime"] = Time(n.Created), ["modifiedTime"] = Time(n.Modified),
            ["size"] = n.IsFolder ? null : n.Content.Length.ToString(), ["md5Checksum"] = n.IsFolder ? null : Node.Hex(MD5.Create().ComputeHash(n.Content)),
            ["webViewLink"] = q.Link(n), ["webContentLink"] = n.IsFolder ? null : q.Link(n) + "?export=download"
        };

        static string Unquote(string s) => Regex.Replace(s, @"\\(.)", "$1");

        /// <summary>The search language's conditions joined by "and": name/mimeType = != contains, 'id' in parents, trashed.</summary>
        static bool GoogleMatch(Node n, string query)
        {
            foreach (Match m in Regex.Matches(query, @"(\w+)\s*(=|!=|contains)\s*'((?:[^'\\]|\\.)*)'|'((?:[^'\\]|\\.)*)'\s+in\s+parents|trashed\s*=\s*(true|false)"))
            {
                if (m.Groups[5].Success) { if (m.Groups[5].Value == "true") return false; continue; }
                if (m.Groups[4].Success) { if (n.ParentId != GoogleNode(Unquote(m.Groups[4].Value)).Id) return false; continue; }
                var value = Unquote(m.Groups[3].Value);
                var actual = m.Groups[1].Value == "name" ? n.Name : m.Groups[1].Value == "mimeType" ? n.Props["mimeType"] : throw new Fail(400, "Unsupported search field " + m.Groups[1].Value);
                var ok = m.Groups[2].Value == "contains" ? actual.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0 : (actual == value) == (m.Groups[2].Value == "=");
                if (!ok) return false;
            }
            return true;
        }

        static Node GoogleCreate(JObject meta, byte[] content)
        {
            var parent = GoogleNode((string)meta["parents"]?.FirstOrDefault() ?? "root");
            if (!parent.IsFolder) throw new Fail(400, "The parent is not a folder");
            var mime = (string)meta["mimeType"] ?? "application/octet-stream";
            var node = Add(new Node { Name = (string)meta["name"] ?? "Untitled", ParentId = parent.Id, IsFolder = mime == FolderMime, Service = "google" });
            node.Props["mimeType"] = mime;
            if (content != null) node.Versions.Add(content);
            return node;
        }

        static void RegisterGoogle()
        {
            Route("GET", Google, "drive/v3/files", q => new JObject
            {
                ["kind"] = "drive#fileList", ["incompleteSearch"] = false,
                ["files"] = new JArray(Nodes.Values.Where(n => n.Service == "google" && n != googleRoot && GoogleMatch(n, q.Query["q"] ?? "")).OrderBy(n => n.Created).Select(n => GoogleJson(q, n)))
            });
            Route("POST", Google, "drive/v3/files", q => GoogleJson(q, GoogleCreate(q.Json, null)));
            Route("POST", Google, "upload/drive/v3/files", q =>
            {
                if (q.Query["uploadType"] != "multipart") throw new Fail(400, "Only uploadType=multipart is served");
                var parts = Multipart(q);
                if (parts.Count != 2) throw new Fail(400, "A multipart upload has a metadata part and a content part");
                return GoogleJson(q, GoogleCreate(JObject.Parse(Encoding.UTF8.GetString(parts[0].Item4)), parts[1].Item4));
            });
            Route("PATCH", Google, "upload/drive/v3/files/([^/]+)", q =>
            {
                var node = GoogleNode(q[1]);
                if (node.IsFolder || q.Query["uploadType"] != "media") throw new Fail(400, "Only a file's content is uploaded here (uploadType=media)");
                node.Versions.Add(q.Body);
                node.Modified = DateTime.UtcNow;
                return GoogleJson(q, node);
            });
        }

        // ---------------------------------------------------------------- OneDrive (Microsoft Graph): graph.microsoft.com/v1.0

        static Fail OneDriveFail(int status, string code, string message) =>
            new Fail(status, message, new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } });

        static Node OneDriveNode(string id) => id == "root" ? oneDriveRoot : Nodes.TryGetValue(id, out var n) && n.Service == "onedrive" ? n : throw OneDriveFail(404, "itemNotFound", "Item not found");

        static JObject OneDriveJson(Call q, Node n)
        {
            var json = new JObject
            {
                ["id"] = n.Id, ["name"] = n.Name, ["size"] = n.IsFolder ? Descendants(n.Id).Sum(c => (long)c.Content.Length) : n.Content.Length,
                ["webUrl"] = q.Link(n), ["eTag"] = n.Id + "," + n.Versions.Count, ["createdDateTime"] = Time(n.Created), ["lastModifiedDateTime"] = Time(n.Modified),
                ["parentReference"] = n.ParentId == null ? null : new JObject { ["id"] = n.ParentId, ["driveType"] = "personal" }
            };
            if (n.IsFolder) json["folder"] = new JObject { ["childCount"] = Children(n.Id).Count() };
            else json["file"] = new JObject { ["mimeType"] = "application/octet-stream", ["hashes"] = new JObject { ["sha1Hash"] = n.Sha1Hex.ToUpperInvariant() } };
            return json;
        }

        static Node OneDriveFolder(Node parent, string name)
        {
            var folder = Child(parent, name);
            return folder != null && folder.IsFolder ? folder : Add(new Node { Name = name, ParentId = parent.Id, IsFolder = true, Service = "onedrive" });
        }

        /// <summary>Saves a file in the folder: a new file, or a new version of the file of that name.</summary>
        static Answer OneDriveSave(Call q, Node parent, string name, byte[] content)
        {
            if (!parent.IsFolder) throw OneDriveFail(400, "invalidRequest", "The parent is not a folder");
            var node = Child(parent, name);
            if (node != null && node.IsFolder) throw OneDriveFail(409, "nameAlreadyExists", "A folder has that name");
            var created = node == null;
            node = node ?? Add(new Node { Name = name, ParentId = parent.Id, Service = "onedrive" });
            node.Versions.Add(content);
            node.Modified = DateTime.UtcNow;
            return new Answer(created ? 201 : 200, OneDriveJson(q, node));
        }

        static void RegisterOneDrive()
        {
            Route("GET", Graph, "v1.0/me/drive/special/approot", q => OneDriveJson(q, OneDriveFolder(OneDriveFolder(oneDriveRoot, "Apps"), "SelsaRix")));
            Route("GET", Graph, @"v1.0/me/drive/items/([^/]+)/search\(q='(.*)'\)", q =>
            {
                var text = q[2].Replace("''", "'");
                return new JObject { ["value"] = new JArray(Descendants(OneDriveNode(q[1]).Id).Where(n => n.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).Select(n => OneDriveJson(q, n))) };
            });
            Route("POST", Graph, "v1.0/me/drive/items/([^/:]+)/children", q =>
            {
                var parent = OneDriveNode(q[1]);
                var name = (string)q.Json["name"];
                if (string.IsNullOrWhiteSpace(name) || q.Json["folder"] == null) throw OneDriveFail(400, "invalidRequest", "Only folders with a name are created here");
                var existing = Child(parent, name);
                if (existing != null)
                {
                    switch ((string)q.Json["@microsoft.graph.conflictBehavior"] ?? "fail")
                    {
                        case "replace": return OneDriveJson(q, existing);
                        case "rename": for (int i = 1; Child(parent, name) != null; i++) name = (string)q.Json["name"] + " " + i; break;
                        default: throw OneDriveFail(409, "nameAlreadyExists", "An item with that name exists");
                    }
                }
                return new Answer(201, OneDriveJson(q, Add(new Node { Name = name, ParentId = parent.Id, IsFolder = true, Service = "onedrive" })));
            });
            Route("PUT", Graph, "v1.0/me/drive/items/([^/:]+):/(.+):/content", q => OneDriveSave(q, OneDriveNode(q[1]), q[2], q.Body));
            Route("POST", Graph, "v1.0/me/drive/items/([^/:]+):/(.+):/createUploadSession", q =>
            {
                var parent = OneDriveNode(q[1]);
                var s = NewSession(new Session { FolderId = parent.Id, Name = q[2] });
                return new JObject { ["uploadUrl"] = q.BaseUrl + q.Host + "/uploadSession/" + s.Id, ["expirationDateTime"] = Time(DateTime.UtcNow.AddDays(1)), ["nextExpectedRanges"] = new JArray("0-") };
            });
            // The upload URL carries its own authorization: no token.
            Route("PUT", Graph, "uploadSession/([^/]+)", q =>
            {
                var s = FindSession(q[1], () => OneDriveFail(404, "itemNotFound", "No upload session " + q[1]));
                var range = ContentRange(q);
                if (range[0] != s.Data.Length || range[1] - range[0] + 1 != q.Body.Length || (s.Size > 0 && range[2] != s.Size))
                    throw OneDriveFail(416, "invalidRange", $"Expected the range starting at {s.Data.Length}");
                s.Size = range[2];
                s.Data.Write(q.Body, 0, q.Body.Length);
                if (s.Data.Length < s.Size)
                    return new Answer(202, new JObject { ["expirationDateTime"] = Time(DateTime.UtcNow.AddDays(1)), ["nextExpectedRanges"] = new JArray(s.Data.Length + "-") });
                sessions.Remove(s.Id);
                return OneDriveSave(q, OneDriveNode(s.FolderId), s.Name, s.Data.ToArray());
            }, true);
        }

        // ---------------------------------------------------------------- Onshape: cad.onshape.com, demo-c.dev.onshape.com

        static JObject OnshapeDocument(Call q, Node d) => new JObject
        {
            ["id"] = d.Id, ["name"] = d.Name, ["href"] = q.BaseUrl + q.Host + "/api/documents/" + d.Id, ["jsonType"] = "document-summary", ["resourceType"] = "document",
            ["createdAt"] = Time(d.Created), ["modifiedAt"] = Time(d.Modified), ["public"] = false, ["trash"] = false, ["isMutable"] = true,
            ["defaultWorkspace"] = new JObject { ["id"] = d.Props["workspace"], ["name"] = "Main", ["href"] = q.BaseUrl + q.Host + "/api/documents/d/" + d.Id + "/workspaces/" + d.Props["workspace"] }
        };

        static JObject OnshapeElement(Node e) => new JObject
        {
            ["id"] = e.Id, ["name"] = e.Name, ["type"] = "Blob", ["elementType"] = "BLOB", ["dataType"] = e.Props["dataType"],
            ["filename"] = e.Props["filename"], ["microversionId"] = e.Props["microversion"]
        };

        /// <summary>The document of a "d/{did}/w/{wid}" path, on the host it was made on.</summary>
        static Node OnshapeWorkspace(Call q)
        {
            var d = Nodes.TryGetValue(q[1], out var n) && n.Service == "onshape" && n.ParentId == null ? n : null;
            return d != null && d.Props["host"] == q.Host.ToLowerInvariant() && d.Props["workspace"] == q[2] ? d : throw new Fail(404, "Document or workspace not found");
        }

        static void RegisterOnshape()
        {
            // Every document here is the account's own, so the owner filters (created, mine) keep them all.
            Route("GET", Onshape, "api/documents", q => new JObject
            {
                ["href"] = q.BaseUrl + q.Host + "/api/documents", ["previous"] = null, ["next"] = null,
                ["items"] = new JArray(Nodes.Values.Where(n => n.Service == "onshape" && n.ParentId == null && n.Props["host"] == q.Host.ToLowerInvariant()
                                                              && (q.Query["q"] == null || n.Name.IndexOf(q.Query["q"], StringComparison.OrdinalIgnoreCase) >= 0))
                                                  .OrderByDescending(n => n.Modified).Select(n => OnshapeDocument(q, n)))
            });
            Route("POST", Onshape, "api/documents", q =>
            {
                var d = Add(new Node { Name = (string)q.Json["name"] ?? throw new Fail(400, "A document needs a name"), IsFolder = true, Service = "onshape" });
                d.Props["host"] = q.Host.ToLowerInvariant();
                d.Props["workspace"] = NewId("w");
                return OnshapeDocument(q, d);
            });
            Route("GET", Onshape, "api/documents/d/([^/]+)/w/([^/]+)/elements", q =>
                new JArray(Children(OnshapeWorkspace(q).Id).Where(e => q.Query["elementType"] == null || string.Equals(q.Query["elementType"], "BLOB", StringComparison.OrdinalIgnoreCase)).Select(OnshapeElement)));
            Route("POST", Onshape, "api/blobelements/d/([^/]+)/w/([^/]+)(?:/e/([^/]+))?", q =>
            {
                var d = OnshapeWorkspace(q);
                var file = Multipart(q).FirstOrDefault(p => p.Item1 == "file") ?? throw new Fail(400, "No file part");
                Node e;
                if (q.Match.Groups[3].Success)
                    e = Nodes.TryGetValue(q[3], out var found) && found.ParentId == d.Id ? found : throw new Fail(404, "Element not found");
                else
                    e = Add(new Node { Name = file.Item2, ParentId = d.Id, Service = "onshape" });
                e.Versions.Add(file.Item4);
                e.Props["filename"] = file.Item2;
                e.Props["dataType"] = file.Item3 == "" ? "application/octet-stream" : file.Item3;
                e.Props["microversion"] = NewId("m");
                e.Modified = d.Modified = DateTime.UtcNow;
                return OnshapeElement(e);
            });
            // The link OnshapeStorage gives: the element's content.
            Route("GET", Onshape, "documents/([^/]+)/w/([^/]+)/e/([^/]+)", q =>
                Nodes.TryGetValue(q[3], out var e) && e.ParentId == OnshapeWorkspace(q).Id ? e.Content : throw new Fail(404, "Element not found"), true);
        }

        // ---------------------------------------------------------------- A360 data/project and Forge OSS: developer.api.autodesk.com

        static JObject Ext(string type) => new JObject { ["type"] = type, ["version"] = "1.0" };
        static JObject Rel(string type, string id) => new JObject { ["data"] = new JObject { ["type"] = type, ["id"] = id } };
        static JObject JsonApi(JToken data, JArray included = null) => new JObject { ["jsonapi"] = new JObject { ["version"] = "1.0" }, ["data"] = data, ["included"] = included };
        static Fail ApiFail(int status, string detail) => new Fail(status, detail, new JObject { ["jsonapi"] = new JObject { ["version"] = "1.0" }, ["errors"] = new JArray(new JObject { ["status"] = status.ToString(), ["detail"] = detail }) });

        static JObject HubJson() => new JObject { ["type"] = "hubs", ["id"] = hubId, ["attributes"] = new JObject { ["name"] = "Personal Hub", ["extension"] = Ext("hubs:autodesk.a360:PersonalHub") } };

        static JObject ProjectJson(Node p) => new JObject
        {
            ["type"] = "projects", ["id"] = p.Id, ["attributes"] = new JObject { ["name"] = p.Name, ["extension"] = Ext("projects:autodesk.core:Project") },
            ["relationships"] = new JObject { ["hub"] = Rel("hubs", hubId), ["rootFolder"] = Rel("folders", p.Props["root"]) }
        };

        static string VersionId(Node item, int number) => "urn:adsk.wipprod:fs.file:vf." + item.Id.Substring(item.Id.LastIndexOf(':') + 1) + "?version=" + number;

        static JObject A360Json(Node n) => n.IsFolder
            ? new JObject
            {
                ["type"] = "folders", ["id"] = n.Id, ["attributes"] = new JObject { ["name"] = n.Name, ["displayName"] = n.Name, ["createTime"] = Time(n.Created), ["lastModifiedTime"] = Time(n.Modified), ["extension"] = Ext("folders:autodesk.core:Folder") },
                ["relationships"] = new JObject { ["parent"] = Rel("folders", n.ParentId) }
            }
            : new JObject
            {
                ["type"] = "items", ["id"] = n.Id, ["attributes"] = new JObject { ["displayName"] = n.Name, ["createTime"] = Time(n.Created), ["lastModifiedTime"] = Time(n.Modified), ["extension"] = Ext("items:autodesk.core:File") },
                ["relationships"] = new JObject { ["parent"] = Rel("folders", n.ParentId), ["tip"] = Rel("versions", VersionId(n, n.Versions.Count)) }
            };

        static JObject VersionJson(Node item, int number) => new JObject
        {
            ["type"] = "versions", ["id"] = VersionId(item, number),
            ["attributes"] = new JObject { ["name"] = item.Name, ["displayName"] = item.Name, ["versionNumber"] = number, ["storageSize"] = item.Versions[number - 1].Length, ["extension"] = Ext("versions:autodesk.core:File") },
            ["relationships"] = new JObject { ["item"] = Rel("items", item.Id), ["storage"] = Rel("objects", item.Props["storage" + number]) }
        };

        static Node Project(string id) => Nodes.TryGetValue(id, out var p) && p.Service == "a360project" ? p : throw ApiFail(404, "Project not found");

        static Node A360Folder(string id, Node project) =>
            id != null && Nodes.TryGetValue(id, out var f) && f.Service == "a360" && f.IsFolder && f.Props["project"] == project.Id ? f : throw ApiFail(404, "Folder not found");

        static Node A360Add(Node node, Node project) { node.Service = "a360"; Add(node).Props["project"] = project.Id; return node; }

        /// <summary>The content of an uploaded OSS object, by its object id "urn:adsk.objects:os.object:{bucket}/{key}".</summary>
        static byte[] Uploaded(string objectId)
        {
            var m = Regex.Match(objectId ?? "", "^urn:adsk.objects:os.object:([^/]+)/(.+)$");
            return m.Success && Buckets.TryGetValue(m.Groups[1].Value, out var b) && b.TryGetValue(m.Groups[2].Value, out var c) ? c : throw ApiFail(400, $"Storage object '{objectId}' has not been uploaded");
        }

        static SortedDictionary<string, byte[]> Bucket(string key) => Buckets.TryGetValue(key, out var b) ? b : throw new Fail(404, $"Bucket '{key}' does not exist", new JObject { ["reason"] = "Bucket not found" });

        static JObject OssJson(Call q, string bucket, string key, byte[] content) => new JObject
        {
            ["bucketKey"] = bucket, ["objectKey"] = key, ["objectId"] = $"urn:adsk.objects:os.object:{bucket}/{key}", ["size"] = content.Length,
            ["sha1"] = Node.Hex(SHA1.Create().ComputeHash(content)), ["contentType"] = "application/octet-stream",
            ["location"] = q.BaseUrl + q.Host + "/oss/v2/buckets/" + bucket + "/objects/" + Uri.EscapeDataString(key)
        };

        static void RegisterForge()
        {
            Route("GET", Forge, "project/v1/hubs", q => JsonApi(new JArray(new[] { HubJson() }.Where(h => q.Query["filter[extension.type]"] == null || (string)h["attributes"]["extension"]["type"] == q.Query["filter[extension.type]"]))));
            // A project is made here as the user makes it in the web application; the storage only looks it up.
            Route("POST", Forge, "project/v1/hubs/([^/]+)/projects", q =>
            {
                if (q[1] != hubId) throw ApiFail(404, "Hub not found");
                var name = (string)(q.Json["data"]?["attributes"]?["name"] ?? q.Json["name"]) ?? throw ApiFail(400, "A project needs a name");
                if (Nodes.Values.Any(n => n.Service == "a360project" && n.Name == name)) throw ApiFail(409, $"Project '{name}' exists");
                var project = Add(new Node { Id = "a." + B64("personal:" + hubKey + "#" + NewId("D")), Name = name, IsFolder = true, Service = "a360project" });
                project.Props["root"] = A360Add(new Node { Id = NewId("urn:adsk.wipprod:fs.folder:co."), Name = name, IsFolder = true }, project).Id;
                return new Answer(201, JsonApi(ProjectJson(project)));
            });
            Route("GET", Forge, "project/v1/hubs/([^/]+)/projects", q =>
            {
                if (q[1] != hubId) throw ApiFail(404, "Hub not found");
                var name = q.Query["filter[attributes.name]"];
                return JsonApi(new JArray(Nodes.Values.Where(n => n.Service == "a360project" && (name == null || n.Name == name)).OrderBy(n => n.Created).Select(ProjectJson)));
            });
            Route("GET", Forge, "data/v1/projects/([^/]+)/folders/([^/]+)/contents", q =>
            {
                var folder = A360Folder(q[2], Project(q[1]));
                string type = q.Query["filter[extension.type]"], name = q.Query["filter[attributes.displayName]"];
                return JsonApi(new JArray(Children(folder.Id).Select(A360Json)
                    .Where(j => (type == null || (string)j["attributes"]["extension"]["type"] == type) && (name == null || (string)j["attributes"]["displayName"] == name))));
            });
            Route("POST", Forge, "data/v1/projects/([^/]+)/folders", q =>
            {
                var project = Project(q[1]);
                var data = q.Json["data"];
                var parent = A360Folder((string)data?["relationships"]?["parent"]?["data"]?["id"], project);
                var name = (string)data["attributes"]?["name"] ?? throw ApiFail(400, "A folder needs a name");
                if (Child(parent, name) != null) throw ApiFail(409, $"'{name}' exists in the folder");
                return new Answer(201, JsonApi(A360Json(A360Add(new Node { Id = NewId("urn:adsk.wipprod:fs.folder:co."), Name = name, ParentId = parent.Id, IsFolder = true }, project))));
            });
            Route("POST", Forge, "data/v1/projects/([^/]+)/storage", q =>
            {
                var data = q.Json["data"];
                A360Folder((string)data?["relationships"]?["target"]?["data"]?["id"], Project(q[1]));
                var key = Guid.NewGuid() + Regex.Replace(Path.GetExtension((string)data["attributes"]?["name"] ?? ""), @"[^\w.-]", "");
                reservedObjects.Add(key);
                return new Answer(201, JsonApi(new JObject { ["type"] = "objects", ["id"] = $"urn:adsk.objects:os.object:{A360Bucket}/{key}" }));
            });
            Route("POST", Forge, "data/v1/projects/([^/]+)/items", q =>
            {
                var project = Project(q[1]);
                var data = q.Json["data"];
                var parent = A360Folder((string)data?["relationships"]?["parent"]?["data"]?["id"], project);
                var name = (string)(data["attributes"]?["displayName"] ?? data["attributes"]?["name"]) ?? throw ApiFail(400, "An item needs a name");
                if (Child(parent, name) != null) throw ApiFail(409, $"'{name}' exists in the folder");
                var storageId = (string)q.Json["included"]?.FirstOrDefault()?["relationships"]?["storage"]?["data"]?["id"];
                var content = Uploaded(storageId);
                var item = A360Add(new Node { Id = NewId("urn:adsk.wipprod:dm.lineage:"), Name = name, ParentId = parent.Id }, project);
                item.Versions.Add(content);
                item.Props["storage1"] = storageId;
                return new Answer(201, JsonApi(A360Json(item), new JArray(VersionJson(item, 1))));
            });
            Route("POST", Forge, "data/v1/projects/([^/]+)/versions", q =>
            {
                var project = Project(q[1]);
                var data = q.Json["data"];
                var itemId = (string)data?["relationships"]?["item"]?["data"]?["id"];
                var item = itemId != null && Nodes.TryGetValue(itemId, out var n) && n.Service == "a360" && !n.IsFolder && n.Props["project"] == project.Id ? n : throw ApiFail(404, "Item not found");
                var storageId = (string)data["relationships"]?["storage"]?["data"]?["id"];
                item.Versions.Add(Uploaded(storageId));
                item.Props["storage" + item.Versions.Count] = storageId;
                item.Modified = DateTime.UtcNow;
                return new Answer(201, JsonApi(VersionJson(item, item.Versions.Count)));
            });

            Route("POST", Forge, "oss/v2/buckets", q =>
            {
                var key = (string)q.Json["bucketKey"];
                if (key == null || !Regex.IsMatch(key, "^[-_.a-z0-9]{3,128}$")) throw new Fail(400, "Bucket keys are 3 to 128 of a-z 0-9 - _ .");
                if (Buckets.ContainsKey(key)) throw new Fail(409, $"Bucket '{key}' already exists", new JObject { ["reason"] = "Bucket already exists" });
                Buckets[key] = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
                return new JObject { ["bucketKey"] = key, ["bucketOwner"] = "selsarix", ["createdDate"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ["permissions"] = new JArray(), ["policyKey"] = (string)q.Json["policyKey"] ?? "transient" };
            });
            Route("GET", Forge, "oss/v2/buckets/([^/]+)/details", q => new JObject { ["bucketKey"] = q[1], ["bucketOwner"] = "selsarix", ["objects"] = Bucket(q[1]).Count });
            Route("GET", Forge, "oss/v2/buckets/([^/]+)/objects", q =>
            {
                var bucket = Bucket(q[1]);
                string begins = q.Query["beginsWith"] ?? "", startAt = q.Query["startAt"];
                var limit = int.TryParse(q.Query["limit"], out var l) ? Math.Min(Math.Max(l, 1), 100) : 10;
                var keys = bucket.Keys.Where(k => k.StartsWith(begins, StringComparison.Ordinal) && (startAt == null || string.CompareOrdinal(k, startAt) > 0)).ToList();
                var page = keys.Take(limit).ToList();
                return new JObject
                {
                    ["items"] = new JArray(page.Select(k => OssJson(q, q[1], k, bucket[k]))),
                    ["next"] = keys.Count > limit ? $"{q.BaseUrl}{q.Host}/oss/v2/buckets/{q[1]}/objects?beginsWith={Uri.EscapeDataString(begins)}&limit={limit}&startAt={Uri.EscapeDataString(page.Last())}" : null
                };
            });
            Route("PUT", Forge, "oss/v2/buckets/([^/]+)/objects/(.+)", q =>
            {
                var bucket = Bucket(q[1]);
                if (q[1] == A360Bucket && !reservedObjects.Contains(q[2])) throw new Fail(403, "The object was not reserved through the data storage endpoint");
                bucket[q[2]] = q.Body;
                return OssJson(q, q[1], q[2], q.Body);
            });
            Route("GET", Forge, "oss/v2/buckets/([^/]+)/objects/(.+)", q => Bucket(q[1]).TryGetValue(q[2], out var content) ? content : throw new Fail(404, "Object not found"));
        }
    }
}
