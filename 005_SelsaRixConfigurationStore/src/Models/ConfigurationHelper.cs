/*
 * Extension helpers that derive per-CAD-system values from a ConfigurationModel's runtime type,
 * look up named templates, and move settings between models and XML files. The name, display-name,
 * licence and prefix lookups switch on the concrete model subclass. When no case matches, they
 * fall back along a chain that ends in the type name with "ConfigurationModel" removed. The
 * per-system folders are built from that same name under the roaming application-data folder.
 * Template getters look up a stored name in a list and return BOMTemplate.Default when nothing
 * matches. SerializeSettings writes a BoMImportConfiguration document from reflection lists the
 * caller supplies, and DeserializeSettings reads such a file back into an existing model, changing
 * only the members the file contains.
 */
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace SelsaRix.ConfigurationStore.Models
{
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Copies connection, sign-in and licence-session settings from copyFrom onto copyTo one by
        /// one; copyFrom's other settings, such as templates and mappings, are not copied.
        /// </summary>
        public static void CopyCredentials(ConfigurationModel copyTo, ConfigurationModel copyFrom, bool isAdmin = false)
        {
            copyTo.UserLogin = copyFrom.UserLogin;
            copyTo.UserPassword = copyFrom.UserPassword;
            copyTo.UrlApi = copyFrom.UrlApi;
            copyTo.SSOSignIn = copyFrom.SSOSignIn;
            copyTo.SsoUrl = copyFrom.SsoUrl;
            copyTo.IgnoreFilesNotInDesign = copyFrom.IgnoreFilesNotInDesign;
            copyTo.FpId = copyFrom.FpId;
            copyTo.LicenseSessionEnabled = copyFrom.LicenseSessionEnabled;
            copyTo.SelsaRixInInnerBrowser = copyFrom.SelsaRixInInnerBrowser;
            
            // CloudSettingsEnabled is copied only for non-admin callers and only when the target
            // already has it on, so this step can turn it off but never on: a true target with a
            // false source ends up false, while a false target stays false whatever the source
            // holds.
            if (!isAdmin && copyTo.CloudSettingsEnabled)
            {
                copyTo.CloudSettingsEnabled = copyFrom.CloudSettingsEnabled;
            }
        }

        public static ConfigurationModel GetConfigurationModelByName(string cfgModelName)
        {
            // The name is matched case-insensitively inside the models namespace; because the name
            // is not assembly-qualified, Type.GetType searches only the calling assembly and the
            // core library, and an unknown name gives null instead of an exception.
            var cfgModelType = Type.GetType(string.Format("SelsaRix.ConfigurationStore.Models.{0}", cfgModelName), false, true);
            if (null == cfgModelType)
                return null;

            // ConfigurationStore<T> is built at runtime for the type found above, and
            // GetConfiguration is bound through dynamic because T is only known here; the returned
            // object must be a ConfigurationModel for the cast to succeed.
            dynamic cfgStore = Activator.CreateInstance(typeof(ConfigurationStore<>).MakeGenericType(cfgModelType));
            return (ConfigurationModel)cfgStore.GetConfiguration();
        }

        /// <summary>
        /// Models without a case here, for example Revit or Solid Edge, keep the generic "PN"
        /// prefix.
        /// </summary>
        public static string GetPartNumberPrefix(this ConfigurationModel cfgModel)
        {
            string pnPrefix = "PN";
            switch (cfgModel)
            {
                case ConfigurationModelInventor t:
                    pnPrefix = "INV";
                    break;
                case ConfigurationModelSolidWorksAddIn s:
                    pnPrefix = "SW";
                    break;
                case ConfigurationModelCreo c:
                    pnPrefix = "Creo";
                    break;
                case ConfigurationModelNX n:
                    pnPrefix = "NX";
                    break;
            }

            return pnPrefix;
        }

        /// <summary>
        /// Five model types get vendor-style product names; all other models get the bare system
        /// name from GetCadSystemName.
        /// </summary>
        public static string GetSourceProductName(this ConfigurationModel cfgModel)
        {
            switch (cfgModel)
            {
                case ConfigurationModelInventor t: return "Autodesk Inventor";
                case ConfigurationModelSolidEdge s: return "Solid Edge";
                case ConfigurationModelSolidWorksPDM p: return "SOLIDWORKS PDM";
                case ConfigurationModelSolidWorksAddIn w: return "SOLIDWORKS";
                case ConfigurationModelAutoCADElectrical p: return "AutoCAD Electrical";
            }

            return GetCadSystemName(cfgModel);
        }

        /// <summary>
        /// The name comes from the runtime class name, so ConfigurationModelRevit gives "Revit";
        /// renaming a model class changes this value and every folder path built from it. Replace
        /// removes every occurrence of the text, not just a leading one.
        /// </summary>
        public static string GetCadSystemName(this ConfigurationModel configuration)
        {
            string name = configuration.GetType().Name;
            return name.Replace("ConfigurationModel", string.Empty);
        }

        /// <summary>
        /// Names are found along a chain: the seven vendor-qualified names here, then the short
        /// names in GetCadSystemDisplayName, then the stripped type name. For example,
        /// ConfigurationModelSolidWorksPDM has no case here and ends up as "SolidWorks".
        /// </summary>
        public static string GetCadSystemFormatterDisplayName(this ConfigurationModel configuration)
        {
            switch (configuration)
            {
                case ConfigurationModelInventor t: return "Autodesk Inventor";
                case ConfigurationModelSolidWorksAddIn s: return "Dassault Systèmes SOLIDWORKS";
                case ConfigurationModelSolidEdge w: return "Siemens Solid Edge";
                case ConfigurationModelNX n: return "Siemens NX";
                case ConfigurationModelAltium @as: return "Altium Designer";
                case ConfigurationModelAutoCADElectrical ace: return "Autodesk AutoCAD Electrical";
                case ConfigurationModelCreo c: return "PTC Creo";
            }

            return GetCadSystemDisplayName(configuration);
        }

        /// <summary>
        /// The PDM, add-in and shell models all map to "SolidWorks", so they also share the same
        /// default catalog name.
        /// </summary>
        public static string GetCadSystemDisplayName(this ConfigurationModel cfgModel)
        {
            switch (cfgModel)
            {
                case ConfigurationModelInventor t: return "Inventor";
                case ConfigurationModelSolidEdge s: return "SolidEdge";
                case ConfigurationModelSolidWorksPDM p:
                case ConfigurationModelSolidWorksAddIn w:
                case ConfigurationModelSolidWorksShell x: return "SolidWorks";
                case ConfigurationModelAutoCADElectrical p: return "AutoCAD Electrical";
            }

            return GetCadSystemName(cfgModel);
        }

        /// <summary>
        /// Returns null for any model not listed, such as Revit or SolidWorksPDM, so callers must
        /// handle a missing licence name.
        /// </summary>
        public static string GetCadSystemLicenseName(this ConfigurationModel cfgModel)
        {
            switch (cfgModel)
            {
                case ConfigurationModelInventor t: return "CAD_AUTODESK_INVENTOR_LICENSE";
                case ConfigurationModelSolidEdge s: return "CAD_SIEMENS_SOLID_EDGE_LICENSE";
                case ConfigurationModelSolidWorksAddIn s: return "CAD_SOLIDWORKS_LICENSE";
                case ConfigurationModelNX n: return "CAD_SIEMENS_NX_LICENSE";
                case ConfigurationModelAltium @as: return "CAD_ALTIUM_DESIGNER_LICENSE";
                case ConfigurationModelCreo c: return "CAD_PTC_CREO_LICENSE";
                case ConfigurationModelAutoCADElectrical ace: return "CAD_AUTOCAD_ELECTRICAL_LICENSE";
            }

            return null;
        }

        public static string GetSelectedCatalogName(this ConfigurationModel cfgModel)
        {
            // An empty or null catalog name falls back to the default; SelsaRixCatalog itself must
            // not be null.
            return string.IsNullOrEmpty(cfgModel.SelsaRixCatalog.Name) ?
                 GetDefaultCatalogName(cfgModel) : cfgModel.SelsaRixCatalog.Name;
        }

        /// <summary>
        /// Built from the display name, so an Inventor model defaults to "Inventor Items" and a
        /// SOLIDWORKS PDM model to "SolidWorks Items".
        /// </summary>
        public static string GetDefaultCatalogName(this ConfigurationModel cfgModel)
        {
            string defaultCatalogName = GetCadSystemDisplayName(cfgModel) + " Items";
            return defaultCatalogName;
        }

        public static string GetAppDataFolder(this ConfigurationModel configuration)
        {
            string cadSystem = GetCadSystemName(configuration);
            // Per-user roaming folder split by CAD system, e.g. ...\AppData\Roaming\SelsaRix\NX.
            string folder = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), "SelsaRix", cadSystem);

            return folder;
        }

        public static string GetLogFolder(this ConfigurationModel configuration)
        {
            string appdataFolder = configuration.GetAppDataFolder();
            // The subfolder is added with a literal backslash, giving for example
            // ...\SelsaRix\Inventor\logs; the Drawing, Pdf3D, Pdf2D, Thumbnail, DXF and DxfDrawing
            // folders below are built the same way.
            return string.Format("{0}\\logs", appdataFolder);
        }

        /// <summary>
        /// Ignores the configuration, so every CAD system gets the same machine-wide common
        /// application data folder.
        /// </summary>
        public static string GetProgramDataFolder(this ConfigurationModel configuration)
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        public static string GetUploaderLogFolder(this ConfigurationModel configuration)
        {
            // Shared by all users and CAD systems, unlike the per-user folders built from
            // GetAppDataFolder.
            return Path.Combine(configuration.GetProgramDataFolder(), "SelsaRix", "BackgroundUploader", "logs");
        }

        public static string GetWorkspaceManagerLogFolder(this ConfigurationModel configuration)
        {
            // Per-user like GetAppDataFolder, but not split by CAD system and not dependent on the
            // configuration passed in.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SelsaRix", "WorkspaceService", "logs");
        }

        public static string GetDrawingFolder(this ConfigurationModel configuration)
        {
            var appdataFolder = configuration.GetAppDataFolder();
            return string.Format("{0}\\Drawing", appdataFolder);
        }

        public static string Get3DPdfFolder(this ConfigurationModel configuration)
        {
            var appdataFolder = configuration.GetAppDataFolder();
            return string.Format("{0}\\Pdf3D", appdataFolder);
        }

        public static string Get2DPdfFolder(this ConfigurationModel configuration)
        {
            var appdataFolder = configuration.GetAppDataFolder();
            return string.Format("{0}\\Pdf2D", appdataFolder);
        }

        public static string GetThumbnailFolder(this ConfigurationModel configuration)
        {
            var appdataFolder = configuration.GetAppDataFolder();
            return string.Format("{0}\\Thumbnail", appdataFolder);
        }

        public static string GetDxfFolder(this ConfigurationModel configuration)
        {
            var appdataFolder = configuration.GetAppDataFolder();
            return string.Format("{0}\\DXF", appdataFolder);
        }

        public static string GetDxfDrawingFolder(this ConfigurationModel configuration)
        {
            var appdataFolder = configuration.GetAppDataFolder();
            return string.Format("{0}\\DxfDrawing", appdataFolder);
        }

        /// <summary>
        /// Returns BOMTemplate.Default when no name is stored, when Templates is null, or when no
        /// entry's Name matches. Matching is ordinal and case-sensitive, and when names repeat the
        /// first one wins.
        /// </summary>
        public static BOMTemplate GetBoMTemplate(this ConfigurationModel configuration)
        {
            if (string.IsNullOrEmpty(configuration.BomTemplate))
                return BOMTemplate.Default;

            if (null == configuration.Templates)
                return BOMTemplate.Default;

            var template = configuration.Templates.FirstOrDefault(t => string.Equals(t.Name, configuration.BomTemplate));
            return (template != null) ? template : BOMTemplate.Default;
        }

        /// <summary>
        /// Same lookup as GetBoMTemplate and in the same Templates list, but keyed by
        /// CatalogTemplate.
        /// </summary>
        public static BOMTemplate GetCatalogTemplate(this ConfigurationModel configuration)
        {
            if (string.IsNullOrEmpty(configuration.CatalogTemplate))
                return BOMTemplate.Default;

            if (null == configuration.Templates)
                return BOMTemplate.Default;

            var template = configuration.Templates.FirstOrDefault(t => string.Equals(t.Name, configuration.CatalogTemplate));
            return (template != null) ? template : BOMTemplate.Default;
        }

        /// <summary>
        /// Turns the Default fallback into null, so a caller gets either the name of a matched
        /// properties template or null.
        /// </summary>
        public static string GetSelectedUpdatePropertiesTemplate(this ConfigurationModel configuration)
        {
            var property_template = configuration.GetUpdatePropertiesTemplate();
            if (property_template == BOMTemplate.Default)
            {
                return null;
            }
            else
            {
                return property_template.Name;
            }
        }
        
        /// <summary>
        /// Searches PropertiesTemplate, a list separate from Templates, by the PropertyTemplate
        /// name, with the same Default fallbacks.
        /// </summary>
        public static BOMTemplate GetUpdatePropertiesTemplate(this ConfigurationModel configuration)
        {
            if (string.IsNullOrEmpty(configuration.PropertyTemplate))
                return BOMTemplate.Default;

            if (null == configuration.PropertiesTemplate)
                return BOMTemplate.Default;

            var template = configuration.PropertiesTemplate.FirstOrDefault(t => string.Equals(t.Name, configuration.PropertyTemplate));
            return (template != null) ? template : BOMTemplate.Default;
        }

        /// <summary>
        /// The two catalog BOM types, PartCatalog and ItemToCatalog, use the catalog template;
        /// every other BOMtype value uses the BOM template.
        /// </summary>
        public static BOMTemplate GetActiveTemplate(this ConfigurationModel configuration)
        {
            return configuration.BOMtype == EBOMType.PartCatalog
                || configuration.BOMtype == EBOMType.ItemToCatalog
                    ? configuration.GetCatalogTemplate() : configuration.GetBoMTemplate();
        }

        /// <summary>
        /// Only checks that login and password are non-empty; the API URL and SSO settings are not
        /// checked.
        /// </summary>
        public static bool CheckConfiguration(this ConfigurationModel configuration)
        {
            if (string.IsNullOrEmpty(configuration.UserLogin) ||
                string.IsNullOrEmpty(configuration.UserPassword))
                return false;
            return true;
        }

        /// <summary>
        /// Value is filled by a collection initializer, which adds to a list the BOMTemplate
        /// constructor must already have created; each call returns a new instance with these five
        /// columns.
        /// </summary>
        public static BOMTemplate GetQuickStartBOMTemplate()
        {
            return new BOMTemplate("QuickStart")
            {
                Value =
                {
                    "Type",
                    "File Name", 
                    "Description", 
                    "Configuration Name",
                    "Material"
                }
            };
        }

        /// <summary>
        /// Replaces both template lists with a one-entry list holding the same template instance
        /// and sets the catalog and property template names to it, so GetCatalogTemplate and
        /// GetUpdatePropertiesTemplate then find it; BomTemplate is not changed.
        /// </summary>
        public static void SetQuickStartBOMTemplate(ConfigurationModel cfg, BOMTemplate quickStartTemplate)
        {
            cfg.Templates = new List<BOMTemplate>() { quickStartTemplate };
            cfg.CatalogTemplate = quickStartTemplate.Name;

            cfg.PropertiesTemplate = new List<BOMTemplate>() { quickStartTemplate };
            cfg.PropertyTemplate = quickStartTemplate.Name;
        }
        
        //Produce xml settings file from confuguration
        public static void SerializeSettings(
            string fullFileName, 
            ConfigurationModel configModel,
            List<PropertyInfo> properties,
            List<FieldInfo> fields)
        {
            XDocument xmlDoc = new XDocument(
                new XDeclaration(new Version(1, 0).ToString(), Encoding.UTF8.HeaderName, false.ToString()));

            // The root name matches the XmlRoot on the model classes, which the XmlSerializer in
            // DeserializeSettings needs when it reads the file back.
            xmlDoc.Add(new XElement("BoMImportConfiguration"));
            XElement root = xmlDoc.Root;
            
            //Serialize CatalogMapping
            var catalogMapping = properties.FirstOrDefault(p => p.Name.Equals(nameof(configModel.PropertyCatalogMapping)));
            if (null != catalogMapping)
            {
                // Each special property that is found is removed from the caller's list, so the
                // generic loop below skips it and the caller sees the shorter list afterwards.
                properties.Remove(catalogMapping);
                var catalogMappingXml = SerializeCatalogMapping(configModel, catalogMapping);
                root.Add(catalogMappingXml);
            }

            //Serialize PropertyFilterMapping
            var propertyFilterMapping = properties.FirstOrDefault(p => p.Name.Equals(nameof(configModel.CatalogPropertyFilterMapping)));
            if (null != propertyFilterMapping)
            {
                properties.Remove(propertyFilterMapping);
                var propertyFilterMappingXml = SerializePropertyFilterMapping(configModel, propertyFilterMapping);
                root.Add(propertyFilterMappingXml);
            }

            //Serialize Templates
            var templatesProperty = properties.FirstOrDefault(p => p.Name.Equals(nameof(configModel.Templates)));
            if (null != templatesProperty)
            {
                properties.Remove(templatesProperty);
                // A null Templates list writes no element at all, whereas the two mappings above
                // write an empty element when they are null.
                if (configModel.Templates != null)
                {
                    var templatesXml = SerializeTemplates(configModel, templatesProperty, configModel.Templates);
                    root.Add(templatesXml);
                }
            }

            //Serialize Properties Template
            var propertiesTemplateProperty = properties.FirstOrDefault(p => p.Name.Equals(nameof(configModel.PropertiesTemplate)));
            if (null != propertiesTemplateProperty)
            {
                properties.Remove(propertiesTemplateProperty);
                if (configModel.PropertiesTemplate != null)
                {
                    var templatesXml = SerializeTemplates(configModel, propertiesTemplateProperty, configModel.PropertiesTemplate);
                    root.Add(templatesXml);
                }
            }

            //Serialize other properties
            foreach (var prop in properties)
            {
                // Remaining properties are written in list order as simple elements whose text
                // XElement converts from the value; a null value gives an empty element, which
                // DeserializeSettings later skips.
                var prop_val = prop.GetValue(configModel);
                root.Add(new XElement(prop.Name, prop_val));
            }

            //Serialize Fields
            foreach (var field in fields)
            {
                // Each field's string form must contain a colon. "Mode:Fast" gives Name "Mode" and
                // Value "Fast", a trailing colon as in "Mode:" leaves out Value, and any text
                // after a second colon is not written.
                var field_vals = field.GetValue(configModel).ToString().Split(':');
                var fieldXml = new XElement(field.Name, new XElement("Name", field_vals[0]));
                if (!String.IsNullOrEmpty(field_vals[1]))
                {
                    fieldXml.Add(
                        new XElement("Value", field_vals[1]));
                }
                root.Add(fieldXml);
            }

            // Save creates the file, or overwrites one that already exists at fullFileName.
            xmlDoc.Save(fullFileName);
        }

        /// <summary>
        /// Writes each inner list in the ArrayOfString/string shape that XmlSerializer uses for
        /// List&lt;List&lt;string&gt;&gt;, so DeserializeSettings can read it back. Every inner
        /// list needs at least three entries, and entries after the third are not written.
        /// </summary>
        private static XElement SerializeCatalogMapping(ConfigurationModel configModel, PropertyInfo property)
        {
            XElement xmlElement = new XElement(property.Name);
            foreach (var propCatalog in configModel.PropertyCatalogMapping ?? new List<List<string>>())
            {
                xmlElement.Add(
                    new XElement("ArrayOfString", new XElement("string", propCatalog[0]), 
                        new XElement("string", propCatalog[1]), new XElement("string", propCatalog[2])));
            }

            return xmlElement;
        }

        /// <summary>
        /// Same shape as the catalog mapping, but with two entries per inner list.
        /// </summary>
        private static XElement SerializePropertyFilterMapping(ConfigurationModel configModel, PropertyInfo property)
        {
            XElement xmlElement = new XElement(property.Name);
            foreach (var propCatalog in configModel.CatalogPropertyFilterMapping ?? new List<List<string>>())
            {
                xmlElement.Add(
                    new XElement("ArrayOfString", new XElement("string", propCatalog[0]),
                        new XElement("string", propCatalog[1])));
            }

            return xmlElement;
        }

        /// <summary>
        /// Each template becomes a BOMTemplate element with an optional Name child and a Value
        /// child that lists its columns as string elements; a template's Value must not be null.
        /// </summary>
        private static XElement SerializeTemplates(ConfigurationModel configModel, PropertyInfo property, List<BOMTemplate> templates)
        {
            XElement xmlElement = new XElement(property.Name);
            foreach (var template in templates)
            {
                XElement templateXml = new XElement("BOMTemplate");

                var ser_value = new XElement("Value", template.Value.Select(c=>new XElement("string", c)));

                if(null == template.Name)
                {
                    templateXml.Add(ser_value);
                }
                else
                {
                    templateXml.Add(new XElement("Name", template.Name),
                        ser_value);
                }

                xmlElement.Add(templateXml);
            }

            return xmlElement;
        }

        //Deserialize config file
        public static void DeserializeSettings(string fullFileName, ConfigurationModel currentConfiguration)
        {
            using (FileStream fr = File.OpenRead(fullFileName))
            {
                //Apply what is possible with xml-serialization
                var fileSerializer = new XmlSerializer(currentConfiguration.GetType());
                // The serializer is built for the runtime type, so the file's root element must
                // match that type's XmlRoot.
                var cfgModel = fileSerializer.Deserialize(fr) as ConfigurationModel;

                //Additional processing of semi-xml-serializable fields
                fr.Seek(0, SeekOrigin.Begin);
                // The stream must be rewound because the serializer has already read it to the
                // end; the same bytes are then loaded as a tree to find which elements are
                // present.
                XDocument cfgDoc = XDocument.Load(fr);
                List<string> subItems = new List<string>();
                foreach (var xmlProp in cfgDoc.Root.Elements())
                {
                    // Elements with no content are skipped, so an empty element never clears a
                    // current value.
                    if (!xmlProp.IsEmpty)
                    {
                        var propName = xmlProp.Name.ToString();
                        // The element name must match a public property name exactly, including
                        // case; names that match no property are kept to be tried as fields.
                        var prop = currentConfiguration.GetType().GetProperty(propName);
                        if (null == prop)
                        {
                            subItems.Add(propName);
                        }
                        else
                        {
                            // Read-only and XmlIgnore properties are never copied, since the
                            // serializer would not have filled them from the file.
                            if (prop.CanWrite && prop.CustomAttributes
                                .FirstOrDefault(a => a.AttributeType == typeof(XmlIgnoreAttribute)) == null)
                            {
                                var prop_val = prop.GetValue(cfgModel);
                                prop.SetValue(currentConfiguration, prop_val);
                            }
                        }
                    }
                }

                foreach (var subItem in subItems)
                {
                    // Field values are copied from the temporary model without any XmlIgnore
                    // check; a name that matches neither a property nor a public field is ignored.
                    var field = currentConfiguration.GetType().GetField(subItem);
                    if (field != null)
                    {
                        var field_val = field.GetValue(cfgModel);
                        field.SetValue(currentConfiguration, field_val);
                    }
                }
            }
        }
    }
}
