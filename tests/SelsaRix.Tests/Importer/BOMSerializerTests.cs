using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;
using Xunit;

namespace SelsaRix.Tests.Importer
{
    public class BOMSerializerTests
    {
        [Fact]
        public void MultiLevelBomNestsChildrenWithTheirQuantitiesAndLevels()
        {
            var bom = CadModel.Serialize(EBOMType.MultiLevelBOM, CadModel.TwoLevelAssembly()).BoMStructure.inventorydocument.Single();

            Assert.Equal("PN-Top", bom.name);
            Assert.Equal("src-Top", bom.sourceId);
            var frame = bom.items.Item("Frame");
            Assert.Equal(2, frame.quantity);
            Assert.Equal(1, frame.itemLevel);
            Assert.Equal(3, frame.items.Item("Bolt").quantity);
            Assert.Equal(2, frame.items.Item("Bolt").itemLevel);
            Assert.Equal(4, bom.items.Item("Bolt").quantity);
        }

        [Fact]
        public void PartListHasEachLeafOnceWithItsTotalQuantity()
        {
            var bom = CadModel.Serialize(EBOMType.PartList, CadModel.TwoLevelAssembly()).BoMStructure.inventorydocument.Single();

            Assert.Equal("PN-Top-Parts", bom.name);
            Assert.Equal(new[] { "PN-Bolt", "PN-Plate" }, bom.items.Select(i => i.name).OrderBy(n => n));
            Assert.Equal(2 * 3 + 4, bom.items.Item("Bolt").quantity);
            Assert.Equal(2, bom.items.Item("Plate").quantity);
            Assert.All(bom.items, i => Assert.Empty(i.items));
        }

        [Fact]
        public void SingleLevelBomGivesOneDocumentPerAssemblyWithDirectChildren()
        {
            var documents = CadModel.Serialize(EBOMType.SingleLevelBOM, CadModel.TwoLevelAssembly()).BoMStructure.inventorydocument.ToList();

            Assert.Equal(new[] { "PN-Top", "PN-Frame" }, documents.Select(d => d.name));
            Assert.Equal(new[] { "PN-Frame", "PN-Bolt" }, documents[0].items.Select(i => i.name));
            Assert.All(documents.SelectMany(d => d.items), i => Assert.Empty(i.items));
            Assert.Equal(3, documents[1].items.Item("Bolt").quantity);
        }

        [Fact]
        public void InstancesOfOnePartUnderOneParentMakeOneRow()
        {
            var bolt = new Entity("Bolt");
            var top = new Entity("Top", CADEntityType.Assembly).Add(bolt, 2).Add(bolt, 5);

            var bom = CadModel.Serialize(EBOMType.MultiLevelBOM, top).BoMStructure.inventorydocument.Single();

            Assert.Equal(7, bom.items.Single().quantity);
        }

        [Fact]
        public void CatalogHoldsEveryDistinctItemOnceWithCatalogProperties()
        {
            var serializer = CadModel.Serialize(EBOMType.MultiLevelBOM, CadModel.TwoLevelAssembly());

            var catalog = serializer.CatalogStructure.inventorydocument.Single();
            Assert.Equal("Test Items", catalog.name);
            Assert.Null(catalog.mergeDocumentId);
            Assert.Equal(new[] { "PN-Bolt", "PN-Frame", "PN-Plate", "PN-Top" }, catalog.items.Select(i => i.name).OrderBy(n => n));
            Assert.Equal("The Bolt", catalog.items.Item("Bolt").properties.Single(p => p.name == "Description").value);
            Assert.Equal(2, serializer.DocumentsCountByType["assembly"]);
            Assert.Equal(2, serializer.DocumentsCountByType["part"]);
        }

        [Fact]
        public void BomSendsOnlyTemplatePropertiesTheCatalogDoesNotSend()
        {
            var bom = CadModel.Serialize(EBOMType.MultiLevelBOM, CadModel.TwoLevelAssembly()).BoMStructure.inventorydocument.Single();

            Assert.Equal(new[] { "Finish" }, bom.items.Item("Bolt").properties.Select(p => p.name));
        }

        [Fact]
        public void CatalogTypeHasNoBomAndMergesOnlyIntoAnExistingCatalog()
        {
            var root = CadModel.TwoLevelAssembly();
            var context = new Context { Configuration = CadModel.Configuration(EBOMType.PartCatalog) };
            context.Configuration.SelsaRixCatalog = new ConfigurationStore.Models.NameValuePair<string>("Test Items", "cat-7");

            var known = new BOMSerializer(new List<ICADEntity> { root }, context, () => new[] { "cat-7" });
            known.GetBoMObject(EBOMType.PartCatalog);
            var unknown = new BOMSerializer(new List<ICADEntity> { root }, context, () => new[] { "cat-8" });
            unknown.GetBoMObject(EBOMType.PartCatalog);

            Assert.Null(known.BoMStructure);
            Assert.Null(known.GetJSON(known.BoMStructure));
            Assert.Equal("cat-7", known.CatalogStructure.inventorydocument.Single().mergeDocumentId);
            Assert.Null(unknown.CatalogStructure.inventorydocument.Single().mergeDocumentId);
        }

