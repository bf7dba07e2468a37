/*
 * Holds a set of property names that a BOM template covers, compared case-insensitively. The
 * shared Default instance counts as covering every property.
 */
using System.Collections;
using System.Collections.Generic;

namespace SelsaRix.ConfigurationStore.Models
{
    public class BOMTemplate
    {
        public string Name { get; set; }

        public HashSet<string> Value { get; }

        public BOMTemplate()
        {
            Value = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        }

        public BOMTemplate(string name)
            : this()
        {
            Name = name;
        }

        public bool ContainsProperty(string propertyName)
        {
            // This is a reference check against the static instance, so another template built
            // with the same name still tests only its own set.
            if (this == Default)
            {
                return true;
            }

            return Value.Contains(propertyName);
        }

        public IEnumerator<string> GetEnumerator() => Value.GetEnumerator();

        public override string ToString() => Name;

        public static readonly BOMTemplate Default = new BOMTemplate("Default BOM Template");
    }
}
