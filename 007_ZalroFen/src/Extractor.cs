/*
 * Each public command first checks that NX has a work part. It then wraps that part in an
 * NXEntityCADAdapter with an NXSerializerContext and passes them to SelsaRix components: the
 * dashboard for locating and choosing a catalog, UIImporter for saving an item or exporting a BOM,
 * PnGenerator for part numbers, and an updater for properties. The configuration read in the
 * constructor lives in a field. SaveItem and ExportBOM import with clones of it, while
 * GeneratePartNumber and UpdateProperties use it directly. ExportBOM can reload that field through
 * the settings action while its preview is open, so the import that follows uses the new values.
 */
using NXOpen;
using NXOpenUI;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer;
using SelsaRix.Importer.GeneratePartNumber;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;
using SelsaRix.UI;
using SelsaRix.UI.WPF.Dialogs;
using SelsaRix.Updater;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using SelsaRix.Dashboard;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;

namespace ZalroFen
{
    /// <summary>
    /// Runs each SelsaRix command against the current NX work part. A new instance is built per menu
    /// click, so the configuration loaded in the constructor reflects the stored settings at the
    /// moment of the click.
    /// </summary>
    class Extractor
    {
        /// <summary>
        /// Parent window handle given to the dashboard and importer dialogs.
        /// </summary>
        private readonly IntPtr nxHwnd;
        /// <summary>
        /// Runs only from ExportBOM's preview Settings callback, which reloads the stored
        /// configuration right after it returns.
        /// </summary>
        private readonly Action settings = null;
        private readonly Session session = null;
        private readonly ZalroFen.Models.NXConfigurationStore configStore = null;
        /// <summary>
        /// Not readonly because ExportBOM's Settings callback replaces it with a fresh read from
        /// the store; SaveItem and ExportBOM clone it, GeneratePartNumber and UpdateProperties use
        /// it as is.
        /// </summary>
        private ConfigurationModelNX configuration = null;

        public Extractor(IntPtr nxHwnd, Session session, Action settingsAction)
        {
            this.nxHwnd = nxHwnd;
            this.session = session;
            this.settings = settingsAction;
            configStore = new ZalroFen.Models.NXConfigurationStore();
            // Read once per instance, and the add-in builds a new instance for each menu click.
            configuration = configStore.GetConfiguration();
        }

        /// <summary>
        /// Guard called first by every public command, so no adapter is ever built over a missing
        /// work part; it shows a warning and returns false in that case.
        /// </summary>
        private bool DocumentExist()
        {
            if (session.Parts.Work == null)
            {
                SelsaRix.UI.UIHelper.ShowWarningMessage("Unable to detect active document. Please open any part or assembly and proceed.", "Warning", false);
                return false;
            }
            return true;
        }

        public void Locate()
        {
            if (!DocumentExist())
                return;

            // Locate reads the configuration again from the store instead of the field and assigns
            // it to the context, so the name and source id below follow that read.
            ConfigurationModelNX config = configStore.GetConfiguration();
            var entity = new ZalroFen.Models.NXEntityCADAdapter(session.Parts.Work);
            var nxContext = new ZalroFen.Models.NXSerializerContext(session)
            {
                Configuration = config
            };

            try
            {
                string entityName = nxContext.GetName(entity);
                string sourceId = nxContext.GetSourceID(entity);
                UIDashboard dashboard = new UIDashboard(nxHwnd, nxContext.SourceProductName, config);
                // Lets the dashboard start a BOM export through this instance's ExportBOM.
                dashboard.ExportBOM = ExportBOM;
                // Assemblies offer BOMs or catalogs matched by source id, parts offer catalogs
                // matched by name, and any other entity type does nothing.
                if (entity.Type == CADEntityType.Assembly)
                {
                    SelsaRixDocument selectedNode = dashboard.SelectBomOrCatalog(modelSourceIds: new List<string> { sourceId }, message: "", title: "Select BOM or Catalog to be opened:",
                        btnTitle: "Ok", enableButton: true, fileName: Path.GetFileName(entity.FilePath));
                    dashboard.NavigateToSelsaRix(selectedNode);
                }
                else if (entity.Type == CADEntityType.Part)
                {
                    SelsaRixDocument selectedNode = dashboard.SelectCatalog(entityName, "", "", "Select Catalog to be opened:");
                    dashboard.NavigateToSelsaRix(selectedNode);
                }
            }
            catch (Exception ex)
            {
                SelsaRix.InternalLogger.Log.Error("Extractor.Locate(). Error happened on attempt to locate current item, error: '{0}'", ex.Message);
                SelsaRix.UI.UIHelper.ShowWarningMessage("Error happened on attempt to locate current item, error: " + ex.Message, "", false);
            }
        }

