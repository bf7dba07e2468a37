/*
 * Holds the relationships block of an A360 resource, mapping each JSON key to a property, so one
 * class covers folders, items and versions alike. Newtonsoft leaves any key the response omits as
 * null. Most entries are A360Relationship objects.
 */
using Newtonsoft.Json;
using SelsaRix.UploaderStorage.A360.Models.Base;
using SelsaRix.UploaderStorage.A360.Models.Relationship;

namespace SelsaRix.UploaderStorage.A360.Models.Folder
{
   public class A360ItemRelationships
   {
      [JsonProperty("parent")]
      public A360Relationship Parent { get; set; }
      [JsonProperty("target")]
      public A360Relationship Target { get; set; }
      /// <summary>
      /// Refs and Links are read as A360Links, so they expose self, related and link hrefs rather
      /// than relationship data.
      /// </summary>
      [JsonProperty("refs")]
      public A360Links Refs { get; set; }
      [JsonProperty("links")]
      public A360Links Links { get; set; }
      [JsonProperty("contents")]
      public A360Relationship Contents { get; set; }
      [JsonProperty("tip")]
      public A360Relationship Tip { get; set; }
      [JsonProperty("versions")]
      public A360Relationship Versions { get; set; }
      [JsonProperty("storage")]
      public A360Relationship Storage { get; set; }
      [JsonProperty("item")]
      public A360Relationship Item { get; set; }
   }
}
