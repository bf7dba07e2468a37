/*
 * Adds no settings to ConfigurationModel; its class attribute sets the BOM template control to
 * true.
 */
using System.Xml.Serialization;

namespace SelsaRix.ConfigurationStore.Models
{
    [XmlRootAttribute("BoMImportConfiguration", IsNullable = false)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMTemplate, true)]
    public class ConfigurationModelSolidWorksShell : ConfigurationModel
    {

    }
}
