using SelsaRix.ConfigurationStore.Models;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace SelsaRix.UI.WPF.UIHelpers
{
    /// <summary>
    /// Writes the settings of a configuration to an XML file that ConfigurationHelper.
    /// DeserializeSettings reads back (settings import).
    /// </summary>
    public class SettingsExporter
    {
        /// <summary>
        /// The signed-in account and its licence session belong to this user and machine, not to
        /// the settings, so they are never exported.
        /// </summary>
        private static readonly string[] AccountMembers =
        {
            nameof(ConfigurationModel.UserLogin),
            nameof(ConfigurationModel.UserPassword),
            nameof(ConfigurationModel.FpId),
            nameof(ConfigurationModel.LicenseSessionEnabled)
        };

        private readonly ConfigurationModel configuration;

        /// <summary>
        /// The settings import can write back: public read/write properties not marked XmlIgnore.
        /// </summary>
        public List<PropertyInfo> Properties { get; }

        public List<FieldInfo> Fields { get; }

        public SettingsExporter(ConfigurationModel configuration)
        {
            this.configuration = configuration;
            Properties = configuration.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Where(p => p.GetCustomAttribute<XmlIgnoreAttribute>() == null)
                .Where(p => !AccountMembers.Contains(p.Name))
                .ToList();
            Fields = configuration.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).ToList();
        }

        public void ExportSettings(string path)
        {
            ConfigurationHelper.SerializeSettings(path, configuration, Properties.ToList(), Fields.ToList());
        }
    }
}
