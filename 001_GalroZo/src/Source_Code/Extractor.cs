/*
 * Connects host CAD commands to the SelsaRix service: generating part numbers, creating or
 * updating a BOM, building a part catalog from a library, and opening the matching SelsaRix
 * document for the current project. A single static configuration store is created and loaded in
 * the static constructor and is shared by every instance and by the static callbacks handed to
 * UIHelper and the settings windows. Each command first makes sure the user is logged in, then
 * builds a UIImporter and runs its connection, access and license checks in that order, restarting
 * the whole command when the license check fails. A team configuration from the server may replace
 * the locally cloned configuration. The kind of the current document (DATABASELIB, SCHLIB,
 * INTLIBRARY or anything else) decides which entity, reader and property writer are used, and the
 * entity handlers given to UIImporter are only called back when Import runs.
 */
namespace GalroZo.Source_Code
{
    using System;
    using System.Collections.Generic;
    using System.Data.OleDb;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Interop;

    using GalroZo.UI;
    using SelsaRix.ConfigurationStore;
    using SelsaRix.ConfigurationStore.Enums;
    using SelsaRix.ConfigurationStore.Models;
    using SelsaRix.Dashboard;
    using SelsaRix.Importer;
    using SelsaRix.InternalLogger;
    using SelsaRix.GarmeTia;
    using SelsaRix.GarmeTia.Models.SelsaRixDocument;
    using SelsaRix.Serializer;
    using SelsaRix.Serializer.Model;
    using SelsaRix.UI;
    using SelsaRix.UI.Previews;
    using SelsaRix.UI.WPF.Dialogs;
    using SelsaRix.UI.WPF.SettingsWindow;
    using GalroZo.Source_Code.GeneratePartNumber;
    using GalroZo.Source_Code.InfoReader;
    using GalroZo.Source_Code.Models;
    using SCH;

    /// <summary>
    /// Creating an instance sets UIHelper's parent window and callbacks, so one must exist before
    /// UIHelper opens property or settings dialogs that rely on them.
    /// </summary>
    internal class Extractor
    {
        /// <summary>
        /// Shared by all instances and static members; commands that need a separate working copy
        /// create their own ConfigurationStore and clone its configuration instead of editing this
        /// one.
        /// </summary>
        private static readonly ConfigurationStore<ConfigurationModelAltium> configStore;

        /// <summary>
        /// Holds the table selection made in CreateCatalog and is read later by
        /// CatalogCreationHandler and the catalog preview. It keeps its previous value when the
        /// current document is not a database library, and is null until a selection has been made
        /// on this instance.
        /// </summary>
        private IEnumerable<string> dbTables;

        /// <summary>
        /// The store is created and loaded before Log.Init because the logger takes its folder and
        /// level from the store, and the first log line needs the logger.
        /// </summary>
        static Extractor()
        {
            configStore = new ConfigurationStore<ConfigurationModelAltium>();
            LoadConfiguration();
            Log.Init(configStore.ConfigurationFolder, configStore.LogLevel);
            Log.Info("Extractor.Extractor(). Launching Altium Add-In. SelsaRix Add-In Version: '{0}', Altium Version '{1}'", SelsaRix.GarmeTia.Utils.GetExtractorVersion(), Source_Code.Utils.GetProductVersion());
            // With no client the null-conditional skips registration, so no shutdown handling
            // takes place. Any exception while deleting the license session is swallowed so that
            // host shutdown is never interrupted by this handler.
            DXP.GlobalVars.Client?.RegisterNotificationHandler(new NotificationHandler("altium.dxp.shutdown", () =>
            {
                try
                {
                    SelsaRix.Importer.Helpers.Utils.DeleteLicenseSession(GetConfigStore().GetConfiguration(), SaveSettings);
                }
                catch (Exception)
                {
                }
            }));
        }
	
        /// <summary>
        /// Hands ExtractProperties and SaveSettings to UIHelper as callbacks, so property editors
        /// and settings dialogs opened elsewhere fill and persist through this class.
        /// </summary>
        public Extractor()
        {
            UIHelper.SetParentWindow(new IntPtr(DataManager.GetMainWindowHandle()));
            UIHelper.PropertiesExtractor = ExtractProperties;
            UIHelper.SaveSettings = SaveSettings;
        }

        #region Generate Part Nubmer logic

