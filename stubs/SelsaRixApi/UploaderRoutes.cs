// A small working replacement of the SelsaRix web API for running and testing the client here.
// The endpoints the background uploader (010/011) calls: document thumbnails, the SelsaRix cloud file
// storage, file references of documents and the view configurations. They keep their own in-memory
// store and join the route table from this file when the program starts.
// The thumbnails the client (003) posts itself are served here too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace System.Runtime.CompilerServices
{
    /// <summary>Marks a method the runtime calls when the module loads (C# 9 module initializer).</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace SelsaRixApi
{
    public static class UploaderRoutes
    {
        const long StorageSize = 10L * 1024 * 1024 * 1024;
        static readonly Dictionary<string, Dictionary<string, byte[]>> images = new Dictionary<string, Dictionary<string, byte[]>>();
        static readonly Dictionary<string, byte[]> cloudFiles = new Dictionary<string, byte[]>();
        static readonly Dictionary<string, JObject> fileRefs = new Dictionary<string, JObject>();
        static readonly List<JObject> views = new List<JObject>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            // Thumbnails of a BOM, catalog or custom-object document (multipart "file" parts, stored byte-exact); GET lists them or answers one by name.
            Program.Route("POST", "v1/api/import/{kind}/{id}/image", q => AddImages(q["kind"] + "/" + q["id"], q));
            Program.Route("POST", "v1/api/import/customobject/design/{id}/image", q => AddImages("customobject/" + q["id"], q));
            // The client posts them under its import endpoints (v1/api/document|inventory|customobject/import); they go with the same document.
            Program.Route("POST", "v1/api/{type}/import/{id}/image", q => AddImages((q["type"] == "document" ? "bom" : q["type"]) + "/" + q["id"], q));
            Program.Route("GET", "v1/api/import/{kind}/{id}/image", q => ListImages(q["kind"] + "/" + q["id"]));
            Program.Route("GET", "v1/api/import/customobject/design/{id}/image", q => ListImages("customobject/" + q["id"]));
            Program.Route("GET", "v1/api/import/{kind}/{id}/image/{name}", q => Image(q["kind"] + "/" + q["id"], q["name"]));
            Program.Route("GET", "v1/api/import/customobject/design/{id}/image/{name}", q => Image("customobject/" + q["id"], q["name"]));

            // Cloud file storage: upload (multipart "parts", stored byte-exact, answered with the SHA-256) and download.
            Program.Route("POST", "v2/api/files/cloud/multi/{name}", StoreCloudFile);
            Program.Route("GET", "v2/api/files/cloud/{name}", q => cloudFiles.TryGetValue(q["name"], out var bytes)
                ? new RawResult { Bytes = bytes, ContentType = "application/octet-stream" }
                : throw new ApiError(404, "not_found", $"No file '{q["name"]}'."));

            // File references of the rows of a document, merged by row (source id or part number) and property.
            Program.Route("POST", "v1/api/{type}/{id}/filerefs", q => UpdateFileRefs(q["type"] + "/" + q["id"], q));
            Program.Route("POST", "v1/api/customobject/design/{id}/filerefs", q => UpdateFileRefs("customobject/" + q["id"], q));
            Program.Route("GET", "v1/api/{type}/{id}/filerefs", q => fileRefs.TryGetValue(q["type"] + "/" + q["id"], out var refs) ? refs : new JObject());
            Program.Route("GET", "v1/api/customobject/design/{id}/filerefs", q => fileRefs.TryGetValue("customobject/" + q["id"], out var refs) ? refs : new JObject());
            // Names of the files referenced from a catalog's rows (read by the importer's smart sync).
            Program.Route("GET", "v1/api/inventory/{id}/files/names", q => new JArray((fileRefs.TryGetValue("inventory/" + q["id"], out var rows) ? rows.Properties() : Enumerable.Empty<JProperty>())
                .SelectMany(r => (r.Value as JArray ?? new JArray()).OfType<JObject>()).Select(f => (string)f["fileName"]).Where(n => !string.IsNullOrEmpty(n)).Distinct()));

            // View configurations.
            Program.Route("GET", "v1/api/viewconfigs/list", q => new JArray(views));
            Program.Route("GET", "v1/api/viewconfigs/default", q => DefaultView());
            Program.Route("GET", "v1/api/viewconfigs/allproperties", q => DefaultView());
            Program.Route("PUT", "v1/api/viewconfig", CreateView);
            Program.Route("GET", "v1/api/viewconfig/{id}", q => FindView(q["id"]));
            Program.Route("DELETE", "v1/api/viewconfig/{id}", q => { views.Remove(FindView(q["id"])); return null; });
        }

        static object AddImages(string key, Req q)
        {
            var files = q.Parts().Where(p => p.Item1 == "file" && p.Item2 != "").ToList();
            if (files.Count == 0)
                throw new ApiError(400, "bad_request", "No image was sent.");
            if (!images.TryGetValue(key, out var stored))
                images[key] = stored = new Dictionary<string, byte[]>();
            foreach (var file in files)
                stored[Uri.UnescapeDataString(file.Item2)] = file.Item3;
            return new JObject { ["status"] = "ok", ["images"] = new JArray(files.Select(f => Uri.UnescapeDataString(f.Item2))) };
        }

        static object ListImages(string key) =>
            new JArray((images.TryGetValue(key, out var stored) ? stored : new Dictionary<string, byte[]>()).Select(i => new JObject { ["name"] = i.Key, ["size"] = i.Value.Length }));

        static object Image(string key, string name) => images.TryGetValue(key, out var stored) && stored.TryGetValue(name, out var bytes)
            ? new RawResult { Bytes = bytes, ContentType = "image/png" } : throw new ApiError(404, "not_found", $"No image '{name}'.");

        static object StoreCloudFile(Req q)
        {
            var part = q.Parts().FirstOrDefault(p => p.Item1 == "parts") ?? throw new ApiError(400, "bad_request", "No file was sent.");
            var name = q["name"];
            var available = StorageSize - cloudFiles.Where(f => f.Key != name).Sum(f => (long)f.Value.Length);
            if (part.Item3.Length > available)
                throw new ApiError(507, "insufficient_storage", $"Not enough space: requested [{part.Item3.Length}] bytes, available [{available}] bytes.");

            cloudFiles[name] = part.Item3;
            string checksum;
            using (var sha = SHA256.Create())
                checksum = string.Concat(sha.ComputeHash(part.Item3).Select(b => b.ToString("x2")));
            return new JObject { ["status"] = "ok", ["fileResults"] = new JArray(new JObject { ["key"] = name, ["checksumSHA256"] = checksum }) };
        }

        static object UpdateFileRefs(string key, Req q)
        {
            var items = q.Json["items"] as JArray ?? throw new ApiError(400, "bad_request", "No items were sent.");
            if (!fileRefs.TryGetValue(key, out var rows))
                fileRefs[key] = rows = new JObject();
            foreach (var item in items.OfType<JObject>())
            {
                var row = (string)item["partNumber"] ?? (string)item["sourceId"];
                if (string.IsNullOrEmpty(row))
                    throw new ApiError(400, "bad_request", "An item needs a sourceId or a partNumber.");
                var refs = rows[row] as JArray ?? new JArray();
                foreach (var fileRef in (item["fileRefs"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    refs.OfType<JObject>().Where(r => (string)r["propertyName"] == (string)fileRef["propertyName"]).ToList().ForEach(r => r.Remove());
                    refs.Add(fileRef);
                }
                rows[row] = refs;
            }

            return new JObject { ["status"] = "ok", ["updated"] = items.Count };
        }

        static JObject DefaultView() => new JObject
        {
            ["_id"] = "default", ["name"] = "Default",
            ["columns"] = new JArray(
                new JObject { ["name"] = "Part Number", ["propertyid"] = "partNumber", ["id"] = "partNumber", ["datatype"] = "T" },
                new JObject { ["name"] = "Thumbnail", ["propertyid"] = "thumbnail", ["id"] = "thumbnail", ["datatype"] = "I" },
                new JObject { ["name"] = "Quantity", ["propertyid"] = "quantity", ["id"] = "quantity", ["datatype"] = "N" })
        };

        static object CreateView(Req q)
        {
            var view = (JObject)q.Json;
            if (string.IsNullOrEmpty((string)view["name"]))
                throw new ApiError(400, "bad_request", "A view needs a name.");
            if (views.Any(v => (string)v["name"] == (string)view["name"]))
                throw new ApiError(409, "conflict", $"A view named '{view["name"]}' exists.");
            view["_id"] = Guid.NewGuid().ToString("N").Substring(0, 24);
            view["createdBy"] = view["updatedBy"] = q.Login;
            view["created"] = DateTime.UtcNow.ToString("o");
            views.Add(view);
            return view;
        }

        static JObject FindView(string id) => views.FirstOrDefault(v => (string)v["_id"] == id) ?? throw new ApiError(404, "not_found", $"No view '{id}'.");
    }
}
