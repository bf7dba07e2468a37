using System;

namespace SelsaRix.ConfigurationStore
{
    /// <summary>
    /// Says whether a settings control is shown for a configuration model.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class ConfigurationControlVisibilityAttribute : Attribute
    {
        public ConfigurationControlVisibilityAttribute(ConfigurationControls control, bool visible)
        {
            Control = control;
            Visible = visible;
        }

        public ConfigurationControls Control { get; }
        public bool Visible { get; }
    }
}
