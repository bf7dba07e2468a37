using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace SelsaRix.ConfigurationStore
{
    /// <summary>
    /// Loads and saves one CAD system's configuration as XML in the user's application-data
    /// folder, e.g. ...\SelsaRix\NX\configuration.xml. The model read is kept, so GetConfiguration
    /// hands out the same instance until the file changes on disk (another store saved it); then it
    /// reads the file again.
    /// </summary>
    public class ConfigurationStore<T> where T : ConfigurationModel, new()
    {
        private const string ConfigurationFileName = "configuration.xml";
        private T configuration;
        private DateTime readTime;

        public string ConfigurationFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                          "SelsaRix", new T().GetCadSystemName());

        public string ConfigurationFullFilePath => Path.Combine(ConfigurationFolder, ConfigurationFileName);

        public T Configuration => GetConfiguration();

        public int LogLevel => GetConfiguration().LogLevel;

        public string ApiUrl => GetConfiguration().UrlApi;

        public string UserLogin => GetConfiguration().UserLogin;

        public string UserPassword => GetConfiguration().UserPassword;

        public EBOMType BOMtype => GetConfiguration().BOMtype;

        public T GetConfiguration()
        {
            var writeTime = File.GetLastWriteTimeUtc(ConfigurationFullFilePath);
            if (configuration == null || readTime != writeTime)
            {
                readTime = writeTime;
                configuration = Load();
            }
            return configuration;
        }

        public bool SaveConfiguration() => SaveConfiguration(GetConfiguration());

        public bool SaveConfiguration(T model)
        {
            if (model == null)
            {
                return false;
            }
            configuration = model;
            Directory.CreateDirectory(ConfigurationFolder);
            using (var writer = new StreamWriter(ConfigurationFullFilePath))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, model);
            }
            readTime = File.GetLastWriteTimeUtc(ConfigurationFullFilePath);
            return true;
        }

        private T Load()
        {
            if (!File.Exists(ConfigurationFullFilePath))
            {
                return new T();
            }
            var serializer = new XmlSerializer(typeof(T));
            // Elements written under an older name are loaded into every property that names it
            // as its XmlAlternativeName.
            serializer.UnknownElement += (sender, e) => SetAlternativeValue(e.ObjectBeingDeserialized, e.Element);
            using (var reader = XmlReader.Create(ConfigurationFullFilePath))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        private static void SetAlternativeValue(object model, XmlElement element)
        {
            if (model == null)
            {
                return;
            }
            foreach (var property in model.GetType().GetProperties().Where(p => p.CanWrite))
            {
                if (property.GetCustomAttributes<XmlAlternativeNameAttribute>().Any(a => a.Name == element.Name))
                {
                    property.SetValue(model, Convert.ChangeType(element.InnerText, property.PropertyType));
                }
            }
        }
    }
}
