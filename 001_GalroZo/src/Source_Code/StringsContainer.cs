using System.Collections.Generic;

namespace GalroZo.Source_Code
{
    /// <summary>
    /// Receives the strings a host call fills in (e.g. the component keys of a database library
    /// table) and hands them on as a plain collection.
    /// </summary>
    class StringsContainer : EDP.IStringList
    {
        private readonly List<string> strings;

        public StringsContainer()
        {
            strings = new List<string>();
        }

        public void Add(string value)
        {
            strings.Add(value);
        }

        public ICollection<string> GetNativeCollection()
        {
            return strings;
        }

        public int GetCount()
        {
            return strings.Count;
        }
    }
}
