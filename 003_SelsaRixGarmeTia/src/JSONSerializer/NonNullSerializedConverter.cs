using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;
using SelsaRix.GarmeTia.JSONSerializer;

namespace SelsaRix.GarmeTia
{
    /// <summary>
    /// JavaScriptSerializer converter for the types that mark members with [NonNullSerialized]: such a
    /// member is left out of the JSON while its value is null; every other public field and property is
    /// written as usual.
    /// </summary>
    public class NonNullSerializedConverter : JavaScriptConverter
    {
        private static readonly Lazy<Type[]> supportedTypes = new Lazy<Type[]>(() =>
            typeof(NonNullSerializedAttribute).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && GetMembers(t).Any(m => m.IsDefined(typeof(NonNullSerializedAttribute), true)))
                .ToArray());

        public override IEnumerable<Type> SupportedTypes => supportedTypes.Value;

        public override IDictionary<string, object> Serialize(object obj, JavaScriptSerializer serializer)
        {
            var result = new Dictionary<string, object>();
            foreach (var member in GetMembers(obj.GetType()))
            {
                var value = member is FieldInfo field ? field.GetValue(obj) : ((PropertyInfo)member).GetValue(obj, null);
                if (value == null && member.IsDefined(typeof(NonNullSerializedAttribute), true))
                    continue;

                result[member.Name] = value;
            }

            return result;
        }

        public override object Deserialize(IDictionary<string, object> dictionary, Type type, JavaScriptSerializer serializer)
        {
            var result = Activator.CreateInstance(type);
            foreach (var member in GetMembers(type))
            {
                if (!dictionary.TryGetValue(member.Name, out var value))
                    continue;

                if (member is FieldInfo field)
                    field.SetValue(result, serializer.ConvertToType(value, field.FieldType));
                else if (((PropertyInfo)member).CanWrite)
                    ((PropertyInfo)member).SetValue(result, serializer.ConvertToType(value, ((PropertyInfo)member).PropertyType), null);
            }

            return result;
        }

        private static IEnumerable<MemberInfo> GetMembers(Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>()
                .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                .Where(m => !m.IsDefined(typeof(ScriptIgnoreAttribute), true));
        }
    }
}
