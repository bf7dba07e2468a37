/*
 * Tree node for BOM items: each exposes a source id and its child items.
 */
using System.Collections.Generic;

namespace SelsaRix.Importer.Model
{
    public interface IBOMItem
    {
        string GetSourceId();
        IEnumerable<IBOMItem> GetChildItems();
    }
}
