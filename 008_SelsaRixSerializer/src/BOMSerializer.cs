using Newtonsoft.Json;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelsaRix.Serializer
{
    /// <summary>
    /// Turns the extracted CAD entities into what is sent to SelsaRix: the BoM structure of the
    /// requested type, the part catalog of every distinct item and the files to upload for each
    /// item. Entities are told apart by the context's source ids; names, documents and properties
    /// all come from the context, so every add-in shapes its own output.
    /// </summary>
    public class BOMSerializer
    {
        private readonly List<ICADEntity> _entities;
        private readonly SerializerContext _context;
        private readonly Func<IEnumerable<string>> _getCatalogIds;
        private List<string> _catalogIds;

        // The first item built for each distinct entity, holding its direct children, in the
        // order the entities were met.
        private readonly Dictionary<string, BoMDocumentItem> _documents = new Dictionary<string, BoMDocumentItem>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, ICADEntity> _distinctEntities = new Dictionary<string, ICADEntity>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<BoMDocumentItemProperty>> _properties = new Dictionary<string, List<BoMDocumentItemProperty>>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Raised before each entity is handled; a handler may throw to stop the serialization.
        /// </summary>
        public event Action OnIdle;

        /// <summary>
        /// Raised with the entity's name the first time each distinct entity is serialized.
        /// </summary>
        public event Action<string> OnStateChanged;

        /// <param name="entities">The top-level entities; each one is the root of its own BoM.</param>
        /// <param name="context">The add-in's context; its Configuration must be set.</param>
        /// <param name="getCatalogIds">Ids of the catalogs the user has, asked only when a catalog id is configured.</param>
        public BOMSerializer(List<ICADEntity> entities, SerializerContext context, Func<IEnumerable<string>> getCatalogIds)
        {
            _entities = entities ?? new List<ICADEntity>();
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _getCatalogIds = getCatalogIds;
        }

        public string SourceProductName => _context.SourceProductName;

        /// <summary>
        /// The BoM to import, or null for the catalog-only types.
        /// </summary>
        public BoMStructure BoMStructure { get; private set; }

        /// <summary>
        /// One catalog document per target catalog, each holding every distinct item once.
        /// </summary>
        public BoMStructure CatalogStructure { get; private set; }

        /// <summary>
        /// One item per distinct entity with its direct children.
        /// </summary>
        public IEnumerable<BoMDocumentItem> BoMDocuments => _documents.Values;

        /// <summary>
        /// Distinct entities by their type in lower case, e.g. "assembly" and "part".
        /// </summary>
        public Dictionary<string, int> DocumentsCountByType { get; } = new Dictionary<string, int>();

        /// <summary>
        /// The files of each item (thumbnail first, then file references), keyed by item name.
        /// </summary>
        public Dictionary<string, List<BoMReferences>> BoMReferences { get; } = new Dictionary<string, List<BoMReferences>>();

        /// <summary>
        /// Builds the BoM and catalog structures. Flat types list every leaf once with its total
        /// quantity; single-level types give one document per assembly with its direct children;
        /// catalog types give no BoM; every other type is one multi-level document per root.
        /// Purchased items are not opened, and excluded or recursive entities are skipped with
        /// their subtree and reported.
        /// </summary>
        public BoMStructure GetBoMObject(EBOMType bomType)
        {
            _documents.Clear();
            _distinctEntities.Clear();
            _properties.Clear();
            _reported.Clear();
            DocumentsCountByType.Clear();
            BoMReferences.Clear();

            var roots = new List<Tuple<ICADEntity, BoMDocumentItem>>();
            foreach (var entity in _entities.Where(e => e != null))
            {
                var root = BuildItem(entity, null, 0, 1, bomType, new HashSet<string>(StringComparer.OrdinalIgnoreCase));
                if (root != null)
                {
                    roots.Add(Tuple.Create(entity, root));
                }
            }

            BoMStructure = IsCatalogType(bomType) || roots.Count == 0 ? null : BuildBoM(roots, bomType);
            CatalogStructure = BuildCatalog(roots.Select(r => r.Item1).FirstOrDefault());

            Log.Debug("BOMSerializer.GetBoMObject(). type:'{0}'. items:'{1}'. skipped:'{2}'", bomType, _documents.Count, _reported.Count);
            return BoMStructure ?? CatalogStructure;
        }

        /// <summary>
        /// The structure as sent to ImportBOM or ImportPartCatalog, leaving out nulls; null when no
        /// document holds an item.
        /// </summary>
        public string GetJSON(BoMStructure structure)
        {
            if (structure?.inventorydocument == null || !structure.inventorydocument.Any(d => d?.items != null && d.items.Count > 0))
            {
                return null;
            }
            return JsonConvert.SerializeObject(structure, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        private static bool IsCatalogType(EBOMType bomType) =>
            bomType == EBOMType.PartCatalog || bomType == EBOMType.ItemToCatalog || bomType == EBOMType.Inventory || bomType == EBOMType.SingleItem;

        private static bool IsFlatType(EBOMType bomType) =>
            bomType == EBOMType.PartList || bomType == EBOMType.FlattenedBOM || bomType == EBOMType.Flat || bomType == EBOMType.DevicesType;

        private static bool IsSingleLevelType(EBOMType bomType) =>
            bomType == EBOMType.SingleLevelBOM || bomType == EBOMType.PartsUsedType;

        private BoMDocumentItem BuildItem(ICADEntity entity, string parentSourceId, int level, float quantity, EBOMType bomType, HashSet<string> path)
        {
            OnIdle?.Invoke();

            var sourceId = _context.GetSourceID(entity);
            if (entity.IsExcludedFromBOM)
            {
                Report(entity, sourceId, SkippedEntity.SkipReason.ExcludedFromBOM, entity.BOMExcludReason);
                return null;
            }
            if (!path.Add(sourceId))
            {
                Report(entity, sourceId, SkippedEntity.SkipReason.RecursiveReference, null);
                return null;
            }

            var item = _context.GetBoMDocumentItem(entity);
            item.itemLevel = level;
            item.quantity = quantity;
            item.properties = IsCatalogType(bomType) ? new List<BoMDocumentItemProperty>() : GetProperties(entity, sourceId, bomType);
            AddReferences(entity, sourceId, parentSourceId, item.name);

            if (!_documents.ContainsKey(sourceId))
            {
                _documents.Add(sourceId, item);
                _distinctEntities.Add(sourceId, entity);
                var type = entity.Type.ToString().ToLowerInvariant();
                DocumentsCountByType.TryGetValue(type, out var count);
                DocumentsCountByType[type] = count + 1;
                OnStateChanged?.Invoke(entity.Name);
            }

            // A single item goes alone, and a purchased assembly is bought whole, so neither is
            // opened.
            if (!entity.IsPurchased && bomType != EBOMType.SingleItem && entity.Items != null)
            {
                // Several instances of one entity under the same parent make one row with the sum
                // of their quantities.
                foreach (var instances in entity.Items.Where(i => i?.Entity != null).GroupBy(i => _context.GetSourceID(i.Entity), StringComparer.OrdinalIgnoreCase))
                {
                    var child = BuildItem(instances.First().Entity, sourceId, level + 1, instances.Sum(i => i.Quantity), bomType, path);
                    if (child != null)
                    {
                        item.items.Add(child);
                    }
                }
            }
            path.Remove(sourceId);
            return item;
        }

        private List<BoMDocumentItemProperty> GetProperties(ICADEntity entity, string sourceId, EBOMType bomType)
        {
            if (!_properties.TryGetValue(sourceId, out var properties))
            {
                properties = _context.GetBoMProperties(entity, bomType).Where(p => p != null).ToList();
                _properties.Add(sourceId, properties);
            }
            return properties;
        }

        private void Report(ICADEntity entity, string sourceId, SkippedEntity.SkipReason reason, string details)
        {
            if (_reported.Add(sourceId))
            {
                ErrorReporter.ReportEntity(new SkippedEntity(Path.GetFileName(entity.FilePath ?? entity.Name), reason, SkippedEntity.ItemStatus.Skipped, details));
            }
        }

        private void AddReferences(ICADEntity entity, string sourceId, string parentSourceId, string name)
        {
            var files = new List<CADReferenceData>();
            if (entity.Thumbnail != null)
            {
                files.Add(entity.Thumbnail);
            }
            files.AddRange(entity.FileReferences?.Where(f => f != null) ?? Enumerable.Empty<CADReferenceData>());
            if (files.Count == 0 || name == null)
            {
                return;
            }

            if (!BoMReferences.TryGetValue(name, out var references))
            {
                references = new List<BoMReferences>();
                BoMReferences.Add(name, references);
            }
            foreach (var file in files)
            {
                if (!references.Any(r => r.CADReference == file && r.ParentSourceId == parentSourceId && r.BomSourceId == sourceId))
                {
                    references.Add(new BoMReferences
                    {
                        ParentSourceId = parentSourceId,
                        BomSourceId = sourceId,
                        PartNumber = name,
                        FullFileName = entity.FilePath,
                        CADReference = file
                    });
                }
            }
        }

        private BoMStructure BuildBoM(List<Tuple<ICADEntity, BoMDocumentItem>> roots, EBOMType bomType)
        {
            var structure = _context.GetBoMStructure(roots[0].Item1) ?? new BoMStructure();
            var documents = new List<BoMDocument>();
            foreach (var root in roots)
            {
                if (IsSingleLevelType(bomType))
                {
                    // Every distinct assembly of the tree with children gets its own document.
                    foreach (var assembly in Distinct(root.Item2).Where(i => i.items.Count > 0))
                    {
                        var document = _context.GetBoMDocument(_distinctEntities[assembly.sourceId ?? string.Empty]);
                        document.items = assembly.items.Select(i => CopyRow(i, i.quantity)).ToList();
                        documents.Add(document);
                    }
                    continue;
                }

                var bomDocument = _context.GetBoMDocument(root.Item1);
                if (IsFlatType(bomType))
                {
                    var rows = new Dictionary<string, BoMDocumentItem>(StringComparer.OrdinalIgnoreCase);
                    AddLeaves(root.Item2, 1, rows);
                    bomDocument.items = rows.Values.ToList();
                }
                else
                {
                    bomDocument.items = root.Item2.items;
                }
                documents.Add(bomDocument);
            }
            structure.inventorydocument = documents;
            return structure;
        }

        /// <summary>
        /// The first item of each distinct entity in the tree, parents before children.
        /// </summary>
        private IEnumerable<BoMDocumentItem> Distinct(BoMDocumentItem root)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var stack = new Stack<BoMDocumentItem>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var item = stack.Pop();
                if (item.sourceId == null || !seen.Add(item.sourceId))
                {
                    continue;
                }
                yield return _documents.TryGetValue(item.sourceId, out var first) ? first : item;
                for (int i = item.items.Count - 1; i >= 0; i--)
                {
                    stack.Push(item.items[i]);
                }
            }
        }

        /// <summary>
        /// A leaf's total quantity is the product of the quantities on its way down from the root,
        /// summed over every place it is used.
        /// </summary>
        private static void AddLeaves(BoMDocumentItem parent, float multiplier, Dictionary<string, BoMDocumentItem> rows)
        {
            foreach (var item in parent.items)
            {
                var quantity = multiplier * item.quantity;
                if (item.items.Count > 0)
                {
                    AddLeaves(item, quantity, rows);
                }
                else if (rows.TryGetValue(item.sourceId ?? string.Empty, out var row))
                {
                    row.quantity += quantity;
                }
                else
                {
                    rows.Add(item.sourceId ?? string.Empty, CopyRow(item, quantity));
                }
            }
        }

        private static BoMDocumentItem CopyRow(BoMDocumentItem item, float quantity)
        {
            return new BoMDocumentItem
            {
                sourceId = item.sourceId,
                name = item.name,
                configurationName = item.configurationName,
                type = item.type,
                itemLevel = 1,
                quantity = quantity,
                properties = item.properties
            };
        }

        /// <summary>
        /// Items go to the configured catalog, or, with categories on, to the catalog their category
        /// value maps to (mapping rows hold category, catalog id and catalog name). A catalog that
        /// already exists is merged into through its id; any other is created under its name.
        /// </summary>
        private BoMStructure BuildCatalog(ICADEntity root)
        {
            var configuration = _context.Configuration;
            var catalogs = new Dictionary<string, BoMDocument>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in _distinctEntities)
            {
                OnIdle?.Invoke();
                var entity = pair.Value;

                var category = GetCategory(entity, configuration);
                var mapping = category == null ? null : configuration.PropertyCatalogMapping?.FirstOrDefault(m => m != null && m.Count > 2 && string.Equals(m[0], category, StringComparison.OrdinalIgnoreCase));
                var catalogName = mapping != null ? mapping[2] : configuration?.GetSelectedCatalogName();
                var catalogId = mapping != null ? mapping[1] : configuration?.SelsaRixCatalog.Value;

                if (!catalogs.TryGetValue(catalogName ?? string.Empty, out var catalog))
                {
                    catalog = _context.GetBoMDocument(root ?? entity);
                    catalog.name = catalogName;
                    catalog.sourceId = null;
                    catalog.mergeDocumentId = CatalogExists(catalogId) ? catalogId : null;
                    catalog.items = new List<BoMDocumentItem>();
                    catalogs.Add(catalogName ?? string.Empty, catalog);
                }

                var item = _context.GetBoMDocumentItem(entity);
                item.properties = _context.GetBoMProperties(entity, EBOMType.PartCatalog, true, mapping != null ? category : null).Where(p => p != null).ToList();
                catalog.items.Add(item);
            }
            return new BoMStructure { inventorydocument = catalogs.Values.ToList() };
        }

        private static string GetCategory(ICADEntity entity, ConfigurationModel configuration)
        {
            if (configuration == null || !configuration.UseCategories || string.IsNullOrEmpty(configuration.CategoryProperty))
            {
                return null;
            }
            var value = entity.Properties?.FirstOrDefault(p => string.Equals(p?.Name, configuration.CategoryProperty, StringComparison.OrdinalIgnoreCase))?.Value as string;
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        private bool CatalogExists(string catalogId)
        {
            if (string.IsNullOrEmpty(catalogId) || _getCatalogIds == null)
            {
                return false;
            }
            _catalogIds = _catalogIds ?? _getCatalogIds()?.ToList() ?? new List<string>();
            return _catalogIds.Contains(catalogId);
        }
    }
}