        public void SaveItem()
        {
            if (!DocumentExist())
                return;

            try
            {
                // Working on a clone means forcing BOMtype to mBOM affects only this import and
                // leaves the field and the store unchanged.
                ConfigurationModel config = (ConfigurationModel)configuration.Clone();
                config.BOMtype = SelsaRix.ConfigurationStore.Enums.EBOMType.mBOM;
                ZalroFen.Models.NXSerializerContext nxContext
                    = new ZalroFen.Models.NXSerializerContext(session);
                var uiImporter = new UIImporter(nxHwnd, config, nxContext, DocumentPreparing);
                // Connection is checked, then access, before any entity or catalog dialog; if
                // either fails, the command returns without importing.
                if (!uiImporter.CheckConnection())
                    return;
                if (!uiImporter.CheckAccess())
                    return;

                ZalroFen.Models.NXEntityCADAdapter entity = new ZalroFen.Models.NXEntityCADAdapter(session.Parts.Work);
                string entityName = nxContext.GetName(entity);
                var dashboard = new UIDashboard(nxHwnd, nxContext.SourceProductName, config);
                string catalogName = dashboard.SelectCatalog(entityName, configuration.SelsaRixCatalog, entity);
                // A null or empty catalog name means no selection, so nothing is imported.
                if (string.IsNullOrEmpty(catalogName))
                    return;

                // Lets the importer persist a changed configuration through the store; the as-cast
                // passes null for any model that is not ConfigurationModelNX.
                uiImporter.SaveConfig = c =>
                {
                    configStore.SaveConfiguration(c as ConfigurationModelNX);
                };
                // The catalog is set on the importer's own configuration, which is the one Import
                // reads.
                uiImporter.Configuration.SelsaRixCatalog.Value = catalogName;

                uiImporter.Import();
            }
            catch (Exception ex)
            {
                SelsaRix.InternalLogger.Log.Error("Extractor.SaveItem(). Error happened on attempt to save item, error: '{0}'", ex.Message);
                SelsaRix.UI.UIHelper.ShowWarningMessage("Error happened on attempt to save item, error: " + ex.Message, "", false);
            }
        }

