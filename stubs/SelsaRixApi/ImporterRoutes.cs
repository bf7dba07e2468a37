// A small working replacement of the SelsaRix web API for running and testing the client here.
// The endpoints the importer's file upload (006 Importer.ImportFiles) calls before it hands the files to
// the background uploader: the row metadata of a catalog (file hashes kept per part number for smart
// sync) and the design settings. They keep their own in-memory store and join the route table from this
// file when the program starts.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SelsaRixApi
{
    public static class ImporterRoutes
    {
        static readonly Dictionary<string, JObject> rowMetadata = new Dictionary<string, JObject>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            // Row metadata of a catalog: {partNumber: {"integrationMetadata": {...}}}; a POST of
            // {"items": [{partNumber, sourceId, integrationMetadata}]} merges by part number and key.
            Program.Route("GET", "v1/api/inventory/{id}/rowmetadata", q => rowMetadata.TryGetValue(q["id"], out var rows) ? rows : new JObject());
            Program.Route("POST", "v1/api/inventory/{id}/rowmetadata", SetRowMetadata);

            // Design settings: no account here has set any, so no version is made on smart sync.
            Program.Route("GET", "v1/api/customobject/design/settings", q => new JObject { ["syncOnlyLockedFiles"] = false, ["createVersionOnSmartSync"] = false });
        }

        static object SetRowMetadata(Req q)
        {
            var items = q.Json["items"] as JArray ?? throw new ApiError(400, "bad_request", "No items were sent.");
            if (!rowMetadata.TryGetValue(q["id"], out var rows))
                rowMetadata[q["id"]] = rows = new JObject();
            foreach (var item in items.OfType<JObject>())
            {
                var partNumber = (string)item["partNumber"];
                if (string.IsNullOrEmpty(partNumber))
                    throw new ApiError(400, "bad_request", "An item needs a partNumber.");
                var metadata = (rows[partNumber] as JObject)?["integrationMetadata"] as JObject ?? new JObject();
                foreach (var entry in (item["integrationMetadata"] as JObject ?? new JObject()).Properties())
                    metadata[entry.Name] = entry.Value;
                rows[partNumber] = new JObject { ["integrationMetadata"] = metadata };
            }

            return "ok";
        }
    }
}
