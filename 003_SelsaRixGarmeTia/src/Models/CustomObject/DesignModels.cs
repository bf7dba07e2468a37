using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.CustomObject
{
    /// <summary>
    /// One level of the design folder tree.
    /// </summary>
    public class DesignTreeModel
    {
        [JsonProperty("documents")]
        public List<DesignTreeDocument> Documents { get; set; }
    }

    public class DesignTreeDocument
    {
        [JsonProperty("customObjectId")]
        public string CustomObjectId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("hasChildren")]
        public bool HasChildren { get; set; }
    }

    /// <summary>
    /// Team-wide design (smart sync) settings.
    /// </summary>
    public class DesignSettings
    {
        [JsonProperty("syncOnlyLockedFiles")]
        public bool SyncOnlyLockedFiles { get; set; }

        [JsonProperty("createVersionOnSmartSync")]
        public bool CreateVersionOnSmartSync { get; set; }
    }

    /// <summary>
    /// Upload limits for design folders; read as a whole, no member is used by the callers.
    /// </summary>
    public class DesignLimitation
    {
    }

    public class CustomObjectType
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Lock state of a design document; read as a whole, no member is used by the callers.
    /// </summary>
    public class LockStatus
    {
    }

    /// <summary>
    /// Lock states of one design folder, as listed by the lock-status call.
    /// </summary>
    public class LockStatusDesign
    {
    }

    /// <summary>
    /// One item of a custom object; read as a whole, no member is used by the callers.
    /// </summary>
    public class CustomObjectItem
    {
    }

    /// <summary>
    /// View settings carried by a document; read as a whole, no member is used by the callers.
    /// </summary>
    public class ViewData
    {
    }

    /// <summary>
    /// Body of the design links update: per part number, the "Link to Design" references. The
    /// lower-case names are the JSON keys.
    /// </summary>
    public class DesignReferences
    {
        public List<DesignItemReference> items { get; set; }

        public class DesignItemReference
        {
            public string partNumber { get; set; }
            public string sourceId { get; set; }
            public List<DesignObjectReference> objectRefs { get; set; }
        }

        public class DesignObjectReference
        {
            public string propertyName { get; set; }
            public List<DesignFileReference> refs { get; set; }
        }

        public class DesignFileReference
        {
            public string displayValue { get; set; }
            public string uri { get; set; }
        }
    }
}
