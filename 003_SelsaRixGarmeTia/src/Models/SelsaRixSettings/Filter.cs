/*
 * Names a filter and lists the property names it covers.
 */
using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models.SelsaRixSettings
{
    public class Filter
    {
        public string FilterName { get; set; }
        public List<string> Properties { get; set; }
    }
}
