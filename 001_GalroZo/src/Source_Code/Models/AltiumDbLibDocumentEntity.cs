/*
 * Exposes an Altium database library as a document whose items are its records. For each table,
 * the extractor supplies a part-number value and the list of component keys, and each key becomes
 * a part entity with quantity 1. Each part entity fetches its parameters from the database library
 * as one pipe-delimited string, parses it into name/value pairs and makes sure a "Part Number"
 * property exists. The part entity relies on AbstractAltiumEntity's caching, so its database reads
 * happen when a member is first read.
 */
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Serializer.Model;
using System.Collections.Generic;
using System.Linq;

namespace GalroZo.Source_Code.Models
{
    internal class AltiumDbLibDocumentEntity : AltiumDocumentEntity
    {
        readonly EDP.IDocument document;
        readonly EDP.IDatabaseLibDocument dbLib;
        readonly IEnumerable<string> tableNames;
        readonly ConfigurationModelAltium config;
        public AltiumDbLibDocumentEntity(EDP.IDocument document, EDP.IDatabaseLibDocument dbLib, IEnumerable<string> tableNames, ConfigurationModelAltium config) : base(document)
        {
            this.document = document;
            this.dbLib = dbLib;
            this.tableNames = tableNames;
            this.config = config;
        }

        protected override List<CADEntityInstance> GetItems()
        {
            List<CADEntityInstance> items = new List<CADEntityInstance>();
            foreach (string tableName in tableNames)
            {
                // The value from GetDbLibPartNumber is passed on as designItemIdName; a new
                // extractor is created for each call.
                string designItemId = new PropertiesExtractor().GetDbLibPartNumber(document, tableName);

                var partKeys = new PropertiesExtractor().GetDbAllComponentsKeys(document, tableName);

                foreach (var designItem in partKeys)
                {
                    // Keys are not merged: each key returned for a table gives its own instance,
                    // so a repeated key appears twice.
                    AltiumDbLibComponentEntity partComponent = new AltiumDbLibComponentEntity(designItem, dbLib, document, tableName, config, designItemId);
                    items.Add(new CADEntityInstance(partComponent, 1));
                }
            }

            return items;
        }
    }

    internal class AltiumDbLibComponentEntity : AbstractAltiumEntity
    {
        readonly EDP.IDocument document;
        readonly EDP.IDatabaseLibDocument dbLib;
        readonly string designItemId, tableName;
        readonly ConfigurationModelAltium config;
        readonly string designItemIdName;
        public override CADEntityType Type => CADEntityType.Part;
        public string TableName => tableName;
        public EDP.IDocument Document => document;

        public AltiumDbLibComponentEntity(string designItemId, EDP.IDatabaseLibDocument dbLib, EDP.IDocument document, string tableName, ConfigurationModelAltium config, string designItemIdName)
        {
            this.designItemId = designItemId;
            this.dbLib = dbLib;
            this.document = document;
            this.tableName = tableName;
            this.config = config;
            this.designItemIdName = designItemIdName;
        }

        /// <summary>
        /// For example, file "Parts.DbLib", table "Resistors" and key "R-10K" give
        /// "Parts.DbLib\Resistors\R-10K", which is also used as FilePath.
        /// </summary>
        protected override string GetSourceId() => document.DM_FileName() + "\\" + tableName + "\\" + designItemId;

        /// <summary>
        /// The item ID property in BOM preview is equivalent to the library reference in altium
        /// </summary>
        protected override string GetName() => designItemId;

        protected override string GetFilePath() => SourceId;

        protected override CADFileReference GetThumbnail()
        {
            // Loaded from the database library by full path, table and key. If nothing loads, null
            // is returned, and the base class tries again on the next read.
            var schComponent = SCH.ISch_ServerInterfaceHelper.LoadComponentFromDatabaseLibrary(SCH.GlobalVars.SchServer, document.DM_FullPath(), tableName, designItemId);
            if (schComponent is object)
                return new Adapters.AltiumSchDocThumbnailAdapter(schComponent);

            return null;
        }

        protected override List<CADEntityInstance> GetItems() => null;

        protected override List<CADProperty> GetProperties()
        {
            List<CADProperty> properties = new List<CADProperty>();

            // The table name is turned into an index before the record's parameters are fetched by
            // key.
            int index = dbLib.GetTableIndex(tableName);
            string parameters = dbLib.GetParametersForComponent(index, designItemId);
            var nameValuePairs = GetPropertiesHelper(parameters);

            foreach (var prop in nameValuePairs)
            {
                properties.Add(new CADProperty(prop.Name, prop.Name, prop.Value?.Trim(), CADPropertyType.Unspecified));
            }

            // The "Part Number" property is matched ignoring case and appended if absent. Either
            // way, its id becomes "partNumber" and its value the design item key.
            var partNumberProp = properties.FirstOrDefault(p => string.Equals(p.Name, "Part Number", System.StringComparison.InvariantCultureIgnoreCase));
            if (partNumberProp == null)
            {
                partNumberProp = new CADProperty("partNumber", "Part Number", designItemId, CADPropertyType.Unspecified);
                properties.Add(partNumberProp);
            }
            partNumberProp.Id = "partNumber";
            partNumberProp.Value = designItemId;

            // The configured part-number property, when present, then supplies the value. For
            // example, config "MPN" with value "ABC-1" makes Part Number "ABC-1", while config
            // "Part Number" finds the same property and keeps the key.
            var partN = properties.FirstOrDefault(p => string.Equals(p.Name, config.PartNumberProperty, System.StringComparison.InvariantCultureIgnoreCase));
            if (partN != null)
            {
                partNumberProp.Value = partN.Value;
            }

            return properties;
        }

        /// <summary>
        /// This helper function recieves a parameter string and return a list of name/value pairs
        /// </summary>
        /// <param name="parameters"></param>
        private List<SelsaRix.ConfigurationStore.Models.NameValuePair<string>> GetPropertiesHelper(string parameters)
        {
            // Null or empty input yields an empty list.
            if (string.IsNullOrEmpty(parameters))
            {
                return new List<SelsaRix.ConfigurationStore.Models.NameValuePair<string>>();
            }
            // Each segment is split on '=', and a segment without exactly one '=' gets an empty
            // name or value. For example, "ParameterName=Value|ParameterValue=10k" gives one pair,
            // Value/10k.
            var splits = parameters.Split('|');//The string has this format: ParameterName={}|ParameterValue={}

            List<NameValuePair<string>> strings = new List<NameValuePair<string>>();//List of the strings that contain the properties

            NameValuePair<string> nameValuePair = new NameValuePair<string>();
            foreach (var prop in splits)//now here we are looking for the right property
            {
                var parser = prop.Split('=');
                // A name segment only stores the name; the pair is added when the following value
                // segment arrives. Segments that match no key are ignored.
                if (parser[0].Contains("ParameterName"))
                {
                    nameValuePair.Name = parser.Length == 2 ? parser[1] : string.Empty;
                    continue;
                }
                else if (parser[0].Contains("ParameterValue"))
                {
                    nameValuePair.Value = parser.Length == 2 ? parser[1] : string.Empty;
                    strings.Add(nameValuePair);
                    continue;
                }
                else if (parser[0].Contains("Description"))
                {
                    // For Description segments, the key text itself becomes the name. For example,
                    // "Description=Chip resistor" adds Description/Chip resistor.
                    nameValuePair.Name = parser.Length == 2 ? parser[0] : string.Empty;
                    nameValuePair.Value = parser.Length == 2 ? parser[1] : string.Empty;
                    strings.Add(nameValuePair);
                    continue;
                }
            }

            return strings;
        }
    }
}
