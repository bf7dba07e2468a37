/*
 * The AutoCAD Electrical model adds no members of its own and differs from the base only in its
 * class attributes: the XmlRoot name that SerializeSettings also writes, and a true or false flag
 * for each listed ConfigurationControls value.
 */
using System.Xml.Serialization;
using SelsaRix.ConfigurationStore.Enums;

namespace SelsaRix.ConfigurationStore.Models
{
    /// <summary>
    /// Its type name gives the CAD system name "AutoCADElectrical", which ConfigurationHelper uses
    /// for this model's folders.
    /// </summary>
    [XmlRoot("BoMImportConfiguration", IsNullable = false)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMtype, false)]
    [ConfigurationControlVisibility(ConfigurationControls.SendImages, false)]
    [ConfigurationControlVisibility(ConfigurationControls.DefaultCatalog, true)]
    [ConfigurationControlVisibility(ConfigurationControls.IncluceImportExportButtons,true)]
    [ConfigurationControlVisibility(ConfigurationControls.GeneratePartNumberForAssyStructure, false)]
    [ConfigurationControlVisibility(ConfigurationControls.RecurseIntoAllSubAssemblies, false)]
    [ConfigurationControlVisibility(ConfigurationControls.CreateNewPartNumbers, false)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMTemplate, true)]
    [ConfigurationControlVisibility(ConfigurationControls.UseCategories, true)]
    [ConfigurationControlVisibility(ConfigurationControls.PartNumberSelector, true)]
    public class ConfigurationModelAutoCADElectrical: ConfigurationModel
    {
    }
}
