/*
 * Holds Solid Edge import settings, adding one flag for extracting document configurations. Its
 * class attributes set cloud configuration, default catalog, categories, STEP model upload and
 * drawing upload as controls for this model.
 */
using System.Xml.Serialization;

namespace SelsaRix.ConfigurationStore.Models
{
    [XmlRootAttribute("BoMImportConfiguration", IsNullable = false)]
    [ConfigurationControlVisibility(ConfigurationControls.CloudConfiguration, true)]
    [ConfigurationControlVisibility(ConfigurationControls.DefaultCatalog, true)]
    [ConfigurationControlVisibility(ConfigurationControls.UseCategories, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendStepModelToCloud, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendDrawingToCloud, true)]
    public class ConfigurationModelSolidEdge : ConfigurationModel
    {
        /// <summary>
        /// Gets or sets whether to extract the documents configurations or not
        /// </summary>
        public bool ExtractDisplayConfigurations { get; set; }
    }
}