        /// <summary>
        /// Chooses one of three paths from the current document kind: database library tables, a
        /// schematic library, or otherwise the project or open document as an assembly. Every path
        /// that reaches its end persists the working configuration with SaveSettings.
        /// </summary>
        public void GeneratePartNumber()
        {
            // A cancelled login window ends the command; after a successful login the shared store
            // is reloaded so the new credentials are used below.
            if (!SelsaRix.GarmeTia.Utils.IsLoggedIn(configStore.Configuration))
            {
                if (!OnShowLoginWindow())
                    return;

                LoadConfiguration();
            }

            // UI related to license, configuration should be launched on main thread
            var cfgStore = new ConfigurationStore<ConfigurationModelAltium>();
            // The working configuration is a clone, so changes made during generation reach the
            // store only through SaveSettings at the end of each path.
            var cfg = cfgStore.GetConfiguration().Clone() as ConfigurationModelAltium;
            // This importer is used only for the checks and team settings below; its entity
            // handler returns an empty list because no import runs here.
            var importer = new UIImporter(DataManager.GetMainWindowHandle(), configStore.GetConfiguration(), new AltiumSerializerContext(), i => new List<ICADEntity>());
            if (!importer.CheckConnection())
            {
                return;
            }
            if (!importer.CheckAccess())
            {
                return;
            }
            // The callback persists a newly activated license through SaveSettings1. When the
            // check fails the command starts over from the top, so login, connection and access
            // are checked again.
            if (!importer.CheckLicense((license, tmpConfig) => { SelsaRix.Importer.Helpers.Utils.HandleLicenseActivation(license, cfgStore.GetConfiguration(), tmpConfig, SaveSettings1); }))
            {
                GeneratePartNumber();
                return;
            }

            var licenseNotYetActivated = false;
            var appDashboard = new UIDashboard(DataManager.GetMainWindowHandle(), Properties.Resources.SourceProductName, cfg);
            // When a team configuration exists and applies, it replaces the working configuration,
            // and licenseNotYetActivated becomes true exactly when the license did not come from
            // the global configuration.
            var teamConfig = importer.GetTeamSettings<ConfigurationModelAltium>(cfg.UserLogin, out var licenseIsGlobalConfig);
            if (teamConfig != null)
            {
                // A failed application of team settings aborts the command before anything is
                // written.
                if (!importer.ApplyTeamSettings(teamConfig, appDashboard, licenseIsGlobalConfig))
                    return;

                licenseNotYetActivated = !licenseIsGlobalConfig;
                cfg = teamConfig;
            }

            // With no open document both values are null; String.Equals then returns false for
            // both library kinds, so control falls through to the assembly path with a project
            // reader.
            EDP.IDocument currentDoc = DataManager.GetCurrentDocument();
            string currentDocType = currentDoc?.DM_DocumentKind();

            if (String.Equals(currentDocType, "DATABASELIB", StringComparison.InvariantCultureIgnoreCase))
            {
                // Generate part number for DBLib tables
                IIntegratedLibraryManager intLibManager = EDP.Utils.LoadIntegratedLibraryManager();
                // The database library is looked up among the libraries known to the integrated
                // library manager by the document's full path.
                EDP.IDatabaseLibDocument dbLib = IIntegratedLibraryManagerHelper.GetAvailableDBLibDocAtPath(intLibManager, currentDoc.DM_FullPath());

                // Database must have a connection, otherwise throw error
                if (!DbLibCheckConnectionUI(currentDoc, dbLib))
                {
                    return;
                }

                // Installation is required before table names and existing part numbers can be
                // read from the library.
                if (!new PropertiesExtractor().InstallIntLibIfNotInstalled(currentDoc))
                {
                    UIHelper.ShowWarningMessage("Failed to install library for document '" + currentDoc.DM_FileName() + "'.", "Installation failure");
                    return;
                }

                // A null result means the selection dialog was cancelled, and the command ends
                // without saving.
                var tablesInDbLib = DbLibTablesView.ShowTableSelectionDialog(currentDoc, GetConfigStore().Configuration);
                if (tablesInDbLib == null) return;

                // The flag switches the prompt text to the part-number warning instead of the
                // export warning.
                ShowSavePromptForDirtyFile(currentDoc, true); // check for dirty document - save required for part number generation

                // The connection string is read again here even though the connection check above
                // already opened it, and an empty string stops the command with a warning.
                string connectString = dbLib.GetConnectionString();
                if (string.IsNullOrEmpty(connectString))
                {
                    UIHelper.ShowWarningMessage("Failed to retrieve connection string for '" + currentDoc.DM_FileName() + "'.", "Connection string error");
                    return;
                }

                // Upload part numbers for wanted tables
                using (OleDbConnection dbConn = new OleDbConnection(connectString))
                {
                    dbConn.Open();

                    // OptionalMessage carries the part numbers already present in the selected
                    // tables, as returned by PropertiesExtractor.
                    var pnGenerator = new PnGenerator(cfg, new DbLibPropertyWriter(dbConn, cfg), licenseNotYetActivated)
                    {
                        PART_NUMBER = cfg.PartNumberProperty,
                        OptionalMessage = new PropertiesExtractor().GetDbLibPartNumbersForTables(currentDoc, tablesInDbLib),
                    };

                    var catalogEntity = new AltiumDbLibDocumentEntity(currentDoc, dbLib, tablesInDbLib, cfg);
                    // Part numbers are stored only in the Bom storage kind.
                    pnGenerator.GeneratePartNumber(catalogEntity, new List<PartNumberStorage> { PartNumberStorage.Bom });
                }

                // Persists the working configuration, which may be the team configuration applied
                // above.
                SaveSettings(cfg);
                return;
            }
            if (String.Equals(currentDocType, "SCHLIB", StringComparison.InvariantCultureIgnoreCase))
            {
                // Generation only runs on a library that compiles; otherwise the failure is logged
                // and shown, and settings are still saved.
                if (currentDoc.DM_Compile())
                {
                    var pnGenerator = new PnGenerator(cfg, new SchLibPropertyWriter(), licenseNotYetActivated)
                    {
                        PART_NUMBER = cfg.PartNumberProperty,
                        GenerationTarget = "schematic library",
                    };
                    var currentDocumentEntity = new AltiumDocumentEntity(currentDoc);                    
                    // The document is flagged modified only when the generator reports success, so
                    // the host asks the user to save the newly written properties.
                    if (pnGenerator.GeneratePartNumber(currentDocumentEntity, new List<PartNumberStorage> { PartNumberStorage.Bom }))
                    {                        
                        DataManager.SetIsModified(currentDoc);                                                
                    }                    
                }
                else
                {
                    Log.Warn("Extractor.GeneratePartNumber(). Failed to compile '{0}' library", currentDoc.DM_FileName());
                    UIHelper.ShowWarningMessage("Failed to compile '" + currentDoc.DM_FileName() + "' library", "Compilation failure");
                }

                SaveSettings(cfg);
                return;
            }
            // Reached only for non-library documents: when the part number property is the item
            // identifier, generation is refused with a warning and nothing is saved.
            if (String.Equals(cfg.PartNumberProperty, Source_Code.Utils.ItemID, StringComparison.OrdinalIgnoreCase))
            {
                UIHelper.ShowWarningMessage(Properties.Resources.msg_unableToGeneratePartNumbers, Properties.Resources.title_unableToGeneratePartNumbers);
                return;
            }
            
            var prj = DataManager.GetCurrentProject();
            // The project reader is used when no document is open; any open document switches to a
            // reader scoped to that document within the project.
            IInfoReader infoReader = new ProjectInfoReader(prj);
            if (currentDoc != null)
            {
                infoReader = new DocumentInfoReader(currentDoc, prj);
            }
            ICADEntity entity = new AltiumAssemblyEntity(cfg, infoReader);

            var propertyWriter = new PropertyWriter(cfg);
            // The serializer context receives the same working configuration so that identifiers
            // it derives match what the generator uses.
            var pnGeneratorForAssembly = new PnGenerator(cfg, propertyWriter, licenseNotYetActivated)
            {
                PART_NUMBER = cfg.PartNumberProperty,
                OptionalMessage = new Dictionary<string, string>(),
                Context = new AltiumSerializerContext
                {
                    Configuration = cfg
                }
            };

            // Team settings are written back through the generator's API only when generation
            // succeeds.
            if (pnGeneratorForAssembly.GeneratePartNumber(entity, new List<PartNumberStorage> { PartNumberStorage.Bom }, true))
            {
                SelsaRix.GarmeTia.Utils.SaveTeamSettings(pnGeneratorForAssembly._api, cfg);
            }

            // Documents changed by the property writer are flagged modified so the host offers to
            // save them; ones already modified are skipped, and the others are loaded from the
            // server first before being flagged.
            foreach (var filePath in propertyWriter.ModifiedDocuments)
            {
                var doc = DataManager.GetDocumentByPath(filePath);
                if (DataManager.GetIsModified(doc))
                    continue;

                DataManager.TryLoadServerDocument(doc);
                DataManager.SetIsModified(doc);
            }
            SaveSettings(cfg);
        }

