using System;
using System.Collections.Generic;
using System.Linq;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;
using Xunit;

namespace SelsaRix.Tests.Base
{
    public class SerializerContextTests
    {
        private class Context : SerializerContext
        {
            public override string SourceProductVersion => "1.0";
            public override string SourceProductName => "Test CAD";
        }

        private class Entity : ICADEntity
        {
            public string SourceId { get; set; } = "42";
            public string Name => "Bracket";
            public string FilePath { get; set; } = @"C:\parts\Bracket.sldprt";
            public CADEntityType Type => CADEntityType.Part;
            public string ConfigurationName => "Default";
            public bool IsVirtual => false;
            public bool IsPurchased => false;
            public bool IsExcludedFromBOM => false;
            public string BOMExcludReason => null;
            public string CreatedBy => "ann";
            public DateTime CreationTime => new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            public CADReferenceData Thumbnail => null;
            public IEnumerable<CADFileReference> FileReferences => null;
            public IEnumerable<CADEntityInstance> Items => Enumerable.Empty<CADEntityInstance>();
            public IEnumerable<CADProperty> Properties { get; set; } = new List<CADProperty>();
        }

        [Fact]
        public void SourceIdJoinsIdAndFileName()
        {
            Assert.Equal("42_Bracket.sldprt", new Context().GetSourceID(new Entity { FilePath = "/parts/Bracket.sldprt" }));
        }

        [Fact]
        public void PartListBomNameGetsPartsSuffixAndPartNumberWins()
        {
            var context = new Context { Configuration = new ConfigurationModel { BOMtype = EBOMType.PartList } };
            var entity = new Entity { FilePath = "/parts/Bracket.sldprt", Properties = new List<CADProperty> { new CADProperty("pn", "Part Number", "PN-7") } };
            Assert.Equal("PN-7-Parts", context.GetBoMDocumentName(entity));

            context.Configuration.BOMtype = EBOMType.MultiLevelBOM;
            Assert.Equal("Bracket", context.GetBoMDocumentName(new Entity { FilePath = "/parts/Bracket.sldprt" }));
            Assert.Equal("2024-01-02T03:04:05Z", context.GetBoMDocument(entity).created);
        }
    }
}
