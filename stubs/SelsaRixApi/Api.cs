// A small working replacement of the SelsaRix web API for running and testing the client here.
// The endpoints, over an in-memory store. Paths are those of the client's Properties/Resources.resx;
// the custom-object (design folder) endpoints are in Api.CustomObjects.cs.
// Every licence, seat or trial question is refused: the profile carries only a trial licence and
// licence sessions cannot be registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelsaRixApi
{
    /// <summary>
    /// A stored document (BOM, catalog, custom object) with the items it was imported from, its revisions,
    /// and for custom objects the lock status of its items by source id.
    /// </summary>
    public class Doc
    {
        public JObject Json;
        public JArray Items = new JArray();
        public JObject ObjectRefs = new JObject();
        public Dictionary<string, string> Locks = new Dictionary<string, string>();
        public List<JObject> Revisions = new List<JObject>();
        public List<string> Inventories = new List<string>();
        public long? NextSequence;
        public string Id => (string)Json["id"];
        public string Type => (string)Json["documentType"];
    }

    public static partial class Api
    {
        public static readonly object Store = new object();
        static readonly Dictionary<string, Doc> docs = new Dictionary<string, Doc>();
        static readonly List<string> users = new List<string>();
        static readonly Dictionary<string, JToken> userSettings = new Dictionary<string, JToken>();
        static readonly Dictionary<string, JToken> teamSettings = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, JObject> transactions = new Dictionary<string, JObject>();
        static readonly JArray templates = new JArray(new JObject { ["id"] = "tpl-default", ["templateId"] = "default", ["name"] = "Default BOM", ["nameuri"] = "Default%20BOM", ["status"] = "active", ["user"] = "system", ["createdBy"] = "system" });
        const string BomDoc = "BOMDocument", Catalog = "ItemsDocument", CustomObject = "CustomObjectDocument";
        const long StorageSize = 10L * 1024 * 1024 * 1024;

        public static void Register()
        {
            var R = (Action<string, string, Func<Req, object>, bool>)Program.Route;

            // Connection check, sign-in and token renewal (no token needed).
            R("GET", "", q => new JObject { ["name"] = "SelsaRix API replacement", ["status"] = "ok" }, true);
            R("POST", "v1/api/auth/token", SignIn, true);
            R("POST", "v1/api/auth/token/renew", q => TokenAnswer(Tokens.Validate((string)q.Json["refresh_token"], "refresh")), true);
            R("GET", "v1/api/plugin/{product}", PluginInfo, true);
            R("GET", "v1/api/plugin/{product}/file", PluginFile, true);

            // User, team and licence.
            R("GET", "v1/api/user/profile", q => Profile(q.Login), false);
            R("GET", "v1/api/user/teammates", q => new JArray(users.Select(u => Teammate(u))), false);
            R("POST", "v1/api/user/profile/session", q => throw new ApiError(403, "license_required", $"No seat licence is available for {(string)q.Json["cadName"]} on this account."), false);
            R("DELETE", "v1/api/user/profile/session", q => new JObject { ["deleted"] = 0 }, false);
            R("GET", "v1/api/user/settings", q => userSettings.TryGetValue(q.Login, out var s) ? s : new JObject(), false);
            R("POST", "v1/api/user/settings", q => userSettings[q.Login] = q.Json, false);
            R("GET", "v1/api/team/settings", q => teamSettings.TryGetValue(q["cadToolName"] ?? "", out var s) ? new JObject { ["settings"] = new JObject { ["SelsaRixConfig"] = s } } : null, false);
            R("PUT", "v1/api/team/settings", SetTeamSettings, false);
            R("POST", "v1/api/team/settings", SetTeamSettings, false);
            // The one team's record; its members use the team's stored integration settings only when the replacement is started with --team-settings-auto-usage true (a team admin's choice).
            R("GET", "v1/api/team/{name}", q => new JObject
            {
                ["teamName"] = "SelsaRix Team", ["teamId"] = 1, ["_id"] = "team-1", ["createdBy"] = users.FirstOrDefault(),
                ["data"] = new JObject { ["enableIntegrationSettingsAutoUsage"] = Program.Options.TeamSettingsAutoUsage }
            }, false);
            R("GET", "v1/api/storage/size", q => new JObject { ["storagesizeused"] = docs.Values.Sum(d => (long)d.Json.ToString(Formatting.None).Length), ["storagesize"] = StorageSize, ["team"] = "SelsaRix Team", ["username"] = q.Login }, false);
            R("GET", "v1/api/templates", q => templates, false);

            // Import (v1 answers the documents, v2 a transaction whose status can be read back).
            R("POST", "v1/api/document/import", q => Import(q, BomDoc), false);
            R("POST", "v1/api/inventory/import", q => Import(q, Catalog), false);
            R("POST", "v2/api/document/import", q => ImportAsync(q, BomDoc), false);
            R("POST", "v2/api/inventory/import", q => ImportAsync(q, Catalog), false);
            R("POST", "v1/api/customobject/import", q => Import(q, CustomObject), false);
            R("POST", "v2/api/customobject/import", q => ImportAsync(q, CustomObject), false);
            R("GET", "v2/api/transaction/{txn}", q => transactions.TryGetValue(q["txn"], out var t) ? t : throw new ApiError(404, "not_found", "Unknown transaction " + q["txn"]), false);

            // Documents.
            R("GET", "v1/api/document/find/bysource/{product}", q => new JArray(FindBySource(q, BomDoc).Where(d => q["generationParams.bomType"] == null || (string)d.Json["generationParams"]?["bomType"] == q["generationParams.bomType"]).Select(d => d.Json)), false);
            // A catalog is found by its own source id or by the source id of an item it holds.
            R("GET", "v1/api/inventory/find/bysource/{product}", q => new JArray(Catalogs().Where(d => (string)d.Json["sourceProduct"] == q["product"]
                && ((string)d.Json["sourceId"] == q["sourceId"] || Flatten(d.Items).Any(i => (string)i["sourceId"] == q["sourceId"]))).Select(d => d.Json)), false);
            R("POST", "v1/api/document/find/byparams", q => new JArray(docs.Values.Where(d => ((JObject)q.Json).Properties().All(p => JToken.DeepEquals(d.Json[p.Name], p.Value))).Select(d => d.Json)), false);
            R("GET", "v1/api/document/{id}", q => Get(q["id"]).Json, false);
            R("DELETE", "v1/api/document/{id}", q => { Get(q["id"]); docs.Remove(q["id"]); return null; }, false);
            R("GET", "v1/api/document/{id}/revisions", q => new JArray(Get(q["id"]).Revisions.Concat(new[] { Get(q["id"]).Json }).Select((r, i) => new JObject { ["revisionNumber"] = i + 1, ["created"] = r["updated"], ["createdBy"] = r["updated_by"] })), false);
            R("GET", "v1/api/document/{id}/revision/{rev}", q => Revision(Get(q["id"]), q["rev"]), false);
            R("GET", "v1/api/document/{id}/composition", q => Composition(Get(q["id"])), false);
            R("GET", "v1/api/document/{id}/composition/revision/{rev}", q => Composition(Get(q["id"])), false);
            R("GET", "v1/api/document/{id}/part/rowdata", RowData, false);
            R("PATCH", "v1/api/document/{id}/inventory/{cat}", q => { var bom = Get(q["id"]); Get(q["cat"], Catalog); if (!bom.Inventories.Contains(q["cat"])) bom.Inventories.Add(q["cat"]); return null; }, false);
            R("GET", "v1/api/graph/document/inventories/{id}", q => new JArray(Get(q["id"]).Inventories.Where(docs.ContainsKey).Select(c => Node(docs[c]))), false);
            R("GET", "v1/api/graph/documents", q => new JArray(docs.Values.Where(d => d.Type == BomDoc && (q["bomtype"] == null || (string)d.Json["generationParams"]?["bomType"] == q["bomtype"])).Select(Node)), false);

            // Catalogs and part numbers.
            R("GET", "v1/api/inventory/{id}", q => Get(q["id"], Catalog).Json, false);
            R("GET", "v1/api/graph/inventories", q => new JArray(Catalogs().Where(d => q["catalogType"] == null || string.Equals((string)d.Json["catalogType"], q["catalogType"], StringComparison.OrdinalIgnoreCase)).Select(d => CatalogNode(d, q.Login))), false);
            R("GET", "v1/api/graph/inventories/bypartnumber", q => new JArray(Catalogs().Where(d => PartNumbers(d.Json).Contains(q["partNumber"])).Select(d => CatalogNode(d, q.Login))), false);
            R("POST", "v1/api/inventory/find/byparams", q => new JArray(Catalogs().Where(d => q.Json["autoPartNumbers"]?.Value<bool>() != true || d.Json.Value<bool>("autoPartNumbers")).Select(d => CatalogNode(d, q.Login))), false);
            R("POST", "v1/api/inventory/partnumbersetup", q => { var d = NewDoc(Catalog, (string)q.Json["name"], q.Login); ApplyPnSetup(d, q.Json); return d.Json; }, false);
            R("PATCH", "v1/api/inventory/{id}/partnumbersetup", q => { ApplyPnSetup(Get(q["id"], Catalog), q.Json); return null; }, false);
            R("GET", "v1/api/inventory/{id}/partnumber/next", q => new JObject { ["partnumber"] = NextPartNumber(Get(q["id"], Catalog), false) }, false);
            // Design links of catalog rows ({items: [{partNumber, sourceId, objectRefs: [{propertyName, refs}]}]}), merged by row and property.
            R("POST", "v1/api/inventory/{id}/objectrefs", q => { SetObjectRefs(Get(q["id"], Catalog), q.Json["items"] as JArray ?? throw new ApiError(400, "bad_request", "No items were sent.")); return null; }, false);
            R("GET", "v1/api/inventory/{id}/objectrefs", q => Get(q["id"], Catalog).ObjectRefs, false);
            R("GET", "v1/api/inventory/{id}/partnumber/next/create", q => new JObject { ["partnumber"] = NextPartNumber(Get(q["id"], Catalog), true) }, false);
            RegisterCustomObjects(R);
        }

        static object SignIn(Req q)
        {
            var login = ((string)q.Json["username"])?.Trim().ToLowerInvariant();
            if (string.IsNullOrEmpty(login))
                throw new ApiError(401, "invalid_grant", "A login is required.");

            if (!users.Contains(login)) users.Add(login);
            var answer = TokenAnswer(login);
            return new JObject
            {
                ["collabgrid_token"] = answer["access_token"],
                ["oktaTokens"] = new JObject { ["token_type"] = "Bearer", ["scope"] = "openid", ["expires_in"] = answer["expires_in"], ["access_token"] = answer["access_token"], ["refresh_token"] = answer["refresh_token"] }
            };
        }

        static JObject TokenAnswer(string login)
        {
            var lifetime = Program.Options.TokenLifetime;
            return new JObject { ["access_token"] = Tokens.Issue(login, "access", lifetime), ["refresh_token"] = Tokens.Issue(login, "refresh", 30 * 24 * 3600), ["expires_in"] = lifetime };
        }

        /// <summary>
        /// The profile has no usable licence: only the trial (design team) licence, under a licence
        /// model that is neither concurrent nor seat based.
        /// </summary>
        static JObject Profile(string login)
        {
            var teammate = Teammate(login);
            return new JObject
            {
                ["firstName"] = teammate["firstName"], ["lastName"] = teammate["lastName"], ["userEmail"] = login, ["perm"] = "w",
                ["teamName"] = "SelsaRix Team", ["teamAdmin"] = teammate["isTeamAdmin"], ["teamOwner"] = teammate["isTeamOwner"], ["companyAdmin"] = false,
                ["licenses"] = new JArray("DESIGN_TEAM_LICENSE"), ["licenseModel"] = "TRIAL"
            };
        }

        /// <summary>The first login that signed in owns and administers the team.</summary>
        static JObject Teammate(string login)
        {
            var owner = users.FirstOrDefault() == login;
            return new JObject
            {
                ["id"] = "user-" + (users.IndexOf(login) + 1), ["email"] = login, ["firstName"] = login.Split('@')[0], ["lastName"] = "",
                ["isTeamOwner"] = owner, ["isTeamAdmin"] = owner, ["isCompanyAdmin"] = false, ["permission"] = "w", ["status"] = "active"
            };
        }

        static object SetTeamSettings(Req q)
        {
            var name = (string)q.Json["cadToolName"] ?? q["cadToolName"];
            teamSettings[name] = q.Json["value"]?["config"];
            return new JObject { ["cadToolName"] = name };
        }

        /// <summary>
        /// Plugin version and download link; the version and file come from --plugin-version/--plugin-file,
        /// or from the JSON file named by --plugin-info-file ({"version": ..., "file": ...}), read at each call.
        /// </summary>
        static Tuple<string, string> Plugin()
        {
            var o = Program.Options;
            if (o.PluginInfoFile != null && File.Exists(o.PluginInfoFile))
            {
                var info = JObject.Parse(File.ReadAllText(o.PluginInfoFile));
                return Tuple.Create((string)info["version"] ?? o.PluginVersion, (string)info["file"] ?? o.PluginFile);
            }

            return Tuple.Create(o.PluginVersion, o.PluginFile);
        }

        static object PluginInfo(Req q)
        {
            var plugin = Plugin();
            var file = plugin.Item2 != null && File.Exists(plugin.Item2) ? q.BaseUrl + "v1/api/plugin/" + Uri.EscapeDataString(q["product"]) + "/file" : null;
            return new JObject { ["_id"] = "plugin-" + q["product"].ToLowerInvariant().Replace(' ', '-'), ["sourceProduct"] = q["product"], ["version"] = plugin.Item1, ["downloadLink"] = file, ["changeLog"] = "Version " + plugin.Item1 };
        }

        static object PluginFile(Req q)
        {
            var file = Plugin().Item2;
            if (file == null || !File.Exists(file))
                throw new ApiError(404, "not_found", "No plugin package is offered.");
            return new RawResult { Bytes = File.ReadAllBytes(file), ContentType = "application/octet-stream" };
        }

        static Doc Get(string id, string type = null)
        {
            if (id == null || !docs.TryGetValue(id, out var doc) || (type != null && doc.Type != type))
                throw new ApiError(404, "not_found", $"Document '{id}' does not exist.");
            return doc;
        }

        static IEnumerable<Doc> Catalogs() => docs.Values.Where(d => d.Type == Catalog);

        static IEnumerable<Doc> FindBySource(Req q, string type) =>
            docs.Values.Where(d => d.Type == type && (string)d.Json["sourceProduct"] == q["product"] && (string)d.Json["sourceId"] == q["sourceId"]);

        static Doc NewDoc(string type, string name, string login)
        {
            var now = DateTime.UtcNow.ToString("o");
            var doc = new Doc
            {
                Json = new JObject
                {
                    ["id"] = Guid.NewGuid().ToString("N").Substring(0, 24), ["name"] = name, ["nameuri"] = Uri.EscapeDataString(name ?? ""), ["documentType"] = type, ["type"] = type,
                    ["status"] = "active", ["userPermission"] = "w", ["created_by"] = login, ["updated_by"] = login, ["created"] = now, ["updated"] = now,
                    ["documentUpdatedVersion"] = 0, ["bomUpdatedVersion"] = 0, ["columns"] = new JObject(), ["columnOrder"] = new JArray(), ["data"] = new JObject(), ["referenceData"] = new JObject()
                }
            };
            if (type == Catalog) doc.Json["catalogType"] = "STANDARD";
            docs[doc.Id] = doc;
            return doc;
        }

        /// <summary>
        /// Stores each document of the import JSON (the first array in it: bomdocument, inventorydocument,
        /// ...). Columns come from the item properties, rows from the items depth-first. A BOM with the same
        /// source, configuration and BOM type is updated as a new revision; so is a custom object with the
        /// same source id (else name and parent). A catalog with a mergeDocumentId gets its items merged into
        /// that catalog; one with a source id replaces the items of the catalog of that source id; one
        /// without merges into the catalog of its name. Custom objects name their parent by parentId or by
        /// parentSourceId (a document listed before them, or stored).
        /// </summary>
        static List<Doc> ImportDocuments(Req q, string type)
        {
            var body = q.Json;
            var list = body as JArray ?? body.Children<JProperty>().Select(p => p.Value).OfType<JArray>().FirstOrDefault()
                       ?? throw new ApiError(400, "bad_request", "The import holds no documents.");
            var bomType = type == Catalog ? "Catalog" : type == CustomObject ? q["bomType"] ?? "CustomObject"
                        : q["bomType"] ?? (string)list.FirstOrDefault()?["generationParams"]?["bomType"] ?? "MultiLevelBOM";
            var stored = new List<Doc>();
            foreach (var source in list.OfType<JObject>())
            {
                var sourceId = (string)source["sourceId"];
                var mergeId = type == Catalog ? (string)source["mergeDocumentId"] : null;
                var parentId = type != CustomObject ? null : (string)source["parentId"] ?? (source["parentSourceId"] == null ? null
                    : stored.Concat(docs.Values).FirstOrDefault(d => d.Type == CustomObject && (string)d.Json["sourceId"] == (string)source["parentSourceId"])?.Id
                      ?? throw new ApiError(400, "bad_request", $"No custom object has the source id '{source["parentSourceId"]}'."));
                var doc = !string.IsNullOrEmpty(mergeId) ? Get(mergeId, Catalog) : docs.Values.FirstOrDefault(d => d.Type == type && (string.IsNullOrEmpty(sourceId) && type != BomDoc
                    ? string.Equals((string)d.Json["name"], (string)source["name"], StringComparison.OrdinalIgnoreCase) && (type == Catalog || (string)d.Json["parentId"] == parentId)
                    : (string)d.Json["sourceId"] == sourceId && (string)d.Json["sourceProduct"] == (string)source["sourceProduct"]
                      && (type == CustomObject || (string)d.Json["configurationName"] == (string)source["configurationName"] && (string)d.Json["generationParams"]?["bomType"] == bomType)));
                var merge = doc != null && type == Catalog && (!string.IsNullOrEmpty(mergeId) || string.IsNullOrEmpty(sourceId));
                if (doc == null)
                    doc = NewDoc(type, (string)source["name"], q.Login);
                else
                    doc.Revisions.Add((JObject)doc.Json.DeepClone());

                var json = doc.Json;
                foreach (var key in new[] { "sourceProduct", "sourceProductVersion", "configurationName", "extractorVersion" }.Concat(merge ? new string[0] : new[] { "name", "sourceId" }))
                    json[key] = source[key];
                json["nameuri"] = Uri.EscapeDataString((string)json["name"] ?? "");
                json["generationParams"] = new JObject { ["bomType"] = bomType };
                if (type == CustomObject)
                {
                    json["parentId"] = parentId;
                    json["designObject"] = (bool?)source["isDesign"] ?? true;
                    json["designDocumentType"] = (string)source["designDocumentType"] ?? (string)json["designDocumentType"] ?? "MULTI_LEVEL";
                    json["customObjectTypeId"] = q["typeId"] ?? (string)json["customObjectTypeId"] ?? (string)DefaultType()["id"];
                }
                json["updated_by"] = q.Login;
                json["updated"] = DateTime.UtcNow.ToString("o");
                json["documentUpdatedVersion"] = doc.Revisions.Count;
                json["bomUpdatedVersion"] = doc.Revisions.Count;
                doc.Items = merge ? MergeItems(doc.Items, source["items"] as JArray) : source["items"] as JArray ?? new JArray();
                FillRows(json, doc.Items);
                stored.Add(doc);
            }

            // A document's part number is the one its assembly carries as an item of a document in this import.
            foreach (var doc in stored)
            {
                var item = stored.SelectMany(d => Flatten(d.Items)).FirstOrDefault(i => (string)i["sourceId"] == (string)doc.Json["sourceId"]);
                doc.Json["bomPartNumber"] = item == null ? (string)doc.Json["name"] : PartNumberOf(item);
            }

            return stored;
        }

        static object Import(Req q, string type) => new JArray(ImportDocuments(q, type).Select(d => d.Json));

        static object ImportAsync(Req q, string type)
        {
            var stored = ImportDocuments(q, type);
            var txn = new JObject
            {
                ["txnid"] = Guid.NewGuid().ToString("N"), ["status"] = "Completed",
                ["documents"] = new JArray(stored.Select(d => new JObject { ["id"] = d.Id, ["name"] = d.Json["name"], ["type"] = d.Type, ["parentId"] = d.Json["parentId"] }))
            };
            transactions[(string)txn["txnid"]] = txn;
            return txn;
        }

        /// <summary>Items of a catalog with the new items merged in: an item of the same part number is replaced, others are added.</summary>
        static JArray MergeItems(JArray items, JArray added)
        {
            var merged = new JArray(items.OfType<JObject>().Select(i => i.DeepClone()));
            foreach (var item in (added ?? new JArray()).OfType<JObject>())
            {
                var same = merged.OfType<JObject>().FirstOrDefault(i => PartNumberOf(i) == PartNumberOf(item));
                if (same != null) same.Replace(item.DeepClone()); else merged.Add(item.DeepClone());
            }

            return merged;
        }

        static void SetObjectRefs(Doc doc, JArray items)
        {
            foreach (var item in items.OfType<JObject>())
            {
                var row = (string)item["partNumber"] ?? (string)item["sourceId"] ?? throw new ApiError(400, "bad_request", "An item needs a partNumber or a sourceId.");
                var refs = doc.ObjectRefs[row] as JObject ?? new JObject();
                foreach (var objectRef in (item["objectRefs"] as JArray ?? new JArray()).OfType<JObject>())
                    refs[(string)objectRef["propertyName"] ?? ""] = objectRef["refs"] ?? new JArray();
                doc.ObjectRefs[row] = refs;
            }
        }

        static IEnumerable<JObject> Flatten(JArray items) =>
            items.OfType<JObject>().SelectMany(i => new[] { i }.Concat(Flatten(i["items"] as JArray ?? new JArray())));

        static string PartNumberOf(JObject item) =>
            (string)(item["properties"] as JArray)?.FirstOrDefault(p => string.Equals((string)p["name"], "Part Number", StringComparison.OrdinalIgnoreCase))?["value"] ?? (string)item["name"];

        static void FillRows(JObject json, JArray items)
        {
            var columns = new JObject(); var data = new JObject(); var references = new JObject(); var geometry = new JArray();
            string Column(string name, string propertyId, string datatype)
            {
                var existing = columns.Properties().FirstOrDefault(c => (string)c.Value["name"] == name);
                if (existing != null) return existing.Name;
                var id = "col" + (columns.Count + 1);
                columns[id] = new JObject { ["name"] = name, ["propRef"] = propertyId, ["datatype"] = datatype ?? "T", ["sourcePropertyId"] = propertyId };
                return id;
            }

            // A catalog's rows carry their thumbnail in an image column ("I") first.
            if ((string)json["documentType"] == Catalog) Column("Thumbnail", "thumbnail", "I");
            var partNumber = Column("Part Number", "partNumber", "T");
            var quantity = Column("Quantity", "quantity", "N");
            foreach (var item in Flatten(items))
            {
                var rowId = "row" + (data.Count + 1);
                // The client names an item by its part number (SerializerContext.GetName); a "Part Number" property wins.
                var row = new JObject { [partNumber] = item["name"], [quantity] = ((double?)item["quantity"] ?? 1).ToString(System.Globalization.CultureInfo.InvariantCulture) };
                foreach (var p in (item["properties"] as JArray ?? new JArray()).OfType<JObject>())
                    row[Column((string)p["name"], (string)p["sourcePropertyId"], (string)p["type"])] = (string)p["value"];
                data[rowId] = row;
                references[rowId] = new JObject { ["geometricalPartNumbers"] = new JObject { ["sourceId"] = item["sourceId"], ["type"] = item["type"] } };
                geometry.Add(new JObject { ["partName"] = item["name"], ["sourceId"] = item["sourceId"], ["type"] = item["type"] });
            }

            json["columns"] = columns; json["columnOrder"] = new JArray(columns.Properties().Select(c => c.Name));
            json["data"] = data; json["referenceData"] = references; json["geometricalPartNumbers"] = geometry;
        }

        static string PartNumberColumn(JObject json) =>
            (json["columns"] as JObject)?.Properties().FirstOrDefault(c => string.Equals((string)c.Value["name"], "Part Number", StringComparison.OrdinalIgnoreCase))?.Name;

        static List<string> PartNumbers(JObject json)
        {
            var column = PartNumberColumn(json);
            return column == null ? new List<string>() : (json["data"] as JObject).Properties().Select(r => (string)r.Value[column]).Where(v => !string.IsNullOrEmpty(v)).ToList();
        }

        static JObject Revision(Doc doc, string rev)
        {
            if (!int.TryParse(rev, out var n) || n < 1 || n > doc.Revisions.Count + 1)
                throw new ApiError(404, "not_found", $"Revision {rev} of '{doc.Id}' does not exist.");
            return n == doc.Revisions.Count + 1 ? doc.Json : doc.Revisions[n - 1];
        }

        /// <summary>
        /// A catalog as listed to login: its creator holds every right on it (permission 7, "w"), other
        /// team members may only read it (permission 1, "r"). The client offers only the former.
        /// </summary>
        static JObject CatalogNode(Doc d, string login)
        {
            var node = Node(d);
            var own = (string)d.Json["created_by"] == login;
            node["permission"] = own ? 7 : 1;
            node["permissionString"] = own ? "w" : "r";
            return node;
        }

        static JObject Node(Doc d) => new JObject
        {
            ["id"] = d.Id, ["bomId"] = d.Type == BomDoc ? d.Id : null, ["itemsId"] = d.Type == Catalog ? d.Id : null, ["bomPartNumber"] = d.Json["bomPartNumber"],
            ["name"] = d.Json["name"], ["nameuri"] = d.Json["nameuri"], ["user"] = d.Json["created_by"], ["status"] = d.Json["status"], ["permissionString"] = "w", ["permission"] = 2,
            ["modifiedBy"] = d.Json["updated_by"], ["modified"] = DateTimeOffset.Parse((string)d.Json["updated"]).ToUnixTimeMilliseconds()
        };

        /// <summary>The sub-assembly BOMs of a BOM: its top-level items that have a BOM of their own.</summary>
        static JArray Composition(Doc doc) => new JArray(doc.Items.OfType<JObject>()
            .Select(i => docs.Values.FirstOrDefault(d => d.Type == BomDoc && d != doc && (string)d.Json["sourceId"] == (string)i["sourceId"] && (string)d.Json["sourceProduct"] == (string)doc.Json["sourceProduct"]
                                                       && (string)d.Json["generationParams"]?["bomType"] == (string)doc.Json["generationParams"]?["bomType"]))
            .Where(d => d != null).Distinct().Select(Node));

        /// <summary>The row carrying the part number, in the document (or the given revision), else in any document.</summary>
        static object RowData(Req q)
        {
            var doc = Get(q["id"]);
            var json = q["revisionNumber"] != null ? Revision(doc, q["revisionNumber"]) : doc.Json;
            foreach (var candidate in new[] { json }.Concat(docs.Values.Where(d => d != doc).Select(d => d.Json)))
            {
                var column = PartNumberColumn(candidate);
                var row = column == null ? null : (candidate["data"] as JObject).Properties().FirstOrDefault(r => (string)r.Value[column] == q["partNumber"]);
                if (row == null) continue;
                var rowData = new JArray(((JObject)row.Value).Properties().Select(c => new JObject
                {
                    ["name"] = candidate["columns"][c.Name]["name"], ["propertyid"] = c.Name, ["colId"] = c.Name, ["datatype"] = candidate["columns"][c.Name]["datatype"],
                    ["sourcePropertyId"] = candidate["columns"][c.Name]["sourcePropertyId"], ["dataValue"] = c.Value, ["enabled"] = true, ["pnProperty"] = c.Name == column, ["docId"] = candidate["id"]
                }));
                return new JObject { ["row"] = new JObject { ["items"] = new JObject { ["docId"] = candidate["id"], ["rowdata"] = rowData, ["referenceData"] = candidate["referenceData"][row.Name] } } };
            }

            throw new ApiError(404, "not_found", $"No row with part number '{q["partNumber"]}'.");
        }

        static void ApplyPnSetup(Doc catalog, JToken setup)
        {
            foreach (var key in new[] { "autoPartNumbers", "uniquePartNumbers", "partNumberPattern" })
                catalog.Json[key] = setup[key];
            if (!string.IsNullOrEmpty((string)setup["name"])) { catalog.Json["name"] = setup["name"]; catalog.Json["nameuri"] = Uri.EscapeDataString((string)setup["name"]); }
            catalog.NextSequence = null;
        }

        /// <summary>
        /// Next number of the catalog's part-number setup: prefix, sequence (from seqStart by seqStep, up to
        /// seqEnd, zero-padded to seqStart's width) and suffix joined by the separator; numbers already in
        /// the catalog are skipped when part numbers are unique. create reserves it as a new catalog row.
        /// </summary>
        static string NextPartNumber(Doc catalog, bool create)
        {
            var pattern = catalog.Json["partNumberPattern"] as JObject;
            if (catalog.Json.Value<bool?>("autoPartNumbers") != true || pattern == null)
                throw new ApiError(400, "no_part_number_setup", $"Catalog '{catalog.Json["name"]}' has no automatic part numbers.");

            var start = (string)pattern["seqStart"] ?? "1";
            long.TryParse((string)pattern["seqStep"], out var step);
            var end = long.TryParse((string)pattern["seqEnd"], out var e) ? e : long.MaxValue;
            var sequence = catalog.NextSequence ?? long.Parse(start);
            var existing = PartNumbers(catalog.Json);
            string Format(long n) => string.Join((string)pattern["separator"] ?? "",
                new[] { (string)pattern["prefix"], n.ToString().PadLeft(start.Length, '0'), (string)pattern["suffix"] }.Where(s => !string.IsNullOrEmpty(s)));
            while (catalog.Json.Value<bool>("uniquePartNumbers") && existing.Contains(Format(sequence)) && sequence <= end)
                sequence += Math.Max(step, 1);
            if (sequence > end)
                throw new ApiError(409, "part_number_range_exhausted", $"Catalog '{catalog.Json["name"]}' has no part numbers left.");

            var partNumber = Format(sequence);
            if (create)
            {
                // The reserved number becomes an item of the catalog, so its row stays when items are merged in.
                catalog.NextSequence = sequence + Math.Max(step, 1);
                catalog.Items.Add(new JObject { ["name"] = partNumber, ["type"] = "Part", ["quantity"] = 1, ["properties"] = new JArray(), ["items"] = new JArray() });
                FillRows(catalog.Json, catalog.Items);
            }

            return partNumber;
        }
    }
}
