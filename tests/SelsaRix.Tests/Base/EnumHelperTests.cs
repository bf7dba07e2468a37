using System.Linq;
using SelsaRix.ConfigurationStore.Enums;
using Xunit;

namespace SelsaRix.Tests.Base
{
    public class EnumHelperTests
    {
        [Fact]
        public void DisplayNamesAndNamedValuesFollowTheDisplayAttribute()
        {
            Assert.Equal("Multi level BOM", EBOMType.MultiLevelBOM.GetDisplayName());
            Assert.Equal("Catalog", EnumHelper.GetDisplayName(EBOMType.PartCatalog));
            Assert.Equal(new[] { EBOMType.PartList, EBOMType.SingleLevelBOM, EBOMType.MultiLevelBOM },
                         EnumHelper<EBOMType>.GetNamedValues().Select(v => v.Value).ToArray());
            Assert.Equal("Single level BOM", EnumHelper<EBOMType>.GetNamedValues().ElementAt(1).Key);
        }

        [Fact]
        public void TryGetByNameMatchesNameOrDisplayNameAndFailsToDefault()
        {
            Assert.True(EnumHelper<ECloudType>.TryGetByName("onedrive", out var byName));
            Assert.Equal(ECloudType.OneDrive, byName);
            Assert.True(EnumHelper<ECloudType>.TryGetByName("Google Drive", out var byDisplay));
            Assert.Equal(ECloudType.GoogleDrive, byDisplay);
            Assert.False(EnumHelper<ECloudType>.TryGetByName("Floppy", out var none));
            Assert.Equal(ECloudType.Undefined, none);
        }
    }
}