        #endregion

        public static ConfigurationStore<ConfigurationModelAltium> GetConfigStore()
        {
            return configStore;
        }

        /// <summary>
        /// GetConfiguration is called only for its effect on the shared store; the returned model
        /// is discarded.
        /// </summary>
        public static void LoadConfiguration()
        {
            configStore.GetConfiguration();
        }

        /// <summary>
        /// The model is cast with as, so a model that is not a ConfigurationModelAltium reaches
        /// SaveConfiguration as null.
        /// </summary>
        public static void SaveSettings(ConfigurationModel config)
        {
            GetConfigStore().SaveConfiguration(config as ConfigurationModelAltium);
        }
		
        #region Structure Part Nubmer logic
		
        /// <summary>
        /// Same as SaveSettings but returns the store's result, for callers such as
        /// HandleLicenseActivation that need a boolean-returning save delegate.
        /// </summary>
        public static bool SaveSettings1(ConfigurationModel config)
        {
            return GetConfigStore().SaveConfiguration(config as ConfigurationModelAltium);
        }

        #endregion

		
        /// <summary>
        /// Appends to the caller's collection without clearing it. The project is compiled first if
        /// needed so property lists reflect current state. Any exception is logged and swallowed,
        /// so the collection may be left partly filled.
        /// </summary>
        public static void ExtractProperties(ICollection<string> properties)
        {
            // This method is called every time property editor is opened
            try
            {
                var project = DataManager.GetCurrentProject();
                if (project.DM_NeedsCompile())
                {
                    project.DM_Compile();
                }
                string docType = DataManager.GetCurrentDocumentType();
                // Schematic and integrated libraries are compiled before reading so that their
                // component properties are current; database libraries are read without compiling.
                if (String.Equals(docType, "SCHLIB", StringComparison.InvariantCultureIgnoreCase))
                {
                    var currentDoc = DataManager.GetCurrentDocument();
                    currentDoc.DM_Compile();

                    foreach (string p in new PropertiesExtractor().GetProperties(currentDoc))
                        properties.Add(p);
                }
                else if (String.Equals(docType, "INTLIBRARY", StringComparison.InvariantCultureIgnoreCase))
                {
                    var currentDoc = DataManager.GetCurrentDocument();
                    currentDoc.DM_Compile();

                    foreach (string p in new PropertiesExtractor().GetIntLibProperties(currentDoc))
                        properties.Add(p);
                }
                else if (String.Equals(docType, "DATABASELIB", StringComparison.InvariantCultureIgnoreCase))
                {
                    var currentDoc = DataManager.GetCurrentDocument();
                    foreach (string p in new PropertiesExtractor().GetDbLibProperties(currentDoc))
                    {
                        properties.Add(p);
                    }
                }
                else
                {
                    // InFilterContext is a one-shot flag: when set, properties come from the whole
                    // project, and it is cleared so the next call takes the normal path.
                    if (UIHelper.InFilterContext)
                    {                        
                        foreach (string p in new PropertiesExtractor().GetProperties(project, false))
                            properties.Add(p);

                        UIHelper.InFilterContext = false;
                        return;
                    }

                    var document = DataManager.GetCurrentDocument();
                    // Unless the current document is a schematic, properties are taken from the
                    // project's top-level physical document instead.
                    if (String.Equals(docType, "SCH", StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        document = EDP.IProjectHelper.DM_TopLevelPhysicalDocument(project);
                    }
                    var schProjectExtractor = new SCHPropertiesExtractor();
                  
                    foreach (string p in schProjectExtractor.GetPropertiesFromAllLibrariesInSchematicDocuments(document, project))
                        properties.Add(p);
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Extractor.ExtractProperties(). Failed to retrieve properties. Message: '{0}'", ex.Message);
            }
        }

        #region Locate In SelsaRix
        /// <summary>
        /// Resolves the SelsaRix document linked to the current project or open schematic and
        /// navigates the dashboard to the one the user picks.
        /// </summary>
        public void LocateInSelsaRix()
        {
            if (!SelsaRix.GarmeTia.Utils.IsLoggedIn(configStore.Configuration))
            {
                if (!OnShowLoginWindow())
                    return;

                LoadConfiguration();
            }

            uint mainWindowHandle = DataManager.GetMainWindowHandle();
            // Unlike the other commands this configuration is not cloned; it is used for the
            // dashboard and for the configuration error dialog.
            var cfgStore = new ConfigurationStore<ConfigurationModelAltium>();
            var cfg = cfgStore.GetConfiguration();

            var context = new AltiumSerializerContext();
            string sourceId; //parent source id (can be both : altium or swp )
            try
            {
                // UI related to license, configuration should be launched on main thread
                var licenseManager = new UIImporter(mainWindowHandle, configStore.GetConfiguration(), new AltiumSerializerContext(), i => new List<ICADEntity>());
                if (!licenseManager.CheckConnection())
                {
                    return;
                }
                if (!licenseManager.CheckAccess())
                {
                    return;
                }
                // On a failed license check the command restarts itself, repeating login and
                // connection checks.
                if (!licenseManager.CheckLicense((license, tmpConfig) => { SelsaRix.Importer.Helpers.Utils.HandleLicenseActivation(license, cfgStore.GetConfiguration(), tmpConfig, SaveSettings1); }))
                {
                    LocateInSelsaRix();
                    return;
                }

                UIDashboard dashboard = new UIDashboard(mainWindowHandle, Properties.Resources.SourceProductName, cfg);

                // Lets the dashboard start a BOM import through this instance's Import command.
                dashboard.ExportBOM = Import;
					
                string docName = DataManager.GetCurrentProject().DM_ProjectFileName();
                var currentDoc = DataManager.GetCurrentDocument();

                // With no open document the kind becomes empty, so the schematic branch is skipped
                // and DocumentId stays null.
                var documentKind = currentDoc?.DM_DocumentKind() ?? string.Empty;
                string DocumentId = null;
                // For an open schematic the search also uses the schematic's own source id, and
                // the displayed name becomes the schematic file name instead of the project file
                // name.
                if (documentKind.Equals("SCH", StringComparison.InvariantCultureIgnoreCase))
                {
                    //get source id from cosmo to search the sub-genercy in the bom(if exists)
                    var altSchIn = new AltiumDocumentEntity(currentDoc);
                    DocumentId = context.GetSourceID(altSchIn);
                    docName = currentDoc.DM_FileName();
                }
					
                var prj = DataManager.GetCurrentProject();
                string projectSourceId = new ProjectInfoReader(prj).GetSourceId();
                // The project source id read from the project is combined with the project path by
                // the context to produce the id searched for.
                sourceId = context.GetSourceID(projectSourceId, prj.DM_ProjectFullPath());

				// Both ids are passed as candidates, and the first is null when no schematic is
				// open; only the file-name part of docName is shown.
				SelsaRixDocument selectedDoc = dashboard.SelectBomOrCatalog(new List<string> {DocumentId, sourceId}, "", "Select BOM or Catalog to be opened:", "Ok", true, Path.GetFileName(docName));

                //we open the selected doc - while the arg is the source id.
                dashboard.NavigateToSelsaRix(selectedDoc);
            }
            catch (APIUnauthorizedException)
            {
                // An authorization failure opens the configuration error dialog so credentials can
                // be corrected; any other exception is only logged.
                UIHelper.ShowConfigurationError(SelsaRix.UI.Properties.Resources.msg_AuthTitle, SelsaRix.UI.Properties.Resources.msg_AuthDetailsWrong, cfg);
            }
            catch (Exception ex)
            {
                Log.Warn("Extractor. LocateInSelsaRix(). Message: {0}", ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Creates or updates a BOM for the current project or document after a preview dialog in
        /// which the user confirms and may change settings.
        /// </summary>
        public void Import()
        {

            if (!SelsaRix.GarmeTia.Utils.IsLoggedIn(configStore.Configuration))
            {
                if (!OnShowLoginWindow())
                    return;

                LoadConfiguration();
            }

            var cfgStore = new ConfigurationStore<ConfigurationModelAltium>();
            var cfg = cfgStore.GetConfiguration().Clone() as ConfigurationModelAltium;
            // The BOM type is forced to General on this clone, whatever the stored configuration
            // holds.
            cfg.BOMtype = EBOMType.General;
            var mainWindowHandle = DataManager.GetMainWindowHandle();
            UIDashboard dashboard = new UIDashboard(mainWindowHandle, Properties.Resources.SourceProductName, cfg);
            var assemblyContext = new AltiumSerializerContext();
            
            // OnBOMCreateHandlerDocument is only invoked later, when importer.Import enumerates
            // the entities to upload.
            var importer = new UIImporter(mainWindowHandle, cfg, assemblyContext, OnBOMCreateHandlerDocument);
            if (!importer.CheckConnection())
            {
                return;
            }
            if (!importer.CheckAccess())
            {
                return;
            }
            if (!importer.CheckLicense((license, tmpConfig) => { SelsaRix.Importer.Helpers.Utils.HandleLicenseActivation(license, cfgStore.GetConfiguration(), tmpConfig, SaveSettings1); }))
            {
                Import();
                return;
            }

            var teamConfig = importer.GetTeamSettings<ConfigurationModelAltium>(cfg.UserLogin, out var licenseIsGlobalConfig);
            if (teamConfig != null)
            {
                if (!importer.ApplyTeamSettings(teamConfig, dashboard, licenseIsGlobalConfig))
                    return;

                cfg = teamConfig;
            }

            // The source id and part number of this entity decide whether a BOM already exists and
            // what name the preview shows.
            var entity = new AltiumAssemblyEntity(cfg, GetInfoReaderForCurrentContext());
            var sourceId = assemblyContext.GetSourceID(entity);
            var bomPartNumber = assemblyContext.GetName(entity);

            var bomDocumentsCount = importer.GetBOMDocumentsCountBySourceId(sourceId);
            // Any existing BOM for the source id turns the action into an update: for example a
            // count of 2 gives "Update BOM", a count of 0 gives "Create BOM".
            var actionButtonText = bomDocumentsCount > 0 ? "Update BOM": "Create BOM";
            var cosmosLink = new LinkProvider(cfg).GetBoMUrl(sourceId, assemblyContext);
            var partNumber = bomPartNumber;

            // The preview reads the configuration through a lambda each time, so changes saved
            // from its settings window are seen before the user confirms.
            var preview = new ImportPreviewForm(new AltiumPreviewInfo(() => cfgStore.GetConfiguration(), () => partNumber, bomDocumentsCount, DataManager.GetCurrentProjectVariantName()),
                OnShowSettings, actionButtonText, cosmosLink);
            // Setting the owner to the host main window keeps the WPF preview modal over the host
            // application.
            new WindowInteropHelper(preview)
            {
                Owner = new IntPtr(DataManager.GetMainWindowHandle())
            };
            bool? exportOptionChoosen = preview.ShowDialog();
            if (exportOptionChoosen == true)
            {
                // After confirmation the configuration is read and cloned again from the store so
                // settings saved in the preview take effect, and it is pushed into both the
                // importer and the context.
                cfg = cfgStore.GetConfiguration().Clone() as ConfigurationModelAltium;
                cfg.BOMtype = EBOMType.General;
                
                importer.Configuration = cfg;
                assemblyContext.Configuration = cfg;

                TemplateInfo templateInfo = null;
                // When the host's BOM settings are used, temporary templates are installed just
                // for this import and removed right after it, restoring the previously selected
                // template names.
                if (cfg.UseAltiumBillOfMeterialSettings)
                {
                    templateInfo = InitTemplates(cfg);
                }
                importer.Import();
                if (cfg.UseAltiumBillOfMeterialSettings)
                {
                    RemoveTemplates(cfg, templateInfo);
                }
            }

        }

        /// <summary>
        /// Uploads the current library as a SelsaRix part catalog; for database libraries the user
        /// also chooses which tables to include.
        /// </summary>
        public void CreateCatalog()
        {
            if (!SelsaRix.GarmeTia.Utils.IsLoggedIn(configStore.Configuration))
            {
                if (!OnShowLoginWindow())
                    return;

                LoadConfiguration();
            }

            var cfgStore = new ConfigurationStore<ConfigurationModelAltium>();
            var cfg = (ConfigurationModel)cfgStore.GetConfiguration().Clone();
            // The catalog type is set on the clone, and set again on the fresh clone after the
            // preview is confirmed.
            cfg.BOMtype = EBOMType.PartCatalog;

            uint mainWindowHandle = DataManager.GetMainWindowHandle();
            var assemblyContext = new AltiumSerializerContext();
            var appDashboard = new UIDashboard(mainWindowHandle, Properties.Resources.SourceProductName, cfg);
            var importer = new UIImporter(mainWindowHandle, cfg, assemblyContext, CatalogCreationHandler);
            if (!importer.CheckConnection())
            {
                return;
            }
            if (!importer.CheckAccess())
            {
                return;
            }
            if (!importer.CheckLicense((license, tmpConfig) => { SelsaRix.Importer.Helpers.Utils.HandleLicenseActivation(license, cfgStore.GetConfiguration(), tmpConfig, SaveSettings1); }))
            {
                CreateCatalog();
                return;
            }

            var teamConfig = importer.GetTeamSettings<ConfigurationModelAltium>(cfg.UserLogin, out var licenseIsGlobalConfig);
            if (teamConfig != null)
            {
                if (!importer.ApplyTeamSettings(teamConfig, appDashboard, licenseIsGlobalConfig))
                    return;

                cfg = teamConfig;
            }
            var doc = DataManager.GetCurrentDocument();
            // For database libraries the connection is checked and the library installed before
            // tables can be listed and selected.
            if (doc.DM_DocumentKind() == "DATABASELIB")
            {
                // Installing choosen library
                IIntegratedLibraryManager intLibManager = EDP.Utils.LoadIntegratedLibraryManager();
                EDP.IDatabaseLibDocument dbLib = IIntegratedLibraryManagerHelper.GetAvailableDBLibDocAtPath(intLibManager, doc.DM_FullPath());

                // Database must have a connection, otherwise throw error
                if (!DbLibCheckConnectionUI(doc, dbLib))
                {
                    return;
                }

                if (!new PropertiesExtractor().InstallIntLibIfNotInstalled(doc))
                {
                    UIHelper.ShowWarningMessage("Failed to install library for document '" + doc.DM_FileName() + "'.", "Installation failure");
                    return;
                }

                new PropertiesExtractor().GetDbLibTableNames(doc);

                // The previously saved database and table choices are offered to the dialog as
                // defaults.
                List<string> selectedTables = (cfg as ConfigurationModelAltium)?.SelectedTables;
                string selectedDatabase = (cfg as ConfigurationModelAltium)?.SelectedDatabase;
                dbTables = DbLibTablesView.ShowTableSelectionDialog(doc, cfg, selectedTables, selectedDatabase);

                // A null selection means the dialog was cancelled and no catalog is created.
                if (dbTables == null) return;

                // The selection is saved in the store so the next catalog run offers the same
                // database and tables.
                cfgStore.GetConfiguration().SelectedDatabase = doc.DM_FileName();
                cfgStore.GetConfiguration().SelectedTables = dbTables.ToList();
                cfgStore.SaveConfiguration();
            }
            else if (String.Equals(doc.DM_DocumentKind(), "INTLIBRARY", StringComparison.InvariantCultureIgnoreCase))
            {
                // An integrated library that cannot be installed stops the command with only a log
                // entry, no message to the user.
                if (!new PropertiesExtractor().InstallIntLibIfNotInstalled(doc))
                {
                    Log.Warn("Extractor.CreateCatalog(). Library '{0}' is not installed", doc.DM_FullPath());
                    return;
                }
            }
            ShowSavePromptForDirtyFile(doc);

            // No part number or BOM count applies to a catalog, so the preview gets a null name
            // provider, a count of 0, and the selected tables with the database name.
            var preview = new ImportPreviewForm(new AltiumPreviewInfo(() => cfgStore.GetConfiguration(), () => null, 0, null, tables: dbTables, databaseName: doc.DM_FileName()),
                OnShowSettings, "Create/Update", string.Empty);
            new WindowInteropHelper(preview)
            {
                Owner = new IntPtr(DataManager.GetMainWindowHandle())
            };
            bool? exportOptionChoosen = preview.ShowDialog();
            if (exportOptionChoosen == true)
            {
                cfg = (ConfigurationModel)cfgStore.GetConfiguration().Clone();
                cfg.BOMtype = EBOMType.PartCatalog;
                assemblyContext.Configuration = cfg;

                importer.Configuration = cfg;
                importer.Import();
            }
        }

        /// <summary>
        /// Wraps DbLibCheckConnection and tells the user when the library's database cannot be
        /// reached; callers stop on false.
        /// </summary>
        private bool DbLibCheckConnectionUI(EDP.IDocument document, EDP.IDatabaseLibDocument dbLib)
        {
            if (!DbLibCheckConnection(dbLib))
            {
                UIHelper.ShowWarningMessage("Looks like you are not connected to the database " + document.DM_FileName() + ". Please, check that your connection string is correct.", "Connection failure");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any exception during open counts as not connected. On success the connection is closed
        /// again, as the check only needs it to open.
        /// </summary>
        private bool DbLibCheckConnection(EDP.IDatabaseLibDocument dbLib)
        {
            string connectString = dbLib.GetConnectionString();
            OleDbConnection dbConn = null;
            bool connected = false;

            try
            {
                dbConn = new OleDbConnection(connectString);
                dbConn.Open();
                connected = true;
                dbConn.Close();
            }
            catch
            {
                if (dbConn != null) dbConn.Close();
            }
            return connected;
        }

        /// <summary>
        /// Prompts only when the document has unsaved changes and saves it on Yes. The flag picks
        /// the part-number wording over the export wording. Any exception is logged and not
        /// rethrown, so the caller carries on with the last saved file.
        /// </summary>
        private void ShowSavePromptForDirtyFile(EDP.IDocument document, bool partNumberGeneration = false)
        {
            try
            {
                const string preItemDataMessage = "Please note, unsaved changes will not be exported to SelsaRix!";
                const string preItemDataMessagePartNumberGeneration = "Please note, unsaved changes might cause issue during part number generation.";
                var preItemDataMessageToDisplay = partNumberGeneration
                    ? preItemDataMessagePartNumberGeneration
                    : preItemDataMessage;

                if (DataManager.GetIsModified(document) &&
                    UIHelper.ShowYesNoDialog(DataManager.GetMainWindowHandle(),
                            "There are unsaved changes in the file " + document.DM_FileName() + ". Do you want to save changes?\n\n\n" + preItemDataMessageToDisplay,
                            "[SelsaRix] - Save required"))
                {
                    DataManager.Save(document);
                }

            }
            catch (Exception exc)
            {
                Log.Error("Extractor.ShowSavePromptForDirtyFile(). Failed to save with message '{0}'", exc.Message);
            }
        }

        /// <summary>
        /// Iterator run lazily by the importer. A database library yields its table entity and an
        /// integrated library its library entity; the final document entity is yielded for every
        /// kind, so library documents produce two entities and any other document one.
        /// </summary>
        private IEnumerable<ICADEntity> CatalogCreationHandler(Importer i)
        {
            EDP.IDocument currentDocument = DataManager.GetCurrentDocument();
            if (currentDocument.DM_DocumentKind() == "DATABASELIB")
            {
                var intLibManager = EDP.Utils.LoadIntegratedLibraryManager();
                var dbLib = IIntegratedLibraryManagerHelper.GetAvailableDBLibDocAtPath(intLibManager, currentDocument.DM_FullPath());
                // If the library is not yet known to the manager it is installed from the document
                // path and looked up again.
                if (dbLib == null) // Lib is not installed
                {
                    Log.Warn("Extractor.CatalogCreationHandler(). Failed to obtain reference to dblib.");
                    intLibManager.InstallLibrary(currentDocument.DM_FullPath());
                    dbLib = IIntegratedLibraryManagerHelper.GetAvailableDBLibDocAtPath(intLibManager, currentDocument.DM_FullPath());
                }

                // Uses the tables chosen earlier in CreateCatalog and the shared store's
                // configuration rather than the command's working clone.
                yield return new AltiumDbLibDocumentEntity(currentDocument, dbLib, dbTables, configStore.GetConfiguration());
            }
            else if (String.Equals(currentDocument.DM_DocumentKind(), "INTLIBRARY", StringComparison.InvariantCultureIgnoreCase))
            {
                yield return new AltiumIntLibDocumentEntity(currentDocument, EDP.Utils.LoadIntegratedLibraryManager());
            }
            yield return new AltiumDocumentEntity(currentDocument);
        }

        /// <summary>
        /// Entity handler for BOM import, run when the importer enumerates it; it picks the same
        /// reader as GetInfoReaderForCurrentContext and builds the assembly from a freshly loaded
        /// configuration.
        /// </summary>
        private IEnumerable<ICADEntity> OnBOMCreateHandlerDocument(Importer i)
        {
            var prj = DataManager.GetCurrentProject();
            if (prj.DM_NeedsCompile())
            {
                prj.DM_Compile();
            }

            var currentDoc = DataManager.GetCurrentDocument();
            string docType = currentDoc?.DM_DocumentKind() ?? string.Empty;

            IInfoReader infoReader = new ProjectInfoReader(prj);
            // Kinds are compared case-sensitively: a schematic open as "SCH" gets a document
            // reader, while "PCB", library, BOM-type kinds or no document fall back to the project
            // reader.
            if (!(docType.Equals(string.Empty)
                || docType.Equals("PCB")
                || docType.Equals("SCHLIB")
                || docType.Equals("PCBLIB")
                || docType.Equals("Engagement")
                || docType.Equals("BOM")
                || docType.Equals("VirtualBOM")))
            {
                infoReader = new DocumentInfoReader(currentDoc, prj);
            }
            yield return new AltiumAssemblyEntity(new ConfigurationStore<ConfigurationModelAltium>().GetConfiguration(), infoReader);
        }

        /// <summary>
        /// Compiles the project if needed, then returns a project reader unless the open document
        /// is of a kind that can describe part of the assembly, in which case a document-scoped
        /// reader is returned.
        /// </summary>
        private IInfoReader GetInfoReaderForCurrentContext()
        {
            var prj = DataManager.GetCurrentProject();
            if (prj.DM_NeedsCompile())
            {
                prj.DM_Compile();
            }

            var currentDoc = DataManager.GetCurrentDocument();
            string docType = currentDoc?.DM_DocumentKind() ?? string.Empty;

            IInfoReader infoReader = new ProjectInfoReader(prj);
            if (!(docType.Equals(string.Empty)
                  || docType.Equals("PCB")
                  || docType.Equals("SCHLIB")
                  || docType.Equals("PCBLIB")
                  || docType.Equals("Engagement")
                  || docType.Equals("BOM")
                  || docType.Equals("VirtualBOM")))
            {
                infoReader = new DocumentInfoReader(currentDoc, prj);
            }
            return infoReader;
        }

        /// <summary>
        /// Remembers the catalog and BOM template names selected before temporary templates were
        /// swapped in, so RemoveTemplates can restore them.
        /// </summary>
        class TemplateInfo
        {
            public string SelectedCatelogFilter { get; set; }
            public string SelectedBomFilter { get; set; }
        }

        /// <summary>
        /// Builds two temporary templates from project properties that are also visible in the
        /// host's BOM: those containing "Designator" go to the BOM template, the rest to the
        /// catalog template. For example, properties {Comment, Designator, Value} with visible
        /// {Comment, Designator} give catalog {Comment} and BOM {Designator}.
        /// </summary>
        private TemplateInfo InitTemplates(ConfigurationModelAltium cfg)
        {
            ICollection<string> properties = new PropertiesExtractor().GetProperties(DataManager.GetCurrentProject(), cfg.IncludeLibRef);
            var bomVisiblePropertyList = new PropertiesExtractor().GetBOMVisibleProperties() ?? Enumerable.Empty<string>();
            var intersectedProperties = properties.Intersect(bomVisiblePropertyList).ToList();
            var designatorProperties = intersectedProperties.Where(p => p.Contains("Designator")).ToList();
            foreach (var designatorProp in designatorProperties)
            {
                intersectedProperties.Remove(designatorProp);
            }
            // The configuration object's hash code is part of the name, tying the pair of
            // templates to this configuration instance.
            var catalogTemplate = new BOMTemplate($"catalogTemplateName{((ConfigurationModelAltium)cfg).GetHashCode()}_Internal");
            foreach (var prop in intersectedProperties)
            {
                catalogTemplate.Value.Add(prop);
            }

            var bomTemplate = new BOMTemplate($"bomTemplateName{((ConfigurationModelAltium)cfg).GetHashCode()}_Internal");
            foreach (var prop in designatorProperties)
            {
                bomTemplate.Value.Add(prop);
            }

            // A configuration without a template list gets an empty one before the temporary
            // templates are added.
            if (cfg.Templates == null)
                cfg.Templates = new List<BOMTemplate>();

            cfg.Templates.Add(catalogTemplate);
            cfg.Templates.Add(bomTemplate);

            // The old selections are captured before the configuration is pointed at the temporary
            // templates; the returned object is what RemoveTemplates needs to undo this.
            var retVal = new TemplateInfo();
            retVal.SelectedBomFilter = cfg.BomTemplate;
            retVal.SelectedCatelogFilter = cfg.CatalogTemplate;

            cfg.CatalogTemplate = catalogTemplate.Name;
            cfg.BomTemplate = bomTemplate.Name;
            return retVal;
        }

        /// <summary>
        /// Must run after InitTemplates on the same configuration: it finds the temporary templates
        /// by the names currently selected, removes them, and restores the saved names when
        /// templateInfo is given.
        /// </summary>
        private void RemoveTemplates(ConfigurationModelAltium cfg, TemplateInfo templateInfo)
        {
            var bomTemplate = cfg.Templates.FirstOrDefault(t => string.Equals(t.Name, cfg.BomTemplate));
            var catalogTemplate = cfg.Templates.FirstOrDefault(t => string.Equals(t.Name, cfg.CatalogTemplate));

            cfg.Templates.Remove(bomTemplate);
            cfg.Templates.Remove(catalogTemplate);

            if (templateInfo != null)
            {
                cfg.BomTemplate = templateInfo.SelectedBomFilter;
                cfg.CatalogTemplate = templateInfo.SelectedCatelogFilter;
            }
        }

        /// <summary>
        /// Opened from the preview dialogs. The store is reloaded after the window closes so later
        /// reads see saved changes; errors are shown as a warning and the wait cursor is always
        /// reset.
        /// </summary>
        private void OnShowSettings()
        {
            UIHelper.SetMouseWaitCursor();
            try
            {
                var form = new SettingsWindow(GetConfigStore().GetConfiguration(), ExtractProperties, null, SaveSettings);
                new WindowInteropHelper(form)
                {
                    Owner = new IntPtr(DataManager.GetMainWindowHandle())
                };
                form.ShowDialog();
                LoadConfiguration();
            }
            catch (Exception ex)
            {
                UIHelper.ShowWarningMessage(ex.Message, "Configuration error");
            }
            finally
            {
                UIHelper.SetMouseDefaultCursor();
            }
        }

        /// <summary>
        /// Shows the settings window as a login dialog owned by the host window and reloads the
        /// shared store afterwards. Returns true only when the dialog result is true; a closed or
        /// cancelled window returns false.
        /// </summary>
        private bool OnShowLoginWindow()
        {
            UIHelper.SetMouseWaitCursor();
            try
            {
                UIHelper.SetParentWindow(new IntPtr(DataManager.GetMainWindowHandle()));
                SettingsWindow form = new SettingsWindow(configStore.Configuration, config => { SaveSettings(config); });
                new WindowInteropHelper(form)
                {
                    Owner = new IntPtr(DataManager.GetMainWindowHandle())
                };
                form.ShowDialog();
                form.Activated += (s, e) =>
                {
                    UIHelper.SetMouseDefaultCursor();
                };
                LoadConfiguration();
                return form.DialogResult == true;
            }
            finally
            {
                UIHelper.SetMouseDefaultCursor();
            }
        }

    }
}
