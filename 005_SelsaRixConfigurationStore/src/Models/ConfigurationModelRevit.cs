/*
 * The Revit model adds category-selection settings and a category mapping made of KeyValueElement
 * entries, and sets DebugMode to 1 when constructed. ConfigurationHelper's switches have no Revit
 * case, so its names come from the type name: "Revit" for system and display name, "Revit Items"
 * as default catalog, "PN" as prefix, and no licence name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelsaRix.ConfigurationStore.Enums;
namespace SelsaRix.ConfigurationStore.Models
{
    [XmlRoot("BoMImportConfiguration", IsNullable = false)]
    [ConfigurationControlVisibility(ConfigurationControls.DefaultCatalog, true)]
    [ConfigurationControlVisibility(ConfigurationControls.GroupAllConfigurations, false)]
    [ConfigurationControlVisibility(ConfigurationControls.IncludeWeldment, false)]
    [ConfigurationControlVisibility(ConfigurationControls.PartNumberSelector, false)]
    [ConfigurationControlVisibility(ConfigurationControls.UseCategories, true)]
    [ConfigurationControlVisibility(ConfigurationControls.UseDefaultCatalogMapping, true)]
    [ConfigurationControlVisibility(ConfigurationControls.ViewsGeneration, true)]
    [ConfigurationControlVisibility(ConfigurationControls.Viewer3D, false)]
    [ConfigurationControlVisibility(ConfigurationControls.CloudConfiguration, true)]
    [ConfigurationControlVisibility(ConfigurationControls.SendDrawingToCloud, true)]
    [ConfigurationControlVisibility(ConfigurationControls.IncluceImportExportButtons, false)]
   
    public class ConfigurationModelRevit : ConfigurationModel
    {
         /// <summary>
         /// XmlSerializer also calls this constructor, so a deserialized temporary model starts
         /// with DebugMode 1 unless the file holds another value.
         /// </summary>
         public ConfigurationModelRevit()
        {
            DebugMode = 1;
        }

        public int QuantityOfItems { get; set; }

        public string SelectedCategory { get; set; } = String.Empty;

        /// <summary>
        /// These lists start empty rather than null, so items can be added without a null check.
        /// </summary>
        public List<string> LastSelectedCategories { get; set; } = new List<string>();

        public int QuantityOfTopProperties { get; set; } = 5;

        public bool MultipleCategoriesRule { get; set; }
        
        public List<KeyValueElement> RevitCategoryMapping { get; set; } = new List<KeyValueElement>();

        public bool WebPaneMode { get; set; }
    }

    [Serializable]
    public class KeyValueElement
    {
        public string Key { get; set; }

        /// <summary>
        /// Not initialized, so it stays null until assigned.
        /// </summary>
        public List<List<string>> Value { get; set; }
    }
}
