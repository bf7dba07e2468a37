/*
 * Defines the configuration model for the SolidWorks add-in, built on ConfigurationModel with a
 * few add-in settings of its own. Class-level attributes give the XML root element name and mark,
 * control by control, which ConfigurationControls are visible. Three vault connection properties
 * are left out of Json.NET output. EnableSmartSync and SendItemsInOrder start as true.
 */
using System.Xml.Serialization;

namespace SelsaRix.ConfigurationStore.Models
{
    // The XML root element is named BoMImportConfiguration, not after the class. Each
    // ConfigurationControlVisibility attribute pairs one control with a flag. Viewer3D is the only
    // control set to false here. Controls not listed, such as BOMtype, SendImages and
    // UseDefaultCatalogMapping, get no entry from this class.
    [XmlRoot("BoMImportConfiguration", IsNullable = false)]
    [ConfigurationControlVisibility(ConfigurationControls.CloudConfiguration, true)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMTemplate, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendDrawingToCloud, true)]
    [ConfigurationControlVisibility(ConfigurationControls.Viewer3D, false)]
    [ConfigurationControlVisibility(ConfigurationControls.DefaultCatalog, true)]
    [ConfigurationControlVisibility(ConfigurationControls.GroupAllConfigurations, true)]
    [ConfigurationControlVisibility(ConfigurationControls.IncludeWeldment, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SavePartOption, true)]
    [ConfigurationControlVisibility(ConfigurationControls.UseCategories, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendDXFDrawingToCloud, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendStepModelToCloud, true)]
    [ConfigurationControlVisibility(ConfigurationControls.IncluceImportExportButtons, true)]
    [ConfigurationControlVisibility(ConfigurationControls.UpdatePropertiesEnabled, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendDrwDrawings, true)]
    [ConfigurationControlVisibility(ConfigurationControls.PartNumberSelector, true)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowStepAssembliesExport, true)]
    [ConfigurationControlVisibility(ConfigurationControls.FlattenSheetmetalPartsOnExport, true)]
    [ConfigurationControlVisibility(ConfigurationControls.BomOrdering, true)]
    [ConfigurationControlVisibility(ConfigurationControls.EnableCrossHighlighting, true)]
    [ConfigurationControlVisibility(ConfigurationControls.WeldmentLength, true)]
    [ConfigurationControlVisibility(ConfigurationControls.WorkspaceManagerOptions, true)]
    [ConfigurationControlVisibility(ConfigurationControls.ForceRecalculateThumbnails, true)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowStepFormatSelection, true)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowQuickStartMode, true)]
    [ConfigurationControlVisibility(ConfigurationControls.AllowSmartSync, true)]
    [ConfigurationControlVisibility(ConfigurationControls.CreateNewPartNumbersForRenamedFiles, true)]
    public class ConfigurationModelSolidWorksAddIn : ConfigurationModel
    {
        // JsonIgnore is a Newtonsoft.Json attribute, so only Json.NET skips VaultHost, VaultLogin
        // and VaultPassword. XmlSerializer, which the XmlRoot attribute is for, does not read this
        // attribute.
        [Newtonsoft.Json.JsonIgnore]
        public string VaultHost { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string VaultLogin { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string VaultPassword { get; set; }

        // These four flags have no initializer, so they start false on a new or deserialized
        // instance unless the data sets them.
        public bool GeneratePdfBackground { get; set; }
        public bool ForceGenerateThumbnails { get; set; }
        public bool ReturnWeldmentSegmentLenght { get; set; }

        public bool DisableSaveAsIntercept { get; set; }
        // The override gives the base property a default of true. The initializer runs when the
        // object is built, so a document that omits this value still loads as true.
        public override bool EnableSmartSync { get; set; } = true;
        // Starts true for the same reason, so items are sent in order unless the data sets it to
        // false.
        public bool SendItemsInOrder { get; set; } = true;
    }

}
