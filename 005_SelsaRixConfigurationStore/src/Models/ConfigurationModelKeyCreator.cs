/*
 * Adds nothing to ConfigurationModel beyond naming the XML root element.
 */
using System.Xml.Serialization;

namespace SelsaRix.ConfigurationStore.Models
{
    [XmlRootAttribute("BoMImportConfiguration", IsNullable = false)]
    public class ConfigurationModelKeyCreator : ConfigurationModel
    {

    }
}
