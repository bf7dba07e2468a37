/*
 * Collects settings: property filters, templates, category settings, two feature switches and a
 * part-number property name. BomViewConfig reaches it through UserData.SelsaRixSettings, and its
 * unattributed names bind as written.
 */
using SelsaRix.GarmeTia.Models.PartNumberDocument;
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.SelsaRixSettings
{
    public class SelsaRixSettings
    {

        public PropertiesFilter PropFilters { get; set; }
        public Templates Templates { get; set; }
        /// <summary>
        /// Both switches read as false when absent.
        /// </summary>
        public bool UseCategories { get; set; }
        public bool SendImages { get; set; }
        public CategorySettings CatSettings{ get; set; }
        
        public string PartNumberProperty { get; set; }
    }
}
