/*
 * Mutable struct that pairs a name with a typed value.
 */
namespace SelsaRix.ConfigurationStore.Models
{
    public struct NameValuePair<TValue>
    {
        public string Name { get; set; }
        public TValue Value { get; set; }

        public NameValuePair(string name, TValue value)
        {
            Name = name;
            Value = value;
        }

        public override string ToString ()
        {
            // For example, ("Width", 5) gives Width:5, and a null value leaves the text after the
            // colon empty.
            return string.Format("{0}:{1}", Name, Value);
        }
    }
}
