/*
 * Adds no settings to ConfigurationModel; its class attributes set both the BOM type and BOM
 * template controls to false.
 */
using System.Xml.Serialization;

namespace SelsaRix.ConfigurationStore.Models
{
    [XmlRootAttribute("BoMImportConfiguration", IsNullable = false)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMtype, false)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMTemplate, false)]
    public class ConfigurationModelSolidWorksPDM : ConfigurationModel
    {
    }
}
