/*
 * Groups named filters with catalog and BoM filter strings.
 */
using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models.SelsaRixSettings
{
    public class PropertiesFilter
    {
        public List<Filter> Filters { get; set; }
        public string CatFilter { get; set; }
        public string BomFilter { get; set; }
    }
}
