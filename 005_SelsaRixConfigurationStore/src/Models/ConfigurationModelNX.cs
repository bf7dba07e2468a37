/*
 * The NX model sets attribute flags for ConfigurationControls values and changes one default,
 * EnableSmartSync. ConfigurationHelper gives it the part number prefix "NX", the licence name
 * CAD_SIEMENS_NX_LICENSE, the display name "Siemens NX" and the folder name "NX".
 */
using System.Xml.Serialization;
using SelsaRix.ConfigurationStore.Enums;

namespace SelsaRix.ConfigurationStore.Models
{
    [XmlRoot("BoMImportConfiguration", IsNullable = false)]

    [ConfigurationControlVisibility(ConfigurationControls.CloudConfiguration, true)]
    [ConfigurationControlVisibility(ConfigurationControls.DefaultCatalog, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendDrawingToCloud, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendStepModelToCloud, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendSTLModelToCloud, true)]
    [ConfigurationControlVisibility(ConfigurationControls.ViewsGeneration, false)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMTemplate, true)]
    [ConfigurationControlVisibility(ConfigurationControls.UpdatePropertiesEnabled, true)]
    [ConfigurationControlVisibility(ConfigurationControls.IncluceImportExportButtons, true)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowQuickStartMode, true)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowStepFormatSelection, true)]
    [ConfigurationControlVisibility(ConfigurationControls.PartNumberSelector, true)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowSmartSync, true)]
    public class ConfigurationModelNX : ConfigurationModel
    {
        /// <summary>
        /// Starts true for every new instance, including the temporary model XmlSerializer creates;
        /// DeserializeSettings changes it only when the file has a non-empty EnableSmartSync
        /// element.
        /// </summary>
        public override bool EnableSmartSync { get; set; } = true;
    }
}
