/*
 * Holds one catalog template and one BoM template.
 */
namespace SelsaRix.GarmeTia.Models.SelsaRixSettings
{
    public class Templates
    {
        public Template CatalogTemplate { get; set; }
        public Template BomTemplate { get; set; }
    }
}
