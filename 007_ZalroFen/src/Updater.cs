/*
 * Writes property values coming from SelsaRix back into NX part attributes. The constructor
 * subscribes three handlers to the shared updater. UpdateModel or UpdatePart first loads the
 * update template and fills a lookup of entities keyed by id, then calls UpdateProperties, whose
 * events call these handlers. OnGetPropUpdateList filters properties, UpdateNXProperty writes each
 * value into the part found in the lookup, and AfterUpdating clears the lookup. The handlers rely
 * on the template and lookup set by BeforeUpdating, so a run must start through one of the two
 * public methods.
 */
using NXOpen.Utilities;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using SelsaRix.Updater;
using SelsaRix.UI;
using ZalroFen.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ZalroFen
{
    internal sealed class Updater
    {
        private readonly ConfigurationModel configuration;
        private readonly SelsaRix.Updater.Updater updater;

        public Updater(ConfigurationModel configuration, SelsaRix.Updater.Updater updater)
        {
            this.configuration = configuration;
            this.updater = updater;

            this.updater.OnUpdatingProperties += UpdateNXProperty;
            this.updater.OnAfterUpdate += AfterUpdating;
            this.updater.OnGetPropUpdateList += OnGetPropUpdateList;
        }

        /// <summary>
        /// Maps element ids to entities for the current run; it is null before the first run and
        /// after AfterUpdating.
        /// </summary>
        private Dictionary<string, ICADEntity> nxComponents;
        private SelsaRix.ConfigurationStore.Models.BOMTemplate propertiesTemplate;
        public void UpdateModel(ICADEntity entity)
        {
            try
            {
                // A null entity throws ArgumentNullException, which is not an
                // ApplicationException, so it ends in the generic error branch.
                if (entity == null) { throw new ArgumentNullException("nxModel"); }

                BeforeUpdating(entity);

                string sourceId = entity.SourceId;

                // The lookup is keyed by SourceId, so the root is requested by its SourceId.
                updater.UpdateProperties(sourceId);

            }
            catch (ApplicationException appEx)
            {
                UIHelper.ShowWarningMessage(appEx.Message, "Update error");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Model cannot be updated due to internal error.");
                UIHelper.ShowErrorMessage("Model cannot be updated due to internal error.", "Update error");
            }
        }

        public void UpdatePart(ICADEntity entity, string partNumber)
        {
            try
            {
                if (entity == null) { throw new ArgumentNullException("nxModel"); }

                BeforeUpdating(entity, partNumber);

                // Here the lookup holds only this entity, under the part number, matching the id
                // passed to the updater.
                updater.UpdateProperties(partNumber);
            }
            catch (ApplicationException appEx)
            {
                UIHelper.ShowWarningMessage(appEx.Message, "Update Error");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Model cannot be updated due to internal error.");
                UIHelper.ShowErrorMessage("Model cannot be updated due to internal error.", "Update error");
            }
        }

        private void BeforeUpdating(ICADEntity entity)
        {
            //Get configured for updating properties
            this.propertiesTemplate = ConfigurationHelper.GetUpdatePropertiesTemplate(configuration);
            // A Default template means no Update Properties list is configured, so the run stops
            // with a warning.
            if (this.propertiesTemplate == SelsaRix.ConfigurationStore.Models.BOMTemplate.Default)
            {
                throw new ApplicationException("Update CAD properties cannot proceed. You must define a list of properties to send from SelsaRix to CAD. Go to SelsaRix Settings->Advanced section and create an Update Properties list.");
            }

            //create a dictionary with parts using their local paths as a unique key
            nxComponents = new Dictionary<string, ICADEntity>();
            string sourceId = entity.SourceId;
            // The root goes in first, and later items with an equal SourceId are skipped. For
            // example, bolt.prt under two subassemblies is stored once, as bolt.prt_Default.
            nxComponents.Add(sourceId, entity);
            List<ICADEntity> collectedItems = new List<ICADEntity>();
            CollectItems(entity, collectedItems);

            foreach (ICADEntity item in collectedItems)
            {
                string directItemKey = item.SourceId;
                if (!nxComponents.ContainsKey(directItemKey))
                {
                    nxComponents.Add(directItemKey, item);
                }
            }
        }

        private void BeforeUpdating(ICADEntity partDoc, string partNumber)
        {
            this.propertiesTemplate = ConfigurationHelper.GetUpdatePropertiesTemplate(configuration);
            if (this.propertiesTemplate == SelsaRix.ConfigurationStore.Models.BOMTemplate.Default)
            {
                throw new ApplicationException("Update CAD properties cannot proceed. You must define a list of properties to send from SelsaRix to CAD. Go to the SelsaRix Settings->Advanced section and create an Update Properties list.");
            }

            //create a dictionary with parts using their local paths as a unique key
            nxComponents = new Dictionary<string, ICADEntity>();
            nxComponents.Add(partNumber, partDoc);
        }

        private void CollectItems(ICADEntity entity, List<ICADEntity> container)
        {
            if (entity == null)
            {
                return;
            }


            // Recursion stops at parts; each assembly's Items already lists each distinct child
            // file once.
            if (entity.Type != CADEntityType.Assembly)
            {
                return;
            }

            foreach (CADEntityInstance subentity in entity.Items)
            {
                container.Add(subentity.Entity);
                CollectItems(subentity.Entity, container);
            }

        }

        // Updater will call this delegate for every existing part if it needs to update
        private string UpdateNXProperty(string elementId, BOMProperty property)
        {
            // These names are never written. The check is case-sensitive, and a null return means
            // nothing was set.
            string[] excudedNames = new string[]
            {
               "Part Number",
               "Quantity",
               "Quantity On Hand",
               "Thumbnail image"
            };

            if (excudedNames.Contains(property.Name))
            {
                return null;
            }

            string propertyName = property.Name;      
            string propertyValue = property.Value;

            // handle Yes/No properties
            if (EBOMPropertyType.Boolean == property.Type)
            {
                // TRUE gives Yes, while false, 1 or an empty value gives No, so an empty boolean
                // is written as No rather than skipped below.
                propertyValue = string.Equals(propertyValue, "true", StringComparison.InvariantCultureIgnoreCase) ? "Yes" : "No";
            }

            ICADEntity nxEntity;
            if (!nxComponents.TryGetValue(elementId, out nxEntity))
            {
                ReportUpdateError("Element doesn't exist.", elementId, propertyName, propertyValue);
                return null;
            }

            if (!propertiesTemplate.ContainsProperty(propertyName))
            {
                ReportUpdateError("Property is not defined in the template.", elementId, propertyName, propertyValue);
                return null;
            }

            // Empty values are skipped rather than clearing the attribute.
            if (string.IsNullOrEmpty(propertyValue))
            {
                Log.Info("Updater.UpdateNXProperty(). '{0}' will not be created because its value is null or empty", propertyName);
                return null;
            }

            // Every lookup entry must be an NXEntityCADAdapter for this cast to give a part.
            NXOpen.Part nxpart = (nxEntity as NXEntityCADAdapter).GetNativeObject();
            // AttributeInformation is a value type, so when no title matches (ignoring case),
            // FirstOrDefault returns the default value with a null Title.
            NXOpen.NXObject.AttributeInformation prop = nxpart.GetUserAttributes().FirstOrDefault(a => string.Equals(a.Title, propertyName, StringComparison.InvariantCultureIgnoreCase));

            if (prop.Title == null)
            {
                // When creation is allowed, the method falls through and writes a new attribute.
                if (!configuration.AllowPropertyCreationIfNotExist)
                {
                    Log.Info("Updater.UpdateNXProperty(). '{0}' does not exist", propertyName);
                    return null;
                }
            }

            // StringValue property supports only text attributes
            NXOpen.NXObject.AttributeType type = NXOpen.NXObject.AttributeType.String;
            // An existing attribute keeps its NX type, with numeric types filled in from the parsed
            // value; a new attribute, or a numeric value that cannot be parsed, is written as String.
            int integerValue = 0;
            double realValue = 0;
            // An Integer attribute given 42 stays Integer with IntegerValue 42, but given 4.5 the
            // parse fails and it is written as String. A Real given 3.25 is kept, while 3,25 fails
            // under the invariant culture.
            if (prop.Type == NXOpen.NXObject.AttributeType.Integer
                ? int.TryParse(propertyValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out integerValue)
                : prop.Type == NXOpen.NXObject.AttributeType.Real
                    ? double.TryParse(propertyValue, NumberStyles.Float, CultureInfo.InvariantCulture, out realValue)
                    : prop.Type != NXOpen.NXObject.AttributeType.Invalid)
            {
                type = prop.Type;
            }

            // Option Now applies the change at once. The returned value is the one written, after
            // any Yes/No conversion.
            nxpart.SetUserAttribute(new NXOpen.NXObject.AttributeInformation
            {
                Title = propertyName,
                StringValue = propertyValue,
                IntegerValue = integerValue,
                RealValue = realValue,
                Type = type
            }, NXOpen.Update.Option.Now);
            return propertyValue;
        }

        private void AfterUpdating(object sender, object arg)
        {
            // Drops the lookup so entity references are not held between runs.
            nxComponents = null;
        }

        /// <summary>
        /// Applies the same excluded names and template check as UpdateNXProperty, but not its
        /// element or value checks, and returns true only for properties that pass both.
        /// </summary>
        private bool OnGetPropUpdateList(string elementId, BOMProperty property)
        {
            string[] excudedNames = new string[]
            {
               "Part Number",
               "Quantity",
               "Quantity On Hand",
               "Thumbnail image"
            };

            if (excudedNames.Contains(property.Name))
            {
                return false;
            }

            string propertyName = property.Name;
            string propertyValue = property.Value;

            if (!propertiesTemplate.ContainsProperty(propertyName))
            {
                ReportUpdateError("Property is not defined in the template.", elementId, propertyName, propertyValue);
                return false;
            }

            return true;
        }

        private void ReportUpdateError(string errorMessage, string elementName, string propertyName, string propertyValue)
        {
            // Logged as a single warning line naming the element, property, value and reason.
            string log = "Property synchronization Error. element:'" + elementName + ". name:'" + propertyName + "'. value:'" + propertyValue + "'. reason:'" + errorMessage + "'";
            Log.Warn(log);
        }
    }
}
