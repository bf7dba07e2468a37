// Plain stand-in of the host SDK for running the add-in here (namespace SCH: schematic server, sheets, schematic libraries,
// schematic components and parameters, integrated library manager); not the real host. It only holds what a host program
// or test puts into it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCH
{
    public enum TObjectId { eSchComponent, eParameter }
    public enum TObjectCreationMode { eCreate_Default }
    // eIterateAllLevels (the default) also visits the objects inside components.
    public enum TIterationDepth { eIterateAllLevels, eIterateFirstLevel }
    public enum TParameterType { eTextParameter, eParameterType_String = eTextParameter, eParameterType_Boolean, eParameterType_Float, eParameterType_Integer }
    public enum TParameter_ReadOnlyState { eParameterReadOnlyState_None }
    public enum TLibraryType { eLibrary_SchLib, eLibrary_IntLib, eLibrary_DbLib }

    public class TObjectSet
    {
        public TObjectSet(params TObjectId[] objectIds) { ObjectIds = objectIds; }
        public TObjectId[] ObjectIds { get; }
    }

    public static class GlobalVars
    {
        public static ISch_ServerInterface SchServer { get; set; }
    }

    public interface ISch_BasicContainer
    {
        ISch_Iterator SchIterator_Create();
        void SchIterator_Destroy(ref ISch_Iterator iterator);
    }

    public interface ISch_Iterator
    {
        void AddFilter_ObjectSet(TObjectSet objectSet);
        void SetState_IterationDepth(TIterationDepth IterationDepth);
        object FirstSchObject();
        object NextSchObject();
    }

    public interface ISch_Document : ISch_BasicContainer
    {
        ISch_Parameter GetState_SchParameterByName(string name);
        void AddSchObject(object schObject);
        void GraphicallyInvalidate();
    }

    public interface ISch_Sheet : ISch_Document { }

    public interface ISch_Lib : ISch_Document
    {
        ISch_Component GetState_SchComponentByLibRef(string libReference);
    }

    public interface ISch_Component : ISch_BasicContainer
    {
        string GetState_DesignItemId();
        void SetState_DesignItemId(string designItemId);
        EDP.TLibIdentifierKind GetState_LibIdentifierKind();
        string GetState_LibraryIdentifier();
        string GetState_VaultGUID();
        string GetState_ItemGUID();
        string GetState_RevisionGUID();
        string GetState_SourceLibraryName();
        string GetState_UniqueId();
        string GetState_LibReference();
        ISch_Parameter GetState_SchParameterByName(string name);
        ISch_Parameter AddSchParameter();
    }

    public interface ISch_Parameter
    {
        string GetState_Name();
        string GetState_CalculatedValueString();
        TParameterType GetState_ParamType();
        void SetState_Name(string name);
        void SetState_Text(string text);
        void SetState_IsHidden(bool isHidden);
        void SetState_ParamType(TParameterType paramType);
        void SetState_Disabled(bool disabled);
        void SetState_ReadOnlyState(TParameter_ReadOnlyState readOnlyState);
    }

    public interface ISch_ServerInterface
    {
        ISch_Document GetSchDocumentByPath(string path);
        ISch_Document LoadSchDocumentByPath(string path);
        object SchObjectFactory(TObjectId objectId, TObjectCreationMode creationMode);
        ISch_Component LoadComponentFromDatabaseLibrary(string dbLibPath, string tableName, string designItemId);
        ISch_Component LoadComponentFromLibrary(string designItemId, string libraryPath);
    }

    public interface IIntegratedLibraryManager
    {
        int InstalledLibraryCount();
        string InstalledLibraryPath(int index);
        void InstallLibrary(string path);
        void UninstallLibrary(string path);
        int GetComponentCount(string libraryPath);
        string GetComponentName(string libraryPath, int componentIndex);
        int GetParameterCount(string libraryPath, int componentIndex);
        string GetParameterName(string libraryPath, int componentIndex, int parameterIndex);
        string GetParameterValue(string libraryPath, int componentIndex, int parameterIndex);
        int AvailableLibraryCount();
        TLibraryType AvailableLibraryType(int index);
        string AvailableLibraryPath(int index);
        bool FindLibraryInformation(EDP.TLibIdentifierKind kind, string libraryIdentifier, string designItemId, out string libraryPath, out string tableName);
        EDP.IDatabaseLibDocument GetAvailableDBLibDocAtPath(string path);
    }

    // Holds schematic objects in order: parameters and, in documents, components.
    public class SchContainer : ISch_BasicContainer
    {
        public List<object> Objects { get; } = new List<object>();
        public List<ISch_Parameter> Parameters => Objects.OfType<ISch_Parameter>().ToList();
        public SchParameter AddParameter(string name, string text) { var p = new SchParameter(name, text); Objects.Add(p); return p; }
        public ISch_Parameter GetState_SchParameterByName(string name) => Parameters.FirstOrDefault(p => string.Equals(p.GetState_Name(), name, StringComparison.OrdinalIgnoreCase));
        public ISch_Iterator SchIterator_Create() => new SchIterator(this);
        public void SchIterator_Destroy(ref ISch_Iterator iterator) => iterator = null;
    }

    public class SchIterator : ISch_Iterator
    {
        private readonly SchContainer owner;
        private TObjectSet filter;
        private TIterationDepth depth;
        private List<object> objects;
        private int next;
        public SchIterator(SchContainer owner) { this.owner = owner; }
        public void AddFilter_ObjectSet(TObjectSet objectSet) => filter = objectSet;
        public void SetState_IterationDepth(TIterationDepth IterationDepth) => depth = IterationDepth;
        public object FirstSchObject() { objects = Walk(owner).Where(Matches).ToList(); next = 0; return NextSchObject(); }
        public object NextSchObject() => objects != null && next < objects.Count ? objects[next++] : null;
        private bool Matches(object o) => filter == null || filter.ObjectIds.Contains(o is ISch_Component ? TObjectId.eSchComponent : TObjectId.eParameter);
        private IEnumerable<object> Walk(SchContainer container)
        {
            foreach (var o in container.Objects)
            {
                yield return o;
                if (depth == TIterationDepth.eIterateAllLevels && o is SchContainer inner)
                    foreach (var x in Walk(inner)) yield return x;
            }
        }
    }

    public class SchDocument : SchContainer, ISch_Document
    {
        public SchDocument(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
        public int InvalidateCount { get; private set; }
        public List<ISch_Component> Components => Objects.OfType<ISch_Component>().ToList();
        public SchComponent AddComponent(SchComponent component) { Objects.Add(component); return component; }
        public void AddSchObject(object schObject) => Objects.Add(schObject);
        public void GraphicallyInvalidate() => InvalidateCount++;
    }

    public class SchSheet : SchDocument, ISch_Sheet
    {
        public SchSheet(string fullPath) : base(fullPath) { }
    }

    public class SchLib : SchDocument, ISch_Lib
    {
        public SchLib(string fullPath) : base(fullPath) { }
        public ISch_Component GetState_SchComponentByLibRef(string libReference) =>
            Components.FirstOrDefault(c => string.Equals(c.GetState_LibReference(), libReference, StringComparison.OrdinalIgnoreCase));
    }

    public class SchComponent : SchContainer, ISch_Component
    {
        // The design item id defaults to the library reference, the library identifier to the source library name.
        public SchComponent(string libReference = null, string sourceLibraryName = null, string uniqueId = null)
        {
            LibReference = DesignItemId = libReference;
            SourceLibraryName = LibraryIdentifier = sourceLibraryName;
            UniqueId = uniqueId;
        }
        public string LibReference { get; set; }
        public string DesignItemId { get; set; }
        public string SourceLibraryName { get; set; }
        public string LibraryIdentifier { get; set; }
        public EDP.TLibIdentifierKind LibIdentifierKind { get; set; }
        public string UniqueId { get; set; }
        public string VaultGUID { get; set; }
        public string ItemGUID { get; set; }
        public string RevisionGUID { get; set; }

        public string GetState_DesignItemId() => DesignItemId;
        public void SetState_DesignItemId(string designItemId) => DesignItemId = designItemId;
        public EDP.TLibIdentifierKind GetState_LibIdentifierKind() => LibIdentifierKind;
        public string GetState_LibraryIdentifier() => LibraryIdentifier;
        public string GetState_VaultGUID() => VaultGUID;
        public string GetState_ItemGUID() => ItemGUID;
        public string GetState_RevisionGUID() => RevisionGUID;
        public string GetState_SourceLibraryName() => SourceLibraryName;
        public string GetState_UniqueId() => UniqueId;
        public string GetState_LibReference() => LibReference;
        public ISch_Parameter AddSchParameter() => AddParameter(null, null);
    }

    public class SchParameter : ISch_Parameter
    {
        public SchParameter(string name = null, string text = null) { Name = name; Text = text; }
        public string Name { get; set; }
        public string Text { get; set; }
        public bool IsHidden { get; set; }
        public bool Disabled { get; set; }
        public TParameterType ParamType { get; set; }
        public TParameter_ReadOnlyState ReadOnlyState { get; set; }

        public string GetState_Name() => Name;
        public string GetState_CalculatedValueString() => Text;
        public TParameterType GetState_ParamType() => ParamType;
        public void SetState_Name(string name) => Name = name;
        public void SetState_Text(string text) => Text = text;
        public void SetState_IsHidden(bool isHidden) => IsHidden = isHidden;
        public void SetState_ParamType(TParameterType paramType) => ParamType = paramType;
        public void SetState_Disabled(bool disabled) => Disabled = disabled;
        public void SetState_ReadOnlyState(TParameter_ReadOnlyState readOnlyState) => ReadOnlyState = readOnlyState;
    }

    // Files holds the schematic documents "on disk"; Get returns only opened ones, Load opens one.
    public class SchematicServer : ISch_ServerInterface
    {
        public Dictionary<string, SchDocument> Files { get; } = new Dictionary<string, SchDocument>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Opened { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public T AddDocument<T>(T document, bool open = false) where T : SchDocument
        {
            Files[document.FullPath] = document;
            if (open) Opened.Add(document.FullPath);
            return document;
        }

        public ISch_Document GetSchDocumentByPath(string path) => path != null && Opened.Contains(path) && Files.TryGetValue(path, out var d) ? d : null;
        public ISch_Document LoadSchDocumentByPath(string path)
        {
            if (path == null || !Files.TryGetValue(path, out var d)) return null;
            Opened.Add(path);
            return d;
        }
        public object SchObjectFactory(TObjectId objectId, TObjectCreationMode creationMode) =>
            objectId == TObjectId.eSchComponent ? new SchComponent() : (object)new SchParameter();
        public ISch_Component LoadComponentFromLibrary(string designItemId, string libraryPath) =>
            (LoadSchDocumentByPath(libraryPath) as ISch_Lib)?.GetState_SchComponentByLibRef(designItemId);
        // A component made from the record of an installed database library: one parameter per field.
        public ISch_Component LoadComponentFromDatabaseLibrary(string dbLibPath, string tableName, string designItemId)
        {
            var dbLib = EDP.Utils.LibraryManager?.GetAvailableDBLibDocAtPath(dbLibPath) as EDP.DatabaseLibDocument;
            var record = dbLib?.Record(dbLib.GetTableIndex(tableName), designItemId);
            if (record == null) return null;
            var component = new SchComponent(designItemId, dbLibPath.Substring(dbLibPath.LastIndexOfAny(new[] { '\\', '/' }) + 1));
            foreach (var field in record) component.AddParameter(field.Key, field.Value);
            return component;
        }
    }

    // Libraries holds the library files the manager can install (schematic/integrated as SchLib, database as
    // DatabaseLibDocument); component and DbLib queries answer for installed ones only.
    public class IntegratedLibraryManager : IIntegratedLibraryManager
    {
        public class Library
        {
            public string Path;
            public TLibraryType Type;
            public SchLib Sch;
            public EDP.IDatabaseLibDocument Db;
        }
        public List<Library> Libraries { get; } = new List<Library>();
        public List<string> Installed { get; } = new List<string>();
        public SchLib AddLibrary(SchLib library, TLibraryType type = TLibraryType.eLibrary_SchLib, bool install = true)
        {
            Libraries.Add(new Library { Path = library.FullPath, Type = type, Sch = library });
            if (install) InstallLibrary(library.FullPath);
            return library;
        }
        public EDP.IDatabaseLibDocument AddLibrary(string path, EDP.IDatabaseLibDocument dbLib, bool install = true)
        {
            Libraries.Add(new Library { Path = path, Type = TLibraryType.eLibrary_DbLib, Db = dbLib });
            if (install) InstallLibrary(path);
            return dbLib;
        }

        private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        private List<Library> Available => Installed.Select(p => Libraries.FirstOrDefault(l => Same(l.Path, p))).Where(l => l != null).ToList();
        private Library Find(string path) => Available.FirstOrDefault(l => Same(l.Path, path));
        private ISch_Component Component(string path, int index) => Find(path)?.Sch?.Components[index];

        public int InstalledLibraryCount() => Installed.Count;
        public string InstalledLibraryPath(int index) => Installed[index];
        public void InstallLibrary(string path)
        {
            if (Libraries.Any(l => Same(l.Path, path)) && !Installed.Any(p => Same(p, path))) Installed.Add(path);
        }
        public void UninstallLibrary(string path) => Installed.RemoveAll(p => Same(p, path));
        public int GetComponentCount(string libraryPath) => Find(libraryPath)?.Sch?.Components.Count ?? 0;
        public string GetComponentName(string libraryPath, int componentIndex) => Component(libraryPath, componentIndex)?.GetState_LibReference();
        public int GetParameterCount(string libraryPath, int componentIndex) => ((SchContainer)Component(libraryPath, componentIndex))?.Parameters.Count ?? 0;
        public string GetParameterName(string libraryPath, int componentIndex, int parameterIndex) =>
            ((SchContainer)Component(libraryPath, componentIndex))?.Parameters[parameterIndex].GetState_Name();
        public string GetParameterValue(string libraryPath, int componentIndex, int parameterIndex) =>
            ((SchContainer)Component(libraryPath, componentIndex))?.Parameters[parameterIndex].GetState_CalculatedValueString();
        public int AvailableLibraryCount() => Available.Count;
        public TLibraryType AvailableLibraryType(int index) => Available[index].Type;
        public string AvailableLibraryPath(int index) => Available[index].Path;
        public EDP.IDatabaseLibDocument GetAvailableDBLibDocAtPath(string path) => Find(path)?.Db;

        // Looks through the installed libraries named by libraryIdentifier (file name or full path; any when empty),
        // database libraries first, for the item: a DbLib gives its path and the table holding the key, another library its path.
        public bool FindLibraryInformation(EDP.TLibIdentifierKind kind, string libraryIdentifier, string designItemId, out string libraryPath, out string tableName)
        {
            libraryPath = tableName = null;
            if (kind != EDP.TLibIdentifierKind.eLibIdentifierKind_Library) return false;
            var candidates = Available.Where(l => string.IsNullOrEmpty(libraryIdentifier) || Same(l.Path, libraryIdentifier)
                                                  || Same(l.Path.Substring(l.Path.LastIndexOfAny(new[] { '\\', '/' }) + 1), libraryIdentifier));
            foreach (var lib in candidates.OrderBy(l => l.Db == null))
            {
                if (lib.Db != null)
                {
                    for (var t = 0; t < lib.Db.GetTableCount(); t++)
                    {
                        var keys = new KeyList();
                        lib.Db.GetAllComponentKeys(t, keys);
                        if (keys.Contains(designItemId, StringComparer.OrdinalIgnoreCase)) { libraryPath = lib.Path; tableName = lib.Db.GetTableNameAt(t); return true; }
                    }
                }
                else if (lib.Sch.GetState_SchComponentByLibRef(designItemId) != null) { libraryPath = lib.Path; return true; }
            }
            return false;
        }

        private class KeyList : List<string>, EDP.IStringList { }
    }

    public static class ISch_ServerInterfaceHelper
    {
        public static ISch_Document GetSchDocumentByPath(ISch_ServerInterface server, string path) => server.GetSchDocumentByPath(path);
        public static ISch_Document LoadSchDocumentByPath(ISch_ServerInterface server, string path) => server.LoadSchDocumentByPath(path);
        public static ISch_Component LoadComponentFromDatabaseLibrary(ISch_ServerInterface server, string dbLibPath, string tableName, string designItemId) =>
            server.LoadComponentFromDatabaseLibrary(dbLibPath, tableName, designItemId);
        public static ISch_Component LoadComponentFromLibrary(ISch_ServerInterface server, string designItemId, string libraryPath) =>
            server.LoadComponentFromLibrary(designItemId, libraryPath);
    }

    public static class ISch_BasicContainerHelper
    {
        public static void SchIterator_Destroy(ISch_BasicContainer container, ref ISch_Iterator iterator) => container.SchIterator_Destroy(ref iterator);
    }

    public static class ISch_ParameterHelper
    {
        public static TParameterType GetState_ParamType(ISch_Parameter parameter) => parameter.GetState_ParamType();
    }

    public static class IIntegratedLibraryManagerHelper
    {
        public static EDP.IDatabaseLibDocument GetAvailableDBLibDocAtPath(IIntegratedLibraryManager manager, string path) => manager.GetAvailableDBLibDocAtPath(path);
    }
}