        [Fact]
        public void ExcludedAndRecursiveEntitiesAreSkippedWithTheirSubtreeAndReported()
        {
            ErrorReporter.ClearEntities();
            var hidden = new Entity("Hidden", CADEntityType.Assembly) { IsExcludedFromBOM = true, BOMExcludReason = "suppressed" }.Add(new Entity("Inner"));
            var loop = new Entity("Loop", CADEntityType.Assembly);
            loop.Add(loop);
            var top = new Entity("Top", CADEntityType.Assembly).Add(hidden).Add(loop).Add(new Entity("Bolt"));

            var serializer = CadModel.Serialize(EBOMType.MultiLevelBOM, top);

            var bom = serializer.BoMStructure.inventorydocument.Single();
            Assert.Equal(new[] { "PN-Loop", "PN-Bolt" }, bom.items.Select(i => i.name));
            Assert.Empty(bom.items.Item("Loop").items);
            Assert.DoesNotContain(serializer.CatalogStructure.inventorydocument.Single().items, i => i.name == "PN-Hidden" || i.name == "PN-Inner");
            var reported = ErrorReporter.GetReportedItemsAsList();
            Assert.Equal(new[] { "ExcludedFromBOM", "RecursiveReference" }, reported.Select(r => r.Reason.ToString()));
            Assert.Equal("Hidden.asm", reported[0].FileName);
            Assert.All(reported, r => Assert.Equal(SkippedEntity.ItemStatus.Skipped, r.Status));
        }

        [Fact]
        public void PurchasedAssemblyIsNotOpened()
        {
            var top = new Entity("Top", CADEntityType.Assembly).Add(new Entity("Motor", CADEntityType.Assembly) { IsPurchased = true }.Add(new Entity("Rotor")));

            var serializer = CadModel.Serialize(EBOMType.PartList, top);

            Assert.Equal("PN-Motor", serializer.BoMStructure.inventorydocument.Single().items.Single().name);
            Assert.DoesNotContain(serializer.BoMDocuments, i => i.name == "PN-Rotor");
        }

        [Fact]
        public void CategoryValueRoutesItemToItsMappedCatalog()
        {
            var bolt = new Entity("Bolt");
            ((List<CADProperty>)bolt.Properties).Add(new CADProperty("cat", "Category", "Fasteners"));
            var context = new Context { Configuration = CadModel.Configuration(EBOMType.MultiLevelBOM) };
            context.Configuration.UseCategories = true;
            context.Configuration.CategoryProperty = "Category";
            context.Configuration.PropertyCatalogMapping = new List<List<string>> { new List<string> { "fasteners", "cat-f", "Fastener Items" } };

            var serializer = new BOMSerializer(new List<ICADEntity> { new Entity("Top", CADEntityType.Assembly).Add(bolt) }, context, () => new[] { "cat-f" });
            serializer.GetBoMObject(EBOMType.MultiLevelBOM);

            var catalogs = serializer.CatalogStructure.inventorydocument.ToDictionary(c => c.name);
            Assert.Equal("PN-Bolt", catalogs["Fastener Items"].items.Single().name);
            Assert.Equal("cat-f", catalogs["Fastener Items"].mergeDocumentId);
            Assert.Equal("PN-Top", catalogs["Test Items"].items.Single().name);
        }

        [Fact]
        public void ReferencesAreKeyedByItemNameThumbnailFirst()
        {
            var bolt = new Entity("Bolt")
            {
                Thumbnail = new CADFileReference("/tmp/bolt.png", CADReferenceDataType.Image),
                FileReferences = new List<CADFileReference> { new CADFileReference("/tmp/bolt.step", CADReferenceDataType.StepCAD, true) }
            };
            var top = new Entity("Top", CADEntityType.Assembly).Add(bolt, 2);

            var references = CadModel.Serialize(EBOMType.MultiLevelBOM, top).BoMReferences["PN-Bolt"];

            Assert.Equal(new[] { "Image", "StepCAD" }, references.Select(r => r.CADReference.Type.ToString()));
            Assert.All(references, r => Assert.Equal("src-Top", r.ParentSourceId));
            Assert.All(references, r => Assert.Equal("src-Bolt", r.BomSourceId));
            Assert.All(references, r => Assert.Equal("/models/Bolt.prt", r.FullFileName));
        }

        [Fact]
        public void JsonUsesTheImportFieldNamesAndLeavesOutNulls()
        {
            var serializer = CadModel.Serialize(EBOMType.MultiLevelBOM, CadModel.TwoLevelAssembly());

            var json = JObject.Parse(serializer.GetJSON(serializer.BoMStructure));

            var document = json["inventorydocument"][0];
            Assert.Equal("TestCAD", (string)document["sourceProduct"]);
            Assert.Equal("tpl-1", (string)document["templateId"]);
            Assert.Null(document["mergeDocumentId"]);
            Assert.Equal(2f, (float)document["items"][0]["quantity"]);
            Assert.Equal("Assembly", (string)document["items"][0]["type"]);
        }
    }
}
