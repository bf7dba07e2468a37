/*
 * Holds one Onshape document record as deserialized by Newtonsoft.Json, with each property bound
 * to the JSON name in its attribute. It adds document-level flags, counters, owner, thumbnail and
 * default workspace to the Href, Id and Name inherited from OnshapeObject. OnshapeStorage caches
 * these objects by name and reads only Id and DefaultWorkspace.Id from them when uploading.
 */
using Newtonsoft.Json;
using SelsaRix.UploaderStorage.Onshape.Models.Thumbnail;
using SelsaRix.UploaderStorage.Onshape.Models.User;
using SelsaRix.UploaderStorage.Onshape.Models.Workspace;

namespace SelsaRix.UploaderStorage.Onshape.Models.Document
{
    public class OnshapeDocument : OnshapeObject
    {
        [JsonProperty("anonymousAccessAllowed")]
        public bool AnonymousAccessAllowed { get; set; }

        [JsonProperty("canMove")]
        public bool CanMove { get; set; }

        [JsonProperty("canUnshare")]
        public bool CanUnshare { get; set; }

        /// <summary>
        /// Timestamps stay as the raw JSON string; no date parsing happens here.
        /// </summary>
        [JsonProperty("createdAt")]
        public string CreatedAt { get; set; }

        [JsonProperty("createdBy")]
        public OnshapeUser CreatedBy { get; set; }

        [JsonProperty("createdWithEducationPlan")]
        public bool CreatedWithEducationPlan { get; set; }

        [JsonProperty("defaultElementId")]
        public string DefaultElementId { get; set; }

        /// <summary>
        /// Upload reads DefaultWorkspace.Id as the target workspace, so a document deserialized
        /// without this field makes that read throw.
        /// </summary>
        [JsonProperty("defaultWorkspace")]
        public OnshapeWorkspace DefaultWorkspace { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Properties typed object take whatever JSON value arrives (object, array, primitive or
        /// null), untyped.
        /// </summary>
        [JsonProperty("documentLabels")]
        public object DocumentLabels { get; set; }

        [JsonProperty("hasReleaseRevisionableObjects")]
        public bool HasReleaseRevisionableObjects { get; set; }

        [JsonProperty("hasRelevantInsertables")]
        public bool HasRelevantInsertables { get; set; }

        [JsonProperty("isContainer")]
        public bool IsContainer { get; set; }

        [JsonProperty("isEnterpriseOwned")]
        public bool IsEnterpriseOwned { get; set; }

        [JsonProperty("isMutable")]
        public bool IsMutable { get; set; }

        [JsonProperty("isOrphaned")]
        public bool IsOrphaned { get; set; }

        [JsonProperty("jsonType")]
        public string JsonType { get; set; }

        [JsonProperty("likedByCurrentUser")]
        public bool LikedByCurrentUser { get; set; }

        /// <summary>
        /// Counters use long, so large JSON integers fit without overflow.
        /// </summary>
        [JsonProperty("likes")]
        public long Likes { get; set; }

        [JsonProperty("modifiedAt")]
        public string ModifiedAt { get; set; }

        [JsonProperty("modifiedBy")]
        public OnshapeUser ModifiedBy { get; set; }

        [JsonProperty("notRevisionManaged")]
        public bool NotRevisionManaged { get; set; }

        [JsonProperty("numberOfTimesCopied")]
        public long NumberOfTimesCopied { get; set; }

        [JsonProperty("numberOfTimesReferenced")]
        public long NumberOfTimesReferenced { get; set; }

        /// <summary>
        /// The owner's kind comes through OnshapeOwner.Type.
        /// </summary>
        [JsonProperty("owner")]
        public OnshapeOwner Owner { get; set; }

        [JsonProperty("parentId")]
        public object ParentId { get; set; }

        [JsonProperty("permission")]
        public string Permission { get; set; }

        [JsonProperty("permissionSet")]
        public string[] PermissionSet { get; set; }

        [JsonProperty("projectId")]
        public object ProjectId { get; set; }

        /// <summary>
        /// The C# property Public carries the JSON key "public", a name that cannot be used
        /// directly as an identifier.
        /// </summary>
        [JsonProperty("public")]
        public bool Public { get; set; }

        [JsonProperty("recentVersion")]
        public object RecentVersion { get; set; }

        [JsonProperty("resourceType")]
        public string ResourceType { get; set; }

        [JsonProperty("supportTeamUserAndShared")]
        public bool SupportTeamUserAndShared { get; set; }

        [JsonProperty("tags")]
        public object[] Tags { get; set; }

        [JsonProperty("thumbnail")]
        public OnshapeThumbnail Thumbnail { get; set; }

        [JsonProperty("totalWorkspacesScheduledForUpdate")]
        public long TotalWorkspacesScheduledForUpdate { get; set; }

        [JsonProperty("totalWorkspacesUpdating")]
        public long TotalWorkspacesUpdating { get; set; }

        [JsonProperty("trash")]
        public bool Trash { get; set; }

        [JsonProperty("trashedAt")]
        public object TrashedAt { get; set; }

        [JsonProperty("userAccountLimitsBreached")]
        public bool UserAccountLimitsBreached { get; set; }
    }
}
