using System;
using System.Collections.Generic;

namespace SelsaRix.Serializer.Model
{
    /// <summary>
    /// A CAD property: Id is the property's key in the CAD program, Name the title shown to users.
    /// </summary>
    public class CADProperty
    {
        public CADProperty(string name, string title, object value, CADPropertyType type = CADPropertyType.Default)
        {
            Id = name;
            Name = title;
            Value = value;
            Type = type;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public object Value { get; set; }
        public CADPropertyType Type { get; set; }
    }

    /// <summary>
    /// The name of the member is sent as the property type, so @string goes out as "string".
    /// </summary>
    public enum CADPropertyType
    {
        Default,
        Unspecified,
        @string,
        String,
        Text,
        Number,
        Numeric,
        Boolean,
        YesNo
    }

    /// <summary>
    /// Properties are equal when their names are.
    /// </summary>
    public class CadPropertyComparer : IEqualityComparer<CADProperty>
    {
        public bool Equals(CADProperty x, CADProperty y) => string.Equals(x?.Name, y?.Name);

        public int GetHashCode(CADProperty obj) => obj?.Name?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// Entities are equal when their source ids are, ignoring case.
    /// </summary>
    public class CADEntityComparer : IEqualityComparer<ICADEntity>
    {
        public bool Equals(ICADEntity x, ICADEntity y) => string.Equals(x?.SourceId, y?.SourceId, StringComparison.OrdinalIgnoreCase);

        public int GetHashCode(ICADEntity obj) => obj?.SourceId?.ToLowerInvariant().GetHashCode() ?? 0;
    }

    /// <summary>
    /// Orders strings with their digit runs compared as numbers, so "R2" comes before "R10".
    /// </summary>
    public class NaturalStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null || y == null)
                return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    var a = x.Substring(si, i - si).TrimStart('0');
                    var b = y.Substring(sj, j - sj).TrimStart('0');
                    int result = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
                    if (result != 0)
                        return result;
                }
                else
                {
                    int result = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (result != 0)
                        return result;
                    i++;
                    j++;
                }
            }
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
