/*
 * Pairs a category property name with the list of categories.
 */
using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models.SelsaRixSettings
{
    public class CategorySettings
    {
        public string CategoryProperty { get; set; }
        public List<Category> Categories { get; set; }
    }
}
