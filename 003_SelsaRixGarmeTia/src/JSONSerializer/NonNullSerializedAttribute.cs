using System;

/// <summary>
/// Used to indicate if the property value is null, should it be json serialized
/// </summary>

namespace SelsaRix.GarmeTia.JSONSerializer
{
    /// <summary>
    /// Marks a property or field that is serialized only when its value is not null. Allowed once
    /// per member and inherited.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class NonNullSerializedAttribute : Attribute
    {
        public NonNullSerializedAttribute() { }
    }
}
