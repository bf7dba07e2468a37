/*
 * Extends the shared ConfigurationModel with Altium import settings: database library tables and
 * path, library reference syncing, use of Altium's own BOM settings and board part number export.
 * The class attributes pair each configuration control with a true or false flag for this model.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelsaRix.ConfigurationStore.Models
{	
    /// <summary>
    /// Every model here uses this same XML root name, so the root element alone does not tell which
    /// concrete model type was saved.
    /// </summary>
    [XmlRootAttribute("BoMImportConfiguration", IsNullable = false)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMtype, false)]
    [ConfigurationControlVisibility(ConfigurationControls.SendImages, true)]
    [ConfigurationControlVisibility(ConfigurationControls.DefaultCatalog, true)]
    [ConfigurationControlVisibility(ConfigurationControls.IncluceImportExportButtons, true)]
    [ConfigurationControlVisibility(ConfigurationControls.GeneratePartNumberForAssyStructure, false)]
    [ConfigurationControlVisibility(ConfigurationControls.RecurseIntoAllSubAssemblies, false)]
    [ConfigurationControlVisibility(ConfigurationControls.CreateNewPartNumbers, false)]
    [ConfigurationControlVisibility(ConfigurationControls.UseCategories, true)]
    [ConfigurationControlVisibility(ConfigurationControls.BOMTemplate, true)]
    [ConfigurationControlVisibility(ConfigurationControls.CategoryAdvancedFeatures, true)]
    [ConfigurationControlVisibility(ConfigurationControls.UseAltiumBillOfMaterial, true)]
    [ConfigurationControlVisibility(ConfigurationControls.IncludeLibraryReference, true)]
    [ConfigurationControlVisibility(ConfigurationControls.ComponentParamToUseAsPN, true)]
    public class ConfigurationModelAltium : ConfigurationModel
    {
        /// <summary>
        /// Gets or sets the list of Database Library tables.
        /// </summary>
        public List<string> SelectedTables { get; set; }

        /// <summary>
        /// Gets or sets the path to the Database Library.
        /// </summary>
        public string SelectedDatabase { get; set; }

        /// <summary>
        /// Gets or sets whether to syncronize the source part from the .SchLib file.
        /// </summary>
        public bool IncludeLibRef { get; set; }

        /// <summary>
        /// Backing field so the setter can raise a change notification; starts false.
        /// </summary>
        private bool useBOMSettings = false;
        public bool UseAltiumBillOfMeterialSettings
        {
            get { return this.useBOMSettings; }
            // The notified name is a string literal, so renaming the property without updating it
            // breaks any listener bound to that name.
            set { this.useBOMSettings = value; this.NotifyPropertyChanged("UseAltiumBillOfMeterialSettings"); }
        }

        /// <summary>
        /// Plain auto-property; unlike the setting above, changing it raises no notification.
        /// </summary>
        public bool ExportBoardPartNumber { get; set; }
    }
}
