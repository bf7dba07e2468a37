// A small working replacement of the SelsaRix web API for running and testing the client here.
// The Forge endpoints the 3D-view storage (010 ForgeOssStorage) calls: a two-legged Forge token for the
// signed-in account (for the storage replacement's OSS), and translation requests of uploaded models,
// kept in memory and readable back by model URN. They join the route table when the program starts.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SelsaRixApi
{
    public static class ForgeRoutes
    {
        static readonly string[] scopes = { "data:read", "data:write", "data:create", "bucket:create", "bucket:read", "viewables:read" };
        static readonly Dictionary<string, JObject> translations = new Dictionary<string, JObject>();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
        {
            Program.Route("POST", "v1/api/forge/token", q =>
            {
                var asked = ((string)q.Json["scope"] ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var unknown = asked.Except(scopes).ToList();
                if (asked.Length == 0 || unknown.Any())
                    throw new ApiError(400, "invalid_scope", "Unknown or missing scope: " + string.Join(" ", unknown));
                return new JObject { ["access_token"] = Tokens.Issue(q.Login, "forge", 3600), ["token_type"] = "Bearer", ["expires_in"] = 3600, ["scope"] = string.Join(" ", asked) };
            });

            // Answers the job id as plain text; a model asked again gets a new job.
            Program.Route("POST", "v1/api/forge/translation", q =>
            {
                var urn = (string)q.Json["modelUrn"];
                if (string.IsNullOrEmpty(urn))
                    throw new ApiError(400, "bad_request", "A modelUrn is required.");
                var references = (string)q.Json["references"];
                var job = new JObject
                {
                    ["id"] = Guid.NewGuid().ToString("N"), ["modelUrn"] = urn, ["requestedBy"] = q.Login, ["status"] = "pending", ["created"] = DateTime.UtcNow.ToString("o"),
                    ["references"] = string.IsNullOrEmpty(references) ? new JArray() : JToken.Parse(references)
                };
                translations[urn] = job;
                return (string)job["id"];
            });
            Program.Route("GET", "v1/api/forge/translation/{urn}", q => translations.TryGetValue(q["urn"], out var job) ? job : throw new ApiError(404, "not_found", $"No translation of '{q["urn"]}'."));
        }
    }
}
