/*
 * Holds Inventor import settings with no fields beyond ConfigurationModel. Its class attributes
 * flag which configuration controls apply, such as drawing and DXF upload, BOM item numbers and
 * workspace options, and it overrides smart sync to start enabled.
 */
using System.Xml.Serialization;

namespace SelsaRix.ConfigurationStore.Models
{
    [XmlRootAttribute("BoMImportConfiguration", IsNullable = false)]
    [ConfigurationControlVisibility(ConfigurationControls.CloudConfiguration, true)]
    [ConfigurationControlVisibility(ConfigurationControls.DefaultCatalog, true)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMTemplate, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendDrawingToCloud, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendDXFDrawingToCloud, true)]
    [ConfigurationControlVisibility(ConfigurationControls.UseCategories, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendBomItemNumber, true)]
    [ConfigurationControlVisibility(ConfigurationControls.IncluceImportExportButtons, true)]
    [ConfigurationControlVisibility(ConfigurationControls.UpdatePropertiesEnabled, true)]
    [ConfigurationControlVisibility(ConfigurationControls.BringBomItemNumber, true)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowQuickStartMode, true)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowStepFormatSelection, true)]
    [ConfigurationControlVisibility(ConfigurationControls.PartNumberSelector, true)]
    [ConfigurationControlVisibility(ConfigurationControls.WorkspaceManagerOptions, true)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowSmartSync, true)]
    public class ConfigurationModelInventor : ConfigurationModel
    {
        /// <summary>
        /// The initializer makes smart sync start enabled for each new Inventor configuration,
        /// pairing with the AllowSmartSync flag on the class; a setter call can still change it.
        /// </summary>
        public override bool EnableSmartSync { get; set; } = true;
    }
}
