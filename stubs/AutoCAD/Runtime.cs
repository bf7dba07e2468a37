// Plain stand-in of the AutoCAD API (Runtime, Geometry) for running the add-in here; not the real host.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public class RXObject
    {
        public static RXClass GetClass(Type type) => new RXClass(type);
    }

    public class RXClass
    {
        private readonly Type type;
        internal RXClass(Type type) { this.type = type; }
        public bool IsDerivedFrom(RXClass other) => other != null && other.type.IsAssignableFrom(type);
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Matrix3d
    {
    }
}
