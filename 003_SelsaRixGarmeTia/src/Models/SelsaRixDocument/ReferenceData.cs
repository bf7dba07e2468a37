/*
 * Holds reference data in which one key, geometricalPartNumbers, maps to a typed property. Every
 * other key is captured raw in PropertyBag. Each helper converts those raw tokens to
 * ReferenceEntry on demand, so a fresh object comes back on every call and changes to it are not
 * written back to the bag.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelsaRix.GarmeTia.Models.SelsaRixDocument
{
    public class ReferenceData
    {
        [JsonProperty("geometricalPartNumbers")]
        public GeometricalPartNumbers GeometricalPartNumbers { get; set; }

        /// <summary>
        /// Extension data receives every JSON key that matches no declared member, here all keys
        /// except geometricalPartNumbers.
        /// </summary>
        [JsonExtensionData]

        public Dictionary<string, JToken> PropertyBag { get; set; }

        /// <summary>
        /// Returns null when the bag is null or the key is missing; otherwise it converts the token
        /// anew on each call.
        /// </summary>
        public ReferenceEntry GetEntry(string propertyId)
        {
            if (PropertyBag != null && PropertyBag.TryGetValue(propertyId, out var token))
                return token.ToObject<ReferenceEntry>();

            return null;
        }

        /// <summary>
        /// The conversion is deferred: ToObject runs only while the result is enumerated, so
        /// conversion errors surface then. A null bag yields an empty sequence.
        /// </summary>
        public IEnumerable<KeyValuePair<string, ReferenceEntry>> GetAllEntries()
        {
            return PropertyBag?.Select(kvp =>
                                            new KeyValuePair<string, ReferenceEntry>(
                                                                                    kvp.Key,
                                                                                    kvp.Value.ToObject<ReferenceEntry>()))
                                                                                    ?? Enumerable.Empty<KeyValuePair<string, ReferenceEntry>>();
        }
    }
}
