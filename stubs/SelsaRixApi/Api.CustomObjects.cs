// A small working replacement of the SelsaRix web API for running and testing the client here.
// The custom-object (design folder) endpoints, over the store of Api.cs: types, creation, lists, find by
// file name, the design tree built from the stored parent ids, and the lock status of design files.
// Custom objects are imported like documents (Api.ImportDocuments).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SelsaRixApi
{
    public static partial class Api
    {
        static readonly JArray types = new JArray();

        static void RegisterCustomObjects(Action<string, string, Func<Req, object>, bool> R)
        {
            R("POST", "v1/api/customobject/type", q => TypeNamed((string)q.Json["Name"] ?? (string)q.Json["name"] ?? throw new ApiError(400, "bad_request", "A type needs a name.")), false);
            R("GET", "v1/api/customobject/types", q => types, false);
            R("POST", "v1/api/customobject", CreateCustomObject, false);
            R("GET", "v1/api/customobjects", q => new JArray(CustomObjects(q).Select(d => d.Json)), false);
            R("GET", "v1/api/graph/customobjects", q => new JArray(CustomObjects(q).Select(d => { var n = Node(d); n["customObjectId"] = n["nodeId"] = d.Id; n["designDocumentType"] = d.Json["designDocumentType"]; return n; })), false);
            R("GET", "v1/api/customobjects/lockstatus", q => new JArray(CustomObjects(q).Select(d => new JObject { ["customObjectId"] = d.Id, ["name"] = d.Json["name"], ["items"] = LockItems(d, d.Locks.Keys) })), false);
            R("PATCH", "v1/api/customobject/design/{id}/lockstatus", SetLocks, false);
            // Custom objects with a row whose "Filename" is the file name.
            R("GET", "v1/api/customobject/design/find", q => new JArray(CustomObjects(q).Where(d => ColumnValues(d.Json, "Filename").Any(f => string.Equals(f, q["fileName"], StringComparison.OrdinalIgnoreCase))).Select(d => d.Json)), false);
            R("GET", "v1/api/graph/customobject/design-root", q => RootOf(Get(q["documentId"], CustomObject)).Id, false);
            // One level of the tree: the children of rootDocumentId, or the top-level objects without it.
            R("GET", "v1/api/graph/customobject/design/tree", q =>
            {
                if (q["rootDocumentId"] != null) Get(q["rootDocumentId"], CustomObject);
                return new JObject { ["documents"] = new JArray(Children(q["rootDocumentId"]).Select(d => new JObject { ["customObjectId"] = d.Id, ["name"] = d.Json["name"], ["hasChildren"] = Children(d.Id).Any() })) };
            }, false);
            R("GET", "v1/api/customobject/{id}", q => Get(q["id"], CustomObject).Json, false);
            R("GET", "v1/api/customobject/{id}/items", q => new JArray(Flatten(Get(q["id"], CustomObject).Items).Select(i => { var c = (JObject)i.DeepClone(); c.Remove("items"); return c; })), false);
        }

        /// <summary>The type of that name, made when there is none.</summary>
        static JObject TypeNamed(string name)
        {
            var type = types.OfType<JObject>().FirstOrDefault(t => string.Equals((string)t["name"], name, StringComparison.OrdinalIgnoreCase));
            if (type == null) types.Add(type = new JObject { ["id"] = Guid.NewGuid().ToString("N").Substring(0, 24), ["name"] = name });
            return type;
        }

        static JObject DefaultType() => types.OfType<JObject>().FirstOrDefault() ?? TypeNamed("Default");

        static object CreateCustomObject(Req q)
        {
            var type = types.OfType<JObject>().FirstOrDefault(t => (string)t["id"] == q["typeId"]) ?? throw new ApiError(404, "not_found", $"No custom object type '{q["typeId"]}'.");
            var name = (string)q.Json["designDocumentSpecification"];
            if (string.IsNullOrEmpty(name))
                throw new ApiError(400, "bad_request", "A custom object needs a designDocumentSpecification.");
            var doc = NewDoc(CustomObject, name, q.Login);
            doc.Json["customObjectTypeId"] = type["id"];
            doc.Json["designObject"] = (bool?)q.Json["isDesign"] ?? false;
            doc.Json["designDocumentType"] = q.Json["designDocumentType"];
            doc.Json["parentId"] = null;
            return doc.Json;
        }

        /// <summary>The custom objects, only the design ones when isDesign=True is asked.</summary>
        static IEnumerable<Doc> CustomObjects(Req q) =>
            docs.Values.Where(d => d.Type == CustomObject && (!string.Equals(q["isDesign"], "true", StringComparison.OrdinalIgnoreCase) || d.Json.Value<bool?>("designObject") == true));

        static IEnumerable<Doc> Children(string parentId) => docs.Values.Where(d => d.Type == CustomObject && (string)d.Json["parentId"] == parentId);

        static Doc RootOf(Doc doc)
        {
            var seen = new HashSet<string>();
            while (seen.Add(doc.Id) && (string)doc.Json["parentId"] is string parent && docs.TryGetValue(parent, out var up))
                doc = up;
            return doc;
        }

        static IEnumerable<string> ColumnValues(JObject json, string columnName)
        {
            var column = (json["columns"] as JObject)?.Properties().FirstOrDefault(c => string.Equals((string)c.Value["name"], columnName, StringComparison.OrdinalIgnoreCase))?.Name;
            return column == null ? Enumerable.Empty<string>() : (json["data"] as JObject).Properties().Select(r => (string)r.Value[column]).Where(v => v != null);
        }

        /// <summary>Sets the status of the listed items the object holds; answers those changed.</summary>
        static object SetLocks(Req q)
        {
            var doc = Get(q["id"], CustomObject);
            var held = new HashSet<string>(Flatten(doc.Items).Select(i => (string)i["sourceId"]).Where(s => s != null));
            var changed = new List<string>();
            foreach (var item in (q.Json["items"] as JArray ?? throw new ApiError(400, "bad_request", "No items were sent.")).OfType<JObject>())
            {
                var sourceId = (string)item["sourceId"];
                if (sourceId == null || !held.Contains(sourceId)) continue;
                doc.Locks[sourceId] = (string)item["status"];
                changed.Add(sourceId);
            }

            return new JObject { ["items"] = LockItems(doc, changed.Distinct()) };
        }

        static JArray LockItems(Doc doc, IEnumerable<string> sourceIds) => new JArray(sourceIds.Select(s => new JObject { ["sourceId"] = s, ["status"] = doc.Locks[s] }));
    }
}
