/*
 * JSON model of a project from GetProjects; Upload takes the root folder id from
 * Relationships.RootFolder.Data.Id and decodes Id to build the link.
 */
using Newtonsoft.Json;
using SelsaRix.UploaderStorage.A360.Models.Relationship;

namespace SelsaRix.UploaderStorage.A360.Models.Project
{
    public class A360Project : A360Object
    {
        [JsonProperty("attributes")]
        public A360Attributes Attributes { get; set; }

        [JsonProperty("relationships")]
        public A360ProjectRelationships Relationships { get; set; }
    }

    /// <summary>
    /// Project relationships 
    /// </summary>
    public class A360ProjectRelationships
    {
        [JsonProperty("hub")]
        public A360Relationship Hub { get; set; }

        /// <summary>
        /// Its Data.Id is the parent under which Upload's target folder is looked up or created.
        /// </summary>
        [JsonProperty("rootFolder")]
        public A360Relationship RootFolder { get; set; }

        [JsonProperty("topFolders")]
        public A360Relationship TopFolders { get; set; }
    }
}
