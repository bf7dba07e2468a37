// Plain stand-in of the AutoCAD API (DatabaseServices) for running the add-in here; not the real host.
// A Database holds model-space block references with attributes, an author and custom properties, and reads and
// writes them as a plain text drawing file (see DrawingFile below). Objects are changed in place: a transaction
// hands them out and keeps no copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead, ForWrite }

    public enum FileOpenMode { OpenTryForReadShare, OpenForReadAndAllShare }

    public enum DwgVersion { Current }

    public struct ObjectId
    {
        internal readonly DBObject Object;
        internal ObjectId(DBObject obj) { Object = obj; }
        public RXClass ObjectClass => RXObject.GetClass(Object.GetType());
    }

    public class DBObject
    {
        public ObjectId Id => new ObjectId(this);
        public Database Database { get; internal set; }
    }

    public class TransactionManager
    {
        private readonly Database database;
        internal TransactionManager(Database database) { this.database = database; }
        public Transaction StartTransaction() => new Transaction(database);
    }

    public class Transaction : IDisposable
    {
        private readonly Database database;
        internal Transaction(Database database) { this.database = database; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => id.Object ?? throw new ArgumentException("Null object id.", nameof(id));

        // An object added here belongs to the database and is saved with it.
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) => obj.Database = add ? database : null;

        public void Commit() { }

        public void Dispose() { }
    }

    public class BlockTable : DBObject
    {
        internal readonly Dictionary<string, ObjectId> Records = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        public ObjectId this[string key] => Records[key];
    }

    public class BlockTableRecord : DBObject, IEnumerable<ObjectId>
    {
        public static string ModelSpace => "*Model_Space";
        internal readonly List<DBObject> Entities = new List<DBObject>();
        public IEnumerator<ObjectId> GetEnumerator() => Entities.Select(e => e.Id).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BlockReference : DBObject
    {
        public BlockReference() { AttributeCollection = new AttributeCollection(this); }
        public AttributeCollection AttributeCollection { get; }
        public Matrix3d BlockTransform { get; }
    }

    public class AttributeCollection : IEnumerable<ObjectId>
    {
        private readonly BlockReference owner;
        internal readonly List<AttributeReference> Attributes = new List<AttributeReference>();
        internal AttributeCollection(BlockReference owner) { this.owner = owner; }

        public int Count => Attributes.Count;

        public ObjectId AppendAttribute(AttributeReference attributeToAdd)
        {
            Attributes.Add(attributeToAdd);
            return attributeToAdd.Id;
        }

        public IEnumerator<ObjectId> GetEnumerator() => Attributes.Select(a => a.Id).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class AttributeDefinition : DBObject
    {
        public string Tag { get; set; }
        public string TextString { get; set; }
    }

    public class AttributeReference : DBObject
    {
        public string Tag { get; set; }
        public string TextString { get; set; }

        public void SetAttributeFromBlock(AttributeDefinition attDef, Matrix3d blockTransform)
        {
            Tag = attDef.Tag;
            TextString = attDef.TextString;
        }
    }

    public class DatabaseSummaryInfo
    {
        internal readonly OrderedDictionary Properties;
        internal DatabaseSummaryInfo(string author, OrderedDictionary properties)
        {
            Author = author;
            Properties = properties;
        }

        public string Author { get; }
        public IDictionaryEnumerator CustomProperties => Properties.GetEnumerator();
    }

    public class DatabaseSummaryInfoBuilder
    {
        private readonly string author;
        public DatabaseSummaryInfoBuilder(DatabaseSummaryInfo info)
        {
            author = info.Author;
            foreach (DictionaryEntry entry in info.Properties)
            {
                CustomPropertyTable.Add(entry.Key, entry.Value);
            }
        }

        public IDictionary CustomPropertyTable { get; } = new OrderedDictionary();

        public DatabaseSummaryInfo ToDatabaseSummaryInfo()
        {
            var properties = new OrderedDictionary();
            foreach (DictionaryEntry entry in CustomPropertyTable)
            {
                properties.Add(entry.Key, entry.Value);
            }

            return new DatabaseSummaryInfo(author, properties);
        }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value)
        {
            TypeCode = typeCode;
            Value = value;
        }

        public int TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer
    {
        private readonly List<TypedValue> values = new List<TypedValue>();
        public void Add(TypedValue value) => values.Add(value);
        public TypedValue[] AsArray() => values.ToArray();
    }

    public class Database : IDisposable
    {
        private readonly BlockTable blockTable = new BlockTable();
        internal readonly BlockTableRecord ModelSpaceRecord = new BlockTableRecord();

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            blockTable.Database = this;
            ModelSpaceRecord.Database = this;
            blockTable.Records[BlockTableRecord.ModelSpace] = ModelSpaceRecord.Id;
            TransactionManager = new TransactionManager(this);
            SummaryInfo = new DatabaseSummaryInfo(null, new OrderedDictionary());
        }

        public string Filename { get; private set; } = "";
        public ObjectId BlockTableId => blockTable.Id;
        public TransactionManager TransactionManager { get; }
        public DatabaseSummaryInfo SummaryInfo { get; set; }
        public bool IsDisposed { get; private set; }

        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password)
        {
            Filename = Path.GetFullPath(fileName);
            DrawingFile.Read(this, Filename);
        }

        // The whole file is read by ReadDwgFile, so there is nothing left to load or release.
        public void CloseInput(bool closeFile) { }

        public void SaveAs(string fileName, DwgVersion version)
        {
            Filename = Path.GetFullPath(fileName);
            DrawingFile.Write(this, Filename);
        }

        public void Dispose() => IsDisposed = true;
    }

    // The drawing file: UTF-8 text, one record a line, fields separated by tabs; '#' lines and blank lines are skipped.
    //   AUTHOR<TAB>name
    //   PROPERTY<TAB>name<TAB>value                       (a summary-info custom property)
    //   BLOCK<TAB>TAG=VALUE<TAB>TAG=VALUE...              (a model-space block reference with its attributes)
    // In a field '%' is written %25, tab %09, CR %0D, LF %0A, and '=' in a tag %3D; reading decodes %XX.
    internal static class DrawingFile
    {
        internal static void Read(Database database, string fileName)
        {
            string author = null;
            var properties = new OrderedDictionary();
            database.ModelSpaceRecord.Entities.Clear();
            foreach (var line in File.ReadAllLines(fileName))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                var fields = line.Split('\t');
                switch (fields[0].Trim().ToUpperInvariant())
                {
                    case "AUTHOR":
                        author = Unescape(fields.ElementAtOrDefault(1) ?? "");
                        break;
                    case "PROPERTY":
                        properties[Unescape(fields.ElementAtOrDefault(1) ?? "")] = Unescape(fields.ElementAtOrDefault(2) ?? "");
                        break;
                    case "BLOCK":
                        var block = new BlockReference { Database = database };
                        foreach (var field in fields.Skip(1).Where(f => f.Length > 0))
                        {
                            int eq = field.IndexOf('=');
                            block.AttributeCollection.AppendAttribute(new AttributeReference
                            {
                                Database = database,
                                Tag = Unescape(eq < 0 ? field : field.Substring(0, eq)),
                                TextString = eq < 0 ? "" : Unescape(field.Substring(eq + 1))
                            });
                        }

                        database.ModelSpaceRecord.Entities.Add(block);
                        break;
                    default:
                        throw new InvalidDataException($"'{fileName}': unknown drawing record '{fields[0]}'.");
                }
            }

            database.SummaryInfo = new DatabaseSummaryInfo(author, properties);
        }

        internal static void Write(Database database, string fileName)
        {
            var lines = new List<string> { "# drawing of the plain AutoCAD stand-in: AUTHOR, PROPERTY name value, BLOCK TAG=VALUE... (tab-separated)" };
            if (database.SummaryInfo.Author != null)
            {
                lines.Add("AUTHOR\t" + Escape(database.SummaryInfo.Author));
            }

            foreach (DictionaryEntry entry in database.SummaryInfo.Properties)
            {
                lines.Add("PROPERTY\t" + Escape(entry.Key.ToString()) + "\t" + Escape(entry.Value?.ToString() ?? ""));
            }

            foreach (var block in database.ModelSpaceRecord.Entities.OfType<BlockReference>())
            {
                lines.Add(string.Join("\t", new[] { "BLOCK" }.Concat(block.AttributeCollection.Attributes
                    .Where(a => a.Database == database)
                    .Select(a => Escape(a.Tag ?? "").Replace("=", "%3D") + "=" + Escape(a.TextString ?? "")))));
            }

            File.WriteAllLines(fileName, lines);
        }

        private static string Escape(string text) => text.Replace("%", "%25").Replace("\t", "%09").Replace("\r", "%0D").Replace("\n", "%0A");

        private static string Unescape(string text) => Uri.UnescapeDataString(text);
    }
}
