/*
 * Defines view shapes read from and written to JSON: columns, filters and two view types.
 * FilterDictionaryConverter lets ViewStructure.Filter accept each column's filter as an array, a
 * single object or a bare string, turning each into a list, and GetViewFilterModel then picks the
 * first "eq" filter for a column. ViewTemplate instead keeps one filter per key with no converter
 * and starts with default document types and permission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelsaRix.GarmeTia.Models.View
{
    public class ViewColumn
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("propertyid")]
        public string PropertyId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("datatype")]
        public string Datatype { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }
    }

    /// <summary>
    /// FilterType is compared with the literal "eq" by GetViewFilterModel, and the converter
    /// assigns "eq" to bare string filters.
    /// </summary>
    public class ViewFilterModel
    {
        [JsonProperty("type")]
        public string FilterType { get; set; }

        [JsonProperty("value")]
        public string FilterValue { get; set; }
    }

    /// <summary>
    /// Normalizes filter maps on read; writing defers to the serializer, so a map read from the
    /// string or single-object form is written back as lists.
    /// </summary>
    public class FilterDictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // Accepts Dictionary<string, List<ViewFilterModel>> and any type assignable to it.
            return typeof(Dictionary<string, List<ViewFilterModel>>).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var output = new Dictionary<string, List<ViewFilterModel>>();
            // Loads the whole value into a JToken first, so its kind can be checked before
            // binding.
            var jToken = JToken.Load(reader);
            // Anything other than a JSON object, including null or an array, yields an empty
            // dictionary rather than null.
            if (jToken.Type != JTokenType.Object)
                return output;
            
            foreach (var jpropertyValue in jToken.Children<JProperty>())
            {
                switch (jpropertyValue.Value.Type)
                {
                    case JTokenType.Array:
                        // The array form binds as-is, with the same serializer settings.
                        var arrayValue = jpropertyValue.Value.ToObject<List<ViewFilterModel>>(serializer);
                        output[jpropertyValue.Name] = arrayValue;
                        break;
                    case JTokenType.Object:
                        // A single object is wrapped in a one-element list.
                        var objectValue = jpropertyValue.Value.ToObject<ViewFilterModel>(serializer);
                        output[jpropertyValue.Name] = new List<ViewFilterModel>() { objectValue };
                        break;
                    // A bare string such as "status": "open" becomes a list holding one filter
                    // with type "eq" and value "open", the form GetViewFilterModel looks for.
                    case JTokenType.String:
                        var stringValue = jpropertyValue.Value.ToObject<string>(serializer);
                        var viewFilterModel = new ViewFilterModel()
                        {
                            FilterType = "eq",
                            FilterValue = stringValue
                        };
                        
                        output[jpropertyValue.Name] = new List<ViewFilterModel>() { viewFilterModel };
                        break;
                    default:
                        // Numbers, booleans, null and other kinds keep the key but map it to null,
                        // which GetViewFilterModel treats as no filter.
                        output[jpropertyValue.Name] = null;
                        break;
                }
            }
            
           
            return output;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }

    public class ViewStructure
    {
        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("sourceId")]
        public string SourceId { get; set; }

        [JsonProperty("columns")]
        public List<ViewColumn> Columns { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("updatedBy")]
        public string UpdatedBy { get; set; }

        [JsonProperty("nameuri")]
        public string Nameuri { get; set; }


        [JsonProperty("docTypes")]
        public List<string> DocumentTypes { get; set; }

        /// <summary>
        /// After reading, every key holds a list or null; see FilterDictionaryConverter.ReadJson.
        /// </summary>
        [JsonProperty("filter")]
        [JsonConverter(typeof(FilterDictionaryConverter))]
        public Dictionary<string, List<ViewFilterModel>> Filter { get; set; }

        [JsonProperty("created")]
        public DateTime Created { get; set; }

        [JsonProperty("updated")]
        public DateTime Updated { get; set; }


        [JsonProperty("permission")]
        public string Permission { get; set; }


        /// <summary>
        /// Returns the first "eq" filter for the column id, or null when the id is null or empty,
        /// Filter is unset, the key is absent, its list is null, or no "eq" entry exists. Example:
        /// Filter {"c1": [{gt,5},{eq,7}]} gives the eq/7 entry for "c1".
        /// </summary>
        public ViewFilterModel GetViewFilterModel(string columnId)
        {
            if (string.IsNullOrEmpty(columnId) || Filter == null)
            {
                return null;
            }

            if (!Filter.TryGetValue(columnId, out var allCilters))
            {
                return null;
            }

            // Null lists come from the converter's default branch for values that are not an
            // object, array or string.
            if (allCilters == null)
            {
                return null;
            }

            // Only exact, case-sensitive "eq" matches count; other filter types in the list are
            // passed over.
            return allCilters.FirstOrDefault(filterInstance => filterInstance.FilterType == "eq");
        }
    }
    
    /// <summary>
    /// Unlike ViewStructure, Filter here holds one model per key with no converter, so each key
    /// must map to a single JSON object.
    /// </summary>
    public class ViewTemplate
    {
        [JsonProperty("_id")] 
        public string Id { get; set; }
        [JsonProperty("name")] 
        public string Name { get; set; }   
        [JsonProperty("columns")] 
        public List<ViewColumn> Columns { get; set; }  
        [JsonProperty("filter")] 
        public Dictionary<string,ViewFilterModel> Filter { get; set; }  
        [JsonProperty("teamOwned")] 
        public bool TeamOwned { get; set; }
        /// <summary>
        /// Replace makes a docTypes array in the JSON swap out the default list; with the default
        /// reuse handling, ["X"] would yield BOM, ITEMS, X.
        /// </summary>
        [JsonProperty("docTypes", ObjectCreationHandling = ObjectCreationHandling.Replace)] 
        public List<string> DocumentTypes { get; set; } = new List<string> { "BOM", "ITEMS"};
        /// <summary>
        /// Defaults to "w" when the JSON has no permission key; an explicit value replaces it.
        /// </summary>
        [JsonProperty("permission")] 
        public string Permission { get; set; } = "w";
    }
}
