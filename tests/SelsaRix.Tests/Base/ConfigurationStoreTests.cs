using System.IO;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using Xunit;

namespace SelsaRix.Tests.Base
{
    public class ConfigurationStoreTests
    {
        [Fact]
        public void SavedConfigurationLoadsBackInANewStore()
        {
            var store = new ConfigurationStore<ConfigurationModelKeyCreator>();
            var model = store.GetConfiguration();
            model.UserLogin = "ann@example.com";
            model.BOMtype = EBOMType.PartList;
            model.CloudType = ECloudType.BoxCom;
            Assert.True(store.SaveConfiguration());

            var loaded = new ConfigurationStore<ConfigurationModelKeyCreator>();
            Assert.Equal("ann@example.com", loaded.UserLogin);
            Assert.Equal(EBOMType.PartList, loaded.BOMtype);
            Assert.Equal(ECloudType.BoxCom, loaded.GetConfiguration().CloudType);
            Assert.Same(loaded.GetConfiguration(), loaded.Configuration);
        }

        [Fact]
        public void AStoreHandsOutWhatAnotherStoreSavedSinceItRead()
        {
            // As in NX's export preview: the extractor's store has read the file when the settings
            // window saves through the add-in's store.
            var extractorStore = new ConfigurationStore<ConfigurationModelKeyCreator>();
            Assert.Same(extractorStore.GetConfiguration(), extractorStore.GetConfiguration());
            var addInStore = new ConfigurationStore<ConfigurationModelKeyCreator>();
            addInStore.GetConfiguration().UserLogin = System.Guid.NewGuid() + "@example.com";
            addInStore.SaveConfiguration();

            Assert.Equal(addInStore.UserLogin, extractorStore.UserLogin);
        }

        [Fact]
        public void ValueUnderAlternativeNameLoadsIntoEveryPropertyNamingIt()
        {
            var store = new ConfigurationStore<ConfigurationModelFusion360>();
            Directory.CreateDirectory(store.ConfigurationFolder);
            File.WriteAllText(store.ConfigurationFullFilePath,
                "<?xml version=\"1.0\"?><BoMImportConfiguration><UserLogin>bob</UserLogin><ActiveTemplate>Purchasing</ActiveTemplate></BoMImportConfiguration>");

            var model = new ConfigurationStore<ConfigurationModelFusion360>().GetConfiguration();

            Assert.Equal("bob", model.UserLogin);
            Assert.Equal("Purchasing", model.BomTemplate);
            Assert.Equal("Purchasing", model.CatalogTemplate);
        }
    }
}