        public void ExportBOM()
        {
            if (!DocumentExist())
                return;

            try
            {
                // This clone only builds the importer; just before Import it is replaced with a
                // fresh clone of the field, which Settings may have reloaded in the meantime.
                ConfigurationModel config = (ConfigurationModel)configuration.Clone();
                ZalroFen.Models.NXSerializerContext nxContext
                    = new ZalroFen.Models.NXSerializerContext(session);

                var uiImporter = new UIImporter(nxHwnd, config, nxContext, DocumentPreparing);
                ZalroFen.Models.NXEntityCADAdapter entity = new ZalroFen.Models.NXEntityCADAdapter(session.Parts.Work);

                if (!uiImporter.CheckConnection())
                    return;
                if (!uiImporter.CheckAccess())
                    return;

                string sourceId = nxContext.GetSourceID(entity);
                int docCount = uiImporter.GetBOMDocumentsCountBySourceId(sourceId);
                // A negative count is logged and ends the command with no message shown; a count
                // of zero labels the button "Create BOM" and any positive count, such as 3, labels
                // it "Update BOM".
                if (docCount < 0)
                {
                    Log.Error("Extractor.ExportOpenDocument(). Error occured while fetching documents count, presumably license error.");
                    return;
                }

                // The preview receives delegates rather than values, so the configuration and
                // document name it shows are read when it asks and reflect any reload made through
                // Settings.
                var previewInfo = new ZalroFen.Models.NxPreviewInfo(GetConfiguration, DocumentName, docCount);
                var preview = new ImportPreviewForm(previewInfo, Settings,
                    docCount > 0 ? "Update BOM" : "Create BOM",
                    new LinkProvider(configuration).GetBoMUrl(entity, nxContext));
                // ShowDialog returns a nullable bool, and only true runs the import; false or null
                // skip it.
                if (preview.ShowDialog() == true)
                {
                    uiImporter.Configuration = (ConfigurationModel)configuration.Clone();
                    uiImporter.Import();
                }

                ConfigurationModel GetConfiguration()
                {
                    return configuration;
                }

                string DocumentName()
                {
                    // The current field is assigned before building the name, so the name follows
                    // reloaded settings.
                    nxContext.Configuration = configuration;
                    return nxContext.GetBoMDocumentName(entity);
                }

                // Runs the settings action passed to the constructor, then rereads the stored
                // configuration into the field used by GetConfiguration, DocumentName and the
                // final clone.
                void Settings()
                {
                    settings();
                    configuration = configStore.GetConfiguration();
                }
            }
            catch (Exception ex)
            {
                SelsaRix.InternalLogger.Log.Error(
                    "Extractor.SaveItem(). Error happened on attempt to export bom, error: '{0}'", ex.Message);
                SelsaRix.UI.UIHelper.ShowWarningMessage("Error happened on attempt to export bom, error: " + ex.Message, "", false);
            }
        }

        public void GeneratePartNumber()
        {
            if (!DocumentExist())
                return;

            // Part numbers are written only to PART storage.
            ZalroFen.Models.NXEntityCADAdapter entity = new ZalroFen.Models.NXEntityCADAdapter(session.Parts.Work);
            PnGenerator pn = new PnGenerator(configuration, new PropertyWriter());
            var result = pn.GeneratePartNumber(entity, new List<SelsaRix.ConfigurationStore.Enums.PartNumberStorage>
            {
                SelsaRix.ConfigurationStore.Enums.PartNumberStorage.PART
            }, true);
            // The field configuration is saved to the store only when generation reports success.
            if (result)
            {
                Log.Info("Extractor.GeneratePartNumber(). Attempting to save selected catalog.");
                configStore.SaveConfiguration(configuration);
            }
        }

        public void UpdateProperties()
        {
            if (!DocumentExist())
                return;

            try
            {
                ConfigurationModelNX config = (ConfigurationModelNX)configuration;
                var entity = new ZalroFen.Models.NXEntityCADAdapter(session.Parts.Work);
                SelsaRix.Updater.Updater updater = UpdaterProvider.GetUpdater(FormUtilities.GetDefaultParentWindowHandle().ToInt64(), entity, new ZalroFen.Models.NXSerializerContext(session) { Configuration = config }, configuration);
                Updater bomUpdater = new ZalroFen.Updater(configuration, updater);
                // Assemblies update the whole model, while parts pass the part number taken from
                // the updater as a PartUIUpdater; other entity types do nothing.
                if (entity.Type == CADEntityType.Assembly)
                {
                    bomUpdater.UpdateModel(entity);
                }
                else if (entity.Type == CADEntityType.Part)
                {
                    var partUI = updater as SelsaRix.Updater.PartUIUpdater;
                    bomUpdater.UpdatePart(entity, partUI.PartNumber);
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged, with no warning shown to the user.
                SelsaRix.InternalLogger.Log.Error("Extractor.UpdateProperties(). Failed to perform properties update: '{0}'", ex.Message);
            }
        }

        /// <summary>
        /// As an iterator, the adapter is created when the importer enumerates it, so it wraps the
        /// work part at that moment; the sequence always yields exactly one entity.
        /// </summary>
        private IEnumerable<ICADEntity> DocumentPreparing(Importer importer)
        {
            yield return new ZalroFen.Models.NXEntityCADAdapter(session.Parts.Work);
        }
    }
}
