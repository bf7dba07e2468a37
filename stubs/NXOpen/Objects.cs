// Plain stand-in of NXOpen objects (tags, attributes, parts, bodies, assemblies, drawing sheets) for running the add-in here; not the real host.
// A host builds parts with new Part(path), adds bodies (AddBody), sheets (DrawingSheets.Add) and components
// (ComponentAssembly.RootComponent = new Component(part); root.AddChild(child)).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NXOpen
{
    public enum Tag : uint { Null = 0 }

    public class NXException : System.Exception
    {
        public NXException(string message) : base(message) { }
    }

    public abstract class TaggedObject
    {
        private static uint lastTag;
        internal static readonly Dictionary<Tag, TaggedObject> Registry = new Dictionary<Tag, TaggedObject>();

        protected TaggedObject()
        {
            lock (Registry)
            {
                Tag = (Tag)(++lastTag);
                Registry[Tag] = this;
            }
        }

        public Tag Tag { get; }
    }

    public class Update
    {
        public enum Option { Now }
    }

    public class NXObject : TaggedObject
    {
        public enum AttributeType { Invalid, Boolean, Integer, Real, String }

        public struct AttributeInformation
        {
            public string Title;
            public string StringValue;
            public int IntegerValue;
            public double RealValue;
            public AttributeType Type;
        }

        private readonly List<AttributeInformation> attributes = new List<AttributeInformation>();

        public NXObject(string name) { Name = name; }

        public string Name { get; set; }

        public AttributeInformation[] GetUserAttributes() => attributes.ToArray();

        public void SetUserAttribute(AttributeInformation info, Update.Option option)
        {
            int i = attributes.FindIndex(a => string.Equals(a.Title, info.Title, StringComparison.OrdinalIgnoreCase));
            if (i >= 0) attributes[i] = info; else attributes.Add(info);
        }
    }

    public class BasePart : NXObject
    {
        public BasePart(string fullPath) : base(Path.GetFileNameWithoutExtension(fullPath)) { FullPath = fullPath; }

        public string FullPath { get; }
    }

    public class Part : BasePart
    {
        private int previewWidth, previewHeight;
        private int[] previewPixels;
        internal readonly List<Body> Bodies = new List<Body>();

        public Part(string fullPath) : base(fullPath)
        {
            ComponentAssembly = new Assemblies.ComponentAssembly();
            DrawingSheets = new Drawings.DrawingSheetCollection();
            Drafting = new Drafting();
            PlotManager = new PlotManager(this);
        }

        public Assemblies.ComponentAssembly ComponentAssembly { get; }
        public Drawings.DrawingSheetCollection DrawingSheets { get; }
        public Drafting Drafting { get; }
        public PlotManager PlotManager { get; }

        public Body AddBody(string name)
        {
            var body = new Body(name);
            Bodies.Add(body);
            return body;
        }

        public void SetPreviewImage(int width, int height, int[] pixels)
        {
            previewWidth = width;
            previewHeight = height;
            previewPixels = pixels;
        }

        public void GetPreviewImage(out int width, out int height, out int[] pixels)
        {
            width = previewWidth;
            height = previewHeight;
            pixels = previewPixels;
        }

        public void SaveAs(string newFileName)
        {
            var lines = new List<string> { "Plain stand-in save of part " + FullPath, "in drafting: " + Drafting.InDrafting };
            lines.AddRange(DrawingSheets.ToArray().Select(s => "sheet: " + s.Name));
            lines.AddRange(GetUserAttributes().Select(a => "attribute: " + a.Title + " = " + a.StringValue));
            File.WriteAllLines(newFileName, lines);
        }
    }

    public class Body : NXObject
    {
        public Body(string name) : base(name) { }
    }

    public class Drafting
    {
        public bool InDrafting { get; private set; }
        public void EnterDraftingApplication() { InDrafting = true; }
        public void ExitDraftingApplication() { InDrafting = false; }
    }
}

namespace NXOpen.Assemblies
{
    public class ComponentAssembly
    {
        public Component RootComponent { get; set; }
    }

    public class Component : NXObject
    {
        private readonly List<Component> children = new List<Component>();

        public Component(BasePart prototype) : base(prototype?.Name) { Prototype = prototype; }

        public BasePart Prototype { get; }
        public bool IsSuppressed { get; set; }

        public Component[] GetChildren() => children.ToArray();

        public Component AddChild(BasePart prototype)
        {
            var child = new Component(prototype);
            children.Add(child);
            return child;
        }
    }
}

namespace NXOpen.Drawings
{
    public class DrawingSheet : NXObject
    {
        public DrawingSheet(string name) : base(name) { }
    }

    public class DrawingSheetCollection
    {
        private readonly List<DrawingSheet> sheets = new List<DrawingSheet>();

        public DrawingSheet Add(string name)
        {
            var sheet = new DrawingSheet(name);
            sheets.Add(sheet);
            return sheet;
        }

        public DrawingSheet[] ToArray() => sheets.ToArray();
    }
}
