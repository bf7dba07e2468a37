using System;

namespace SelsaRix.ConfigurationStore.Models
{
    /// <summary>
    /// An older XML element name whose value ConfigurationStore still loads into this property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class XmlAlternativeNameAttribute : Attribute
    {
        public XmlAlternativeNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
