/*
 * Holds a category name together with the id and name of its catalog.
 */
namespace SelsaRix.GarmeTia.Models.SelsaRixSettings
{
    public class Category
    {
        public string CatName { get; set; }
        public string CatalogId { get; set; }
        public string CatalogName { get; set; }
    }
}
