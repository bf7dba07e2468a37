/*
 * A serializable template made of a source product, a list of property names and a list of
 * keywords, where each keyword maps one key to several values.
 */
using System;
using System.Collections.Generic;

namespace SelsaRix.ConfigurationStore.Models
{
    [Serializable]
    public class SemanticTemplate
    {
        public string SourceProduct { get; set; }

        public List<String> Properties { get; set; }

        public List<KeyWord> KeyWords { get; set; }

        /// <summary>
        /// Fills the argument with new list copies, so adding or removing items there leaves this
        /// template's lists unchanged. The KeyWord objects themselves are still shared, and a null
        /// list makes the List constructor throw.
        /// </summary>
        public void SetInformation(SemanticTemplate cadTemplate)
        {
            cadTemplate.SourceProduct = this.SourceProduct;
            cadTemplate.Properties = new List<string>(this.Properties);
            cadTemplate.KeyWords = new List<KeyWord>(this.KeyWords);
        }
    }

    [Serializable]
    public class KeyWord
    {
        public String Key { get; set; }
        public List<String> Values { get; set; }
    }
}
