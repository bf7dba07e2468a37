using System.Linq;
using GalroZo.Source_Code.InfoReader;
using GalroZo.Source_Code.Models;
using SelsaRix.ConfigurationStore.Enums;
using Xunit;

namespace SelsaRix.Tests.AddIns.Altium
{
    /// <summary>
    /// Rules the Altium add-in's jobs rest on: which menu commands the host enables for the focused
    /// document, and which placed parts go into a BOM.
    /// </summary>
    public class AltiumRuleTests
    {
        [Theory]
        [InlineData(null, true, true, false, false)]
        [InlineData("SCH", true, true, false, true)]
        [InlineData("PCB", true, true, false, false)]
        [InlineData("SCHLIB", false, false, true, true)]
        [InlineData("DATABASELIB", false, false, true, true)]
        [InlineData("INTLIBRARY", false, false, true, false)]
        public void CommandsAreEnabledPerFocusedDocumentKind(string kind, bool locate, bool bom, bool catalog, bool partNumber)
        {
            new AltiumDesign();
            DXP.GlobalVars.DXPWorkSpace.Focus(kind == null ? null : new EDP.Document(@"\d\x", kind));

            // The host asks each command's GetState_ method, with the entry enabled until it says otherwise.
            bool Enabled(string command)
            {
                var arguments = new object[] { null, string.Empty, true, false, true, string.Empty, string.Empty };
                typeof(Commands).GetMethod("GetState_" + command).Invoke(new Commands(), arguments);
                return (bool)arguments[2];
            }

            Assert.Equal(new[] { locate, bom, catalog, partNumber, true, true },
                new[] { "LocateBOM", "CreateBOM", "CreateCatalog", "GeneratePartNumber", "Configure", "WorkspaceManager" }.Select(Enabled));
        }

        [Fact]
        public void NotFittedPartsOfTheCurrentVariantAreLeftOutAndEqualPartsCounted()
        {
            var design = new AltiumDesign();
            var configuration = design.Configuration(EBOMType.General);
            string Quantities() => string.Join(" ", new AltiumAssemblyEntity(configuration, new ProjectInfoReader(design.Project)).Items
                .Select(i => i.Entity.Name.Replace(design.Prefix, "") + "x" + i.Quantity));

            Assert.Equal("RESx2 CAPx1", Quantities());
            design.Project.CurrentVariant = null;
            Assert.Equal("RESx2 CAPx1 LEDx1", Quantities());
        }
    }
}
