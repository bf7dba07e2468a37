/*
 * Holds Creo import settings, adding Creo part number defaults and a smart sync default on top of
 * ConfigurationModel. The class attributes flag which configuration controls apply.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace SelsaRix.ConfigurationStore.Models
{
    [XmlRootAttribute("BoMImportConfiguration", IsNullable = false)]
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
    [ConfigurationControlVisibility(ConfigurationControls.AllowStepFormatSelection, false)]
    [ConfigurationControlVisibility(ConfigurationControls.PartNumberSelector, true)]
    [ConfigurationControlVisibility(ConfigurationControls.UseCategories, true)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowSmartSync, true)]
    public class ConfigurationModelCreo : ConfigurationModel
    {
        /// <summary>
        /// Read-only fixed value that does not follow later changes to PartNumberProperty.
        /// </summary>
        public override string PartNumberDefault
        {
            get { return "PART_NUMBER"; }
        }

        /// <summary>
        /// Starts equal to PartNumberDefault but is settable, so a configuration can replace it
        /// while the default stays PART_NUMBER.
        /// </summary>
        public override string PartNumberProperty { get; set; } = "PART_NUMBER";

        /// <summary>
        /// Starts enabled here, matching the AllowSmartSync flag set on the class; a setter call
        /// can still turn it off.
        /// </summary>
        public override bool EnableSmartSync { get; set; } = true;
    }
}
