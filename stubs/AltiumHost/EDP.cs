// Plain stand-in of the host SDK for running the add-in here (namespace EDP: design data model - projects, documents,
// components, parameters, variants, database libraries); not the real host. It only holds what a host program or test puts into it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EDP
{
    public enum TParameterKind { eParameterKind_String, eParameterKind_Boolean, eParameterKind_Float, eParameterKind_Integer }
    public enum TComponentKind { eComponentKind_Standard, eComponentKind_Mechanical, eComponentKind_Graphical, eComponentKind_NetTie_BOM, eComponentKind_NetTie_NoBOM, eComponentKind_Standard_NoBOM, eComponentKind_Jumper }
    // The add-in spells "not fitted" two ways; both name the same kind. eVariation_Fitted: only parameters are varied.
    public enum TVariationKind { eVariation_Fitted, eVariation_NotFitted, eVariationKind_NotFitted = eVariation_NotFitted, ePartVariation }
    // eLibIdentifierKind_Library: a file library (SchLib, IntLib, DbLib); the two vault spellings name the same kind.
    public enum TLibIdentifierKind { eLibIdentifierKind_Library, eLibIdentifierKindVaultItemGuid, eLibIdentifierKind_Vault = eLibIdentifierKindVaultItemGuid }
    public enum TPaintColorMode { epcmFullColor }
    public enum TPaintScaleMode { epsmPrint }

    public interface IDMObject
    {
        int DM_ParameterCount();
        IParameter DM_Parameters(int index);
    }

    public interface IParameter
    {
        string DM_Name();
        string DM_Value();
        string DM_UniqueId();
        TParameterKind DM_Kind();
        void DM_SetValue(string value);
    }

    public interface IDocument : IDMObject
    {
        string DM_DocumentKind();
        string DM_FileName();
        string DM_FullPath();
        string DM_DocumentID();
        bool DM_Compile();
        int DM_ComponentCount();
        IComponent DM_Components(int index);
        int DM_PhysicalDocumentCount();
        IDocument DM_PhysicalDocument(int index);
        int DM_IndentLevel();
        int DM_ChildDocumentCount();
        IDocument DM_ChildDocuments(int index);
        void DM_LoadDocument();
        DXP.IServerDocument DM_ServerDocument();
    }

    public interface IProject : IDMObject
    {
        bool DM_NeedsCompile();
        bool DM_Compile();
        string DM_ProjectFileName();
        string DM_ProjectFullPath();
        int DM_PhysicalDocumentCount();
        IDocument DM_PhysicalDocuments(int index);
        int DM_LogicalDocumentCount();
        IDocument DM_LogicalDocuments(int index);
        IProjectVariant DM_CurrentProjectVariant();
        IDocument DM_TopLevelPhysicalDocument();
        IDMObject DM_Outputers(string name);
        DXP.IServerDocument DM_ServerDocument();
    }

    public interface IProjectVariant : IDMObject
    {
        string DM_Description();
        void DM_AddParameter(string name, string value);
        IComponentVariation DM_FindComponentVariationByDesignator(string designator);
    }

    public interface IComponentVariation
    {
        TVariationKind DM_VariationKind();
        ParameterVariation DM_FindParameterVariation(string name);
    }

    public interface IComponent : IDMObject
    {
        TComponentKind DM_ComponentKind();
        string DM_UniqueId();
        string DM_UniqueIdName();
        string DM_PhysicalDesignator();
        string DM_LogicalDesignator();
        string DM_LibraryReference();
        string DM_SourceLibraryName();
        string DM_Description();
        string DM_Comment();
        string DM_Footprint();
        IDocument DM_OwnerDocument();
        string DM_OwnerDocumentFullPath();
        int DM_ImplementationCount();
        IComponentImplementation DM_Implementations(int index);
    }

    public interface IComponentImplementation
    {
        void DM_DatafileFullPath(int index, string modelName, string modelType, ref string fullPath);
    }

    // The receiver GetAllComponentKeys fills with the key of each record.
    public interface IStringList { void Add(string value); }

    public interface IDatabaseLibDocument
    {
        string GetConnectionString();
        int GetTableCount();
        string GetTableNameAt(int tableIndex);
        int GetTableIndex(string tableName);
        bool TableEnabled(int tableIndex);
        int GetFieldCount(int tableIndex);
        string GetFieldNameAt(int tableIndex, int fieldIndex);
        bool IsParameterDatabaseKey(int tableIndex, string parameterName);
        void GetAllComponentKeys(int tableIndex, IStringList keys);
        string GetParametersForComponent(int tableIndex, string key);
    }

    public class DmObject : IDMObject
    {
        public List<IParameter> Parameters { get; } = new List<IParameter>();
        public int DM_ParameterCount() => Parameters.Count;
        public IParameter DM_Parameters(int index) => Parameters[index];
        public Parameter AddParameter(string name, string value, TParameterKind kind = TParameterKind.eParameterKind_String)
        {
            var parameter = new Parameter(name, value, kind);
            Parameters.Add(parameter);
            return parameter;
        }
    }

    public class Parameter : IParameter
    {
        public Parameter(string name, string value, TParameterKind kind = TParameterKind.eParameterKind_String) { Name = name; Value = value; Kind = kind; }
        public string Name { get; set; }
        public string Value { get; set; }
        public TParameterKind Kind { get; set; }
        public string UniqueId { get; set; }
        public string DM_Name() => Name;
        public string DM_Value() => Value;
        public string DM_UniqueId() => UniqueId ?? Name;
        public TParameterKind DM_Kind() => Kind;
        public void DM_SetValue(string value) => Value = value;
    }

    public class Document : DmObject, IDocument
    {
        public Document(string fullPath, string kind) { FullPath = fullPath; Kind = kind; ServerDocument = new DXP.ServerDocument(kind); }
        public string FullPath { get; }
        public string Kind { get; }
        public string FileName => FullPath.Substring(FullPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        public string DocumentId { get; set; }
        public int IndentLevel { get; set; } = 1;
        public bool CompileResult { get; set; } = true;
        public int CompileCount { get; private set; }
        public int LoadCount { get; private set; }
        public Project Project { get; internal set; }
        public DXP.ServerDocument ServerDocument { get; }
        public List<IComponent> Components { get; } = new List<IComponent>();
        public List<IDocument> PhysicalDocuments { get; } = new List<IDocument>();
        public List<IDocument> ChildDocuments { get; } = new List<IDocument>();
        public Component AddComponent(Component component) { component.OwnerDocument = this; Components.Add(component); return component; }
        // A sub-sheet sits one indent level below its parent.
        public Document AddChild(Document child) { child.IndentLevel = IndentLevel + 1; ChildDocuments.Add(child); return child; }

        public string DM_DocumentKind() => Kind;
        public string DM_FileName() => FileName;
        public string DM_FullPath() => FullPath;
        public string DM_DocumentID() => DocumentId ?? FileName;
        public bool DM_Compile() { CompileCount++; return CompileResult; }
        public int DM_ComponentCount() => Components.Count;
        public IComponent DM_Components(int index) => Components[index];
        public int DM_PhysicalDocumentCount() => PhysicalDocuments.Count;
        public IDocument DM_PhysicalDocument(int index) => PhysicalDocuments[index];
        public int DM_IndentLevel() => IndentLevel;
        public int DM_ChildDocumentCount() => ChildDocuments.Count;
        public IDocument DM_ChildDocuments(int index) => ChildDocuments[index];
        // Reloading opens the document's schematic in the schematic server, when there is one.
        public void DM_LoadDocument() { LoadCount++; SCH.GlobalVars.SchServer?.LoadSchDocumentByPath(FullPath); }
        public DXP.IServerDocument DM_ServerDocument() => ServerDocument;
    }

    public class Project : DmObject, IProject
    {
        public Project(string fullPath) { FullPath = fullPath; ServerDocument = new DXP.ServerDocument("PROJECT"); }
        public string FullPath { get; }
        public string FileName => FullPath.Substring(FullPath.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        public bool NeedsCompile { get; set; } = true;
        public int CompileCount { get; private set; }
        public DXP.ServerDocument ServerDocument { get; }
        public List<IDocument> PhysicalDocuments { get; } = new List<IDocument>();
        public List<IDocument> LogicalDocuments { get; } = new List<IDocument>();
        public List<ProjectVariant> Variants { get; } = new List<ProjectVariant>();
        public ProjectVariant CurrentVariant { get; set; }
        public IDocument TopLevelDocument { get; set; }
        public Dictionary<string, DmObject> Outputers { get; } = new Dictionary<string, DmObject>(StringComparer.OrdinalIgnoreCase);
        public Document AddDocument(Document document) { document.Project = this; PhysicalDocuments.Add(document); LogicalDocuments.Add(document); return document; }
        public ProjectVariant AddVariant(string description, bool makeCurrent = true)
        {
            var variant = new ProjectVariant(description);
            Variants.Add(variant);
            if (makeCurrent) CurrentVariant = variant;
            return variant;
        }
        public DmObject AddOutputer(string name) => Outputers[name] = new DmObject();

        public bool DM_NeedsCompile() => NeedsCompile;
        public bool DM_Compile() { CompileCount++; NeedsCompile = false; return true; }
        public string DM_ProjectFileName() => FileName;
        public string DM_ProjectFullPath() => FullPath;
        public int DM_PhysicalDocumentCount() => PhysicalDocuments.Count;
        public IDocument DM_PhysicalDocuments(int index) => PhysicalDocuments[index];
        public int DM_LogicalDocumentCount() => LogicalDocuments.Count;
        public IDocument DM_LogicalDocuments(int index) => LogicalDocuments[index];
        public IProjectVariant DM_CurrentProjectVariant() => CurrentVariant;
        public IDocument DM_TopLevelPhysicalDocument() => TopLevelDocument ?? PhysicalDocuments.OrderBy(d => d.DM_IndentLevel()).FirstOrDefault();
        public IDMObject DM_Outputers(string name) => name != null && Outputers.TryGetValue(name, out var o) ? o : null;
        public DXP.IServerDocument DM_ServerDocument() => ServerDocument;
    }

    public class ProjectVariant : DmObject, IProjectVariant
    {
        public ProjectVariant(string description) { Description = description; }
        public string Description { get; set; }
        public Dictionary<string, ComponentVariation> Variations { get; } = new Dictionary<string, ComponentVariation>(StringComparer.OrdinalIgnoreCase);
        public ComponentVariation AddVariation(string designator, TVariationKind kind) => Variations[designator] = new ComponentVariation(kind);
        public string DM_Description() => Description;
        public void DM_AddParameter(string name, string value) => AddParameter(name, value);
        public IComponentVariation DM_FindComponentVariationByDesignator(string designator) =>
            designator != null && Variations.TryGetValue(designator, out var v) ? v : null;
    }

    public class ComponentVariation : IComponentVariation
    {
        public ComponentVariation(TVariationKind kind) { Kind = kind; }
        public TVariationKind Kind { get; set; }
        public Dictionary<string, string> VariedParameters { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public ComponentVariation VaryParameter(string name, string value) { VariedParameters[name] = value; return this; }
        public TVariationKind DM_VariationKind() => Kind;
        public ParameterVariation DM_FindParameterVariation(string name) =>
            name != null && VariedParameters.TryGetValue(name, out var v) ? new ParameterVariation(name, v) : null;
    }

    public class ParameterVariation
    {
        public ParameterVariation(string name, string variedValue) { Name = name; VariedValue = variedValue; }
        public string Name { get; }
        public string VariedValue { get; }
        public string DM_VariedValue() => VariedValue;
    }

    public class Component : DmObject, IComponent
    {
        public Component(string designator, string libraryReference, string sourceLibraryName = null)
        {
            PhysicalDesignator = LogicalDesignator = UniqueId = designator;
            LibraryReference = libraryReference;
            SourceLibraryName = sourceLibraryName;
        }
        // A design component placed from a schematic component: same unique id, library reference, library and parameters.
        public static Component FromSch(SCH.ISch_Component sch, string designator)
        {
            var component = new Component(designator, sch.GetState_LibReference(), sch.GetState_SourceLibraryName()) { UniqueIdName = sch.GetState_UniqueId() };
            foreach (var p in ((SCH.SchContainer)sch).Parameters) component.AddParameter(p.GetState_Name(), p.GetState_CalculatedValueString());
            return component;
        }
        public TComponentKind Kind { get; set; }
        public string UniqueId { get; set; }
        public string UniqueIdName { get => uniqueIdName ?? UniqueId; set => uniqueIdName = value; }
        private string uniqueIdName;
        public string PhysicalDesignator { get; set; }
        public string LogicalDesignator { get; set; }
        public string LibraryReference { get; set; }
        public string SourceLibraryName { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public string Footprint { get; set; }
        public IDocument OwnerDocument { get; set; }
        public List<IComponentImplementation> Implementations { get; } = new List<IComponentImplementation>();

        public TComponentKind DM_ComponentKind() => Kind;
        public string DM_UniqueId() => UniqueId;
        public string DM_UniqueIdName() => UniqueIdName;
        public string DM_PhysicalDesignator() => PhysicalDesignator;
        public string DM_LogicalDesignator() => LogicalDesignator;
        public string DM_LibraryReference() => LibraryReference;
        public string DM_SourceLibraryName() => SourceLibraryName;
        public string DM_Description() => Description;
        public string DM_Comment() => Comment;
        public string DM_Footprint() => Footprint;
        public IDocument DM_OwnerDocument() => OwnerDocument;
        public string DM_OwnerDocumentFullPath() => OwnerDocument?.DM_FullPath();
        public int DM_ImplementationCount() => Implementations.Count;
        public IComponentImplementation DM_Implementations(int index) => Implementations[index];
    }

    public class ComponentImplementation : IComponentImplementation
    {
        public ComponentImplementation(string modelName, string modelType, string datafileFullPath) { ModelName = modelName; ModelType = modelType; DatafileFullPath = datafileFullPath; }
        public string ModelName { get; set; }
        public string ModelType { get; set; }
        public string DatafileFullPath { get; set; }
        public void DM_DatafileFullPath(int index, string modelName, string modelType, ref string fullPath)
        {
            if (index == 0 && string.Equals(modelName, ModelName, StringComparison.OrdinalIgnoreCase) && string.Equals(modelType, ModelType, StringComparison.OrdinalIgnoreCase))
                fullPath = DatafileFullPath;
        }
    }

    public class DatabaseLibDocument : IDatabaseLibDocument
    {
        public DatabaseLibDocument(string connectionString) { ConnectionString = connectionString; }
        public string ConnectionString { get; set; }
        public List<DbTable> Tables { get; } = new List<DbTable>();
        public DbTable AddTable(string name, string keyField, params string[] otherFields) { var t = new DbTable(name, keyField, otherFields); Tables.Add(t); return t; }
        private DbTable Table(int i) => i >= 0 && i < Tables.Count ? Tables[i] : null;
        // The record whose key field holds the key, as field name/value pairs; null when there is none.
        public IEnumerable<KeyValuePair<string, string>> Record(int tableIndex, string key)
        {
            var t = Table(tableIndex);
            var row = t?.Rows.FirstOrDefault(r => string.Equals(r[0], key, StringComparison.OrdinalIgnoreCase));
            return row?.Select((v, i) => new KeyValuePair<string, string>(t.Fields[i], v));
        }

        public string GetConnectionString() => ConnectionString;
        public int GetTableCount() => Tables.Count;
        public string GetTableNameAt(int tableIndex) => Table(tableIndex)?.Name;
        public int GetTableIndex(string tableName) => Tables.FindIndex(t => string.Equals(t.Name, tableName, StringComparison.OrdinalIgnoreCase));
        public bool TableEnabled(int tableIndex) => Table(tableIndex)?.Enabled ?? false;
        public int GetFieldCount(int tableIndex) => Table(tableIndex)?.Fields.Count ?? 0;
        public string GetFieldNameAt(int tableIndex, int fieldIndex) => Table(tableIndex)?.Fields[fieldIndex];
        public bool IsParameterDatabaseKey(int tableIndex, string parameterName) => string.Equals(Table(tableIndex)?.KeyField, parameterName, StringComparison.OrdinalIgnoreCase);
        public void GetAllComponentKeys(int tableIndex, IStringList keys)
        {
            foreach (var row in Table(tableIndex)?.Rows ?? new List<string[]>()) keys.Add(row[0]);
        }
        // "ParameterName=<field>|ParameterValue=<value>|..." for every field of the record.
        public string GetParametersForComponent(int tableIndex, string key) =>
            string.Join("|", (Record(tableIndex, key) ?? Enumerable.Empty<KeyValuePair<string, string>>()).Select(p => "ParameterName=" + p.Key + "|ParameterValue=" + p.Value));
    }

    // A table of a database library: the key field comes first; each row holds one value per field, in field order.
    public class DbTable
    {
        public DbTable(string name, string keyField, params string[] otherFields) { Name = name; Fields = new[] { keyField }.Concat(otherFields).ToList(); }
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public List<string> Fields { get; }
        public string KeyField => Fields[0];
        public List<string[]> Rows { get; } = new List<string[]>();
        public DbTable AddRow(params string[] values) { Rows.Add(values); return this; }
    }

    // Stands for the model type manager, the model type and its editor at once.
    public class ModelTypeManager
    {
        public string ModelType { get; private set; }
        public ModelTypeManager ModelTypeFromName(string name) { ModelType = name; return this; }
        public ModelTypeManager Editor() => this;
        public void DrawModelToMetaFile(string fileName, string modelName, string libraryPath, TPaintColorMode colorMode, TPaintScaleMode scaleMode) =>
            File.WriteAllText(fileName, ModelType + " " + modelName + " " + libraryPath);
    }

    public static class Utils
    {
        public static SCH.IIntegratedLibraryManager LibraryManager { get; set; } = new SCH.IntegratedLibraryManager();
        public static DXP.VaultManager VaultManager { get; set; } = new DXP.VaultManager();
        public static SCH.IIntegratedLibraryManager LoadIntegratedLibraryManager() => LibraryManager;
        public static DXP.VaultManager GetVaultManager() => VaultManager;
        public static ModelTypeManager LoadModelTypeManager() => new ModelTypeManager();
    }

    public static class IDMObjectHelper { public static IParameter DM_Parameters(IDMObject obj, int index) => obj.DM_Parameters(index); }
    public static class IParameterHelper { public static TParameterKind DM_Kind(IParameter parameter) => parameter.DM_Kind(); }
    public static class IPartHelper { public static TComponentKind DM_ComponentKind(IComponent component) => component.DM_ComponentKind(); }
    public static class IComponentVariationHelper { public static TVariationKind DM_VariationKind(IComponentVariation variation) => variation.DM_VariationKind(); }

    public static class IProjectVariantHelper
    {
        public static IComponentVariation DM_FindComponentVariationByDesignator(IProjectVariant variant, string designator) => variant.DM_FindComponentVariationByDesignator(designator);
    }

    public static class IDocumentHelper
    {
        public static DXP.IServerDocument DM_ServerDocument(IDocument document) => document.DM_ServerDocument();
        public static IComponent DM_Components(IDocument document, int index) => document.DM_Components(index);
        public static IDocument DM_ChildDocuments(IDocument document, int index) => document.DM_ChildDocuments(index);
    }

    public static class IProjectHelper
    {
        public static IProjectVariant DM_CurrentProjectVariant(IProject project) => project.DM_CurrentProjectVariant();
        public static DXP.IServerDocument DM_ServerDocument(IProject project) => project.DM_ServerDocument();
        public static IDocument DM_TopLevelPhysicalDocument(IProject project) => project.DM_TopLevelPhysicalDocument();
        public static IDocument DM_PhysicalDocuments(IProject project, int index) => project.DM_PhysicalDocuments(index);
        public static IDocument DM_LogicalDocuments(IProject project, int index) => project.DM_LogicalDocuments(index);
        public static IDMObject DM_Outputers(IProject project, string name) => project.DM_Outputers(name);
    }
}
