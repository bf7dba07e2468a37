using System;

namespace SelsaRix.ConfigurationStore.Enums
{
    /// <summary>
    /// Text shown for an enum member in pickers and messages; members with Visibility false are
    /// left out of the pickers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public bool Visibility { get; set; } = true;
    }
}
