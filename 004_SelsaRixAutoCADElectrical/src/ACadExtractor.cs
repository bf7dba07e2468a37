/*
 * Adds the AutoCAD Electrical commands that find a drawing's BOM, export a BOM, generate part
 * numbers and edit settings. Each command first makes sure the user is logged in, then runs the
 * importer's connection, access and license checks. It then works on either the active drawing
 * alone or the whole active project, depending on what the user chooses. The export command leaves
 * its choice in two fields, and DocumentPreparing reads them later when the importer asks for the
 * entity to serialize. The configuration field is reloaded after login or settings changes and is
 * replaced when team settings are applied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Dashboard;
using SelsaRix.AutoCADElectrical.Models;
using SelsaRix.Importer;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;
using SelsaRix.InternalLogger;
using SelsaRix.UI;
using SelsaRix.UI.WPF.Dialogs;
using SelsaRix.UI.WPF.SettingsWindow;
using SelsaRix.AutoCADElectrical.Properties;
using Utils = SelsaRix.Importer.Helpers.Utils;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SelsaRix.AutoCADElectrical
{
    partial class ACadExtractor
    {
        /// <summary>
        /// Holds the stored configuration; login, license activation and team-settings saves go
        /// through it.
        /// </summary>
        private readonly AutoCADElectricalConfigurationStore cfgStore;
        /// <summary>
        /// Working configuration for the commands: reloaded after login and after Settings closes,
        /// and replaced by team settings when the server returns them.
        /// </summary>
        private ConfigurationModel configuration;
        /// <summary>
        /// Set by ExportBOM from the user's project-or-drawing answer and read by DocumentPreparing
        /// during import; the finally block in ExportBOM resets it, so each export starts in
        /// drawing-only mode.
        /// </summary>
        private bool exportBomForProject;
        /// <summary>
        /// Project path for the current export, or null when only the active drawing is exported;
        /// DocumentPreparing passes it to the entity it builds.
        /// </summary>
        private string currentProjectFullFileName;

        /// <summary>
        /// Loads the configuration once, so commands start from the stored settings.
        /// </summary>
        public ACadExtractor()
        {
            cfgStore = new AutoCADElectricalConfigurationStore();
            configuration = cfgStore.GetConfiguration();
        }

        public void Locate()
        {
            UIHelper.SetMouseWaitCursor();
            try
            {
                // If the login dialog is cancelled the command ends; otherwise the configuration
                // is reloaded to pick up the new credentials.
                if (!GarmeTia.Utils.IsLoggedIn(cfgStore.Configuration))
                {
                    if (!OnShowLoginWindow()) return;
                    configuration = cfgStore.GetConfiguration();
                }

                // The document-preparing callback returns null because this importer is used only
                // for the connection, access and license checks, not for importing.
                var importer = new UIImporter(Application.MainWindow.Handle, cfgStore.Configuration, new AutoCADElectricalSerializerContext(), i => null);
                if (!importer.CheckConnection()) return;
                if (!importer.CheckAccess()) return;
                if (!importer.CheckLicense(
                        (license, tmpConfig) => Utils.HandleLicenseActivation(license, cfgStore.Configuration, tmpConfig, c => cfgStore.SaveConfiguration(c as ConfigurationModelAutoCADElectrical))))
                {
                    // When the license check fails, the command starts over so that every check
                    // runs again against the configuration saved during activation.
                    Locate();
                    return;
                }
                var autocadContext = new AutoCADElectricalSerializerContext {Configuration = configuration};

                var dashboard = new UIDashboard(Application.MainWindow.Handle, autocadContext.SourceProductName, configuration) {ExportBOM = ExportBOM};
                string projectFullFileName = ACadHelper.GetActiveProjectFullFileName();

                // The active drawing's source id is always offered; the project's id is added only
                // when an active project exists, so the dashboard can show BOMs for either.
                var acadEntity = new ACadAssemblyEntity(Application.DocumentManager.MdiActiveDocument, false, projectFullFileName);
                var sources = new List<string> { autocadContext.GetSourceID(acadEntity) };

                if (!string.IsNullOrEmpty(projectFullFileName))
                {
                    var projectEntity = new ACadAssemblyEntity(Application.DocumentManager.MdiActiveDocument, true, projectFullFileName);
                    var projectEntityId = autocadContext.GetSourceID(projectEntity);
                    sources.Add(projectEntityId);
                }
                var document = dashboard.SelectBomOrCatalog(sources, "", "Select BOM or Catalog to be opened:", "Ok", true,
                    Path.GetFileName(Application.DocumentManager.MdiActiveDocument.Name));
                dashboard.NavigateToSelsaRix(document);
            }
            catch (SelsaRix.GarmeTia.APIUnauthorizedException)
            {
                UIHelper.ShowConfigurationError((WindowWrapper)Application.MainWindow.Handle, SelsaRix.UI.Properties.Resources.msg_AuthTitle, SelsaRix.UI.Properties.Resources.msg_AuthDetailsWrong, new AutoCADElectricalConfigurationStore().Configuration);
            }
            catch (Exception x)
            {
                // Other failures are only logged, and the user sees no message.
                Log.Warn("Commands.Locate(). Failed to locate an item, message: '{0}'", x.Message);
            }
            finally
            {
                UIHelper.SetMouseDefaultCursor();
            }
        }

        public void ExportBOM()
        {
            UIHelper.SetMouseWaitCursor();
            try
            {
                if (!GarmeTia.Utils.IsLoggedIn(cfgStore.Configuration))
                {
                    if (!OnShowLoginWindow()) return;
                    configuration = cfgStore.GetConfiguration();
                }

                // The importer and dashboard get this clone, taken before BOMtype is set to
                // FavoriteTree on the working configuration that the serializer context uses.
                var config = configuration.Clone() as ConfigurationModelAutoCADElectrical;
                configuration.BOMtype = EBOMType.FavoriteTree;

                var autocadContext = new AutoCADElectricalSerializerContext {Configuration = configuration};

                var importer =
                    new UIImporter(
                        Application.MainWindow.Handle,
                        config,
                        autocadContext,
                        DocumentPreparing);
                if (!importer.CheckConnection()) return;
                if (!importer.CheckAccess()) return;
                if (!importer.CheckLicense(
                    (license, tmpConfig) => 
                        Utils.HandleLicenseActivation(license, cfgStore.Configuration, tmpConfig, c => cfgStore.SaveConfiguration(c as ConfigurationModelAutoCADElectrical))))
                {
                    // A failed license check restarts the export from the login step.
                    ExportBOM();
                    return;
                }
                
                var dashboard = new UIDashboard(Application.MainWindow.Handle, autocadContext.SourceProductName, config);
                // Team settings from the server, when present, are applied through the dashboard;
                // if applying returns false the export stops, otherwise they become the working
                // configuration.
                var teamSettings = importer.GetTeamSettings<ConfigurationModelAutoCADElectrical>(configuration.UserLogin, out _);
                if (teamSettings != null)
                {
                    if (!importer.ApplyTeamSettings(teamSettings, dashboard))
                        return;
                    configuration = teamSettings;
                }

                currentProjectFullFileName = ACadHelper.GetActiveProjectFullFileName();
                if (!string.IsNullOrEmpty(currentProjectFullFileName))
                {
                    // A drawing outside the active project needs confirmation: "yes" continues
                    // with the drawing alone, while "no" or a closed dialog (null, treated as
                    // false) ends the export.
                    if (!ACadHelper.IsDrawingMemberOfActiveProject(currentProjectFullFileName, Application.DocumentManager.MdiActiveDocument.Name))
                    {
                        Log.Info("ACadExtractor.ExportBOM(). Mismatch detected between project '{0}' and drawing '{1}'", currentProjectFullFileName,
                            Application.DocumentManager.MdiActiveDocument.Name);
                        if (!(ShowDrawingIsNotMemberOfCurrentProjectMessage(Application.DocumentManager.MdiActiveDocument.Name, currentProjectFullFileName,
                            Resources.msgDrawingProjectMismatchBOM) ?? false))
                        {
                            return;
                        }

                        currentProjectFullFileName = null;
                    }

                    if (!string.IsNullOrEmpty(currentProjectFullFileName))
                    {
                        // Yes exports the whole project, no exports only the drawing, and null
                        // (dialog dismissed) ends the command.
                        bool? result = ChooseProjectOrDrawing(currentProjectFullFileName, Resources.msgExportFromDwgOrProj,
                            Resources.titleExportFromDwgOrProj);
                        if (result == null) return;
                        // Result is known not to be null here, so this is simply its value.
                        exportBomForProject = result ?? false;
                    }
                }

                // Clearing the path in drawing mode makes the entity and DocumentPreparing ignore
                // the project even when one is active.
                if (!exportBomForProject)
                    currentProjectFullFileName = null;

                // Stops with a warning when the chosen drawing or project has no components.
                if (!EntityHasComponents(currentProjectFullFileName, exportBomForProject))
                    return;

                var acadEntity = new ACadAssemblyEntity(Application.DocumentManager.MdiActiveDocument, exportBomForProject, currentProjectFullFileName);

                var sourceID = autocadContext.GetSourceID(acadEntity);

                var bomName = autocadContext.GetName(acadEntity);
                
                var count = importer.GetBOMDocumentsCountBySourceId(sourceID);
                // Example: a source id that already has 2 BOM documents gives "Update BOM"; with 0
                // it gives "Create BOM".
                var updateOrImportTitle = count > 0 ? "Update BOM" : "Create BOM";

                var OBO_uri = new LinkProvider(config).GetBoMUrl(sourceID, autocadContext);

                // The preview gets delegates rather than values, so the BOM name it shows is
                // worked out from whatever configuration is current; Settings is passed in and
                // reassigns that field when its window closes.
                var form = new ImportPreviewForm(new ACadPreviewInfo(() => configuration, () =>
                {
                    autocadContext.Configuration = configuration;
                    return autocadContext.GetBoMDocumentName(acadEntity);
                }, count), Settings, updateOrImportTitle, OBO_uri);
                new WindowInteropHelper(form).Owner = Application.MainWindow.Handle;
                var showDialog = form.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit true goes on to the import.
                if (showDialog != null && showDialog.Value)
                {
                    // Cloning again after the preview brings in any settings changed from the
                    // preview form, with FavoriteTree forced on the copy the importer and context
                    // use.
                    config = configuration.Clone() as ConfigurationModelAutoCADElectrical;
                    config.BOMtype = EBOMType.FavoriteTree;
                    importer.Configuration = config;
                    autocadContext.Configuration = config;
                    importer.Import();
                }

            }
            catch (Exception e)
            {
                Log.Error("Extractor.ExportBOM(). Failed to export BOM, message: '{0}'", e.Message);
                UIHelper.ShowWarningMessage("Failed to export BOM. Reason:\n" + e.Message);
            }
            finally
            {
                UIHelper.SetMouseDefaultCursor();
                // Always goes back to drawing mode, even after a failure or an early return.
                exportBomForProject = false;
            }
        }

        /// <summary>
        /// Unlike the other commands this one sets no wait cursor and catches no exceptions, so
        /// failures reach the caller.
        /// </summary>
        public void GeneratePartNumbers()
        {
            if (!GarmeTia.Utils.IsLoggedIn(configuration))
            {
                if (!OnShowLoginWindow()) return;
                configuration = cfgStore.GetConfiguration();
            }

            var autocadContext = new AutoCADElectricalSerializerContext { Configuration = configuration };
            var importer =
                    new UIImporter(
                        Application.MainWindow.Handle,
                        configuration,
                        autocadContext,
                        DocumentPreparing);
            if (!importer.CheckConnection()) return;
            if (!importer.CheckAccess()) return;
            if (!importer.CheckLicense(
                (license, tmpConfig) => Utils.HandleLicenseActivation(license, cfgStore.Configuration, tmpConfig, c => cfgStore.SaveConfiguration(c as ConfigurationModelAutoCADElectrical))))
            {
                // A failed license check restarts part-number generation from the login step.
                GeneratePartNumbers();
                return;
            }
            
            var dashboard = new UIDashboard(Application.MainWindow.Handle, autocadContext.SourceProductName, configuration);
            var teamSettings = importer.GetTeamSettings<ConfigurationModelAutoCADElectrical>(configuration.UserLogin, out _);
            if (teamSettings != null)
            {
                if (!importer.ApplyTeamSettings(teamSettings, dashboard))
                    return;
                configuration = teamSettings;
            }

            // Stays false unless the user picks the whole project; a mismatched drawing or a "no"
            // answer keeps it false.
            var withProject = false;
            string projectFullFileName = ACadHelper.GetActiveProjectFullFileName();
            if (!string.IsNullOrEmpty(projectFullFileName))
            {
                if (!ACadHelper.IsDrawingMemberOfActiveProject(projectFullFileName, Application.DocumentManager.MdiActiveDocument.Name))
                {
                    Log.Info("ACadExtractor.GeneratePartNumbers(). Mismatch detected between project '{0}' and drawing '{1}'", projectFullFileName,
                        Application.DocumentManager.MdiActiveDocument.Name);
                    // Confirming the mismatch goes on with the drawing alone; declining or closing
                    // the dialog ends the command.
                    if (!(ShowDrawingIsNotMemberOfCurrentProjectMessage(Application.DocumentManager.MdiActiveDocument.Name, projectFullFileName,
                        Resources.msgDrawingProjectMismatchGenPN) ?? false))
                    {
                        return;
                    }

                    projectFullFileName = null;
                }

                if (!string.IsNullOrEmpty(projectFullFileName))
                {
                    bool? result = ChooseProjectOrDrawing(projectFullFileName, Resources.msgGeneratePNsFromDwgOrProj, Resources.titleGenPNForDwgOrProj);
                    if (result == null) return;
                    withProject = result ?? false;
                }
            }

            if (!EntityHasComponents(projectFullFileName, withProject)) return;

            // The generator writes part numbers through the property writer, using the configured
            // part-number property name and a context that shares this configuration.
            var pnGenerator = new PnGenerator(configuration, new ACadPropertyWriter(), false)
                                {
                                    PART_NUMBER = configuration.PartNumberProperty,
                                    OptionalMessage = new Dictionary<string, string>(),
                                    Context = new AutoCADElectricalSerializerContext {Configuration = configuration}
                                };

            
            // Without a project only the active drawing is listed; with one, every .dwg under the
            // project file's folder and its subfolders is listed. The list is read only in project
            // mode.
            var allDrawingsInProject = string.IsNullOrEmpty(projectFullFileName) ? new[] { Application.DocumentManager.MdiActiveDocument.Name } : Directory.GetFiles(Path.GetDirectoryName(projectFullFileName), "*.dwg", SearchOption.AllDirectories);
            var databasesList = new List<Database>();
            bool isPnsDefined;
            try
            {
                if (withProject)
                {
                    foreach (var drawing in allDrawingsInProject)
                    {
                        // The open drawing is matched by name, ignoring case, and its live
                        // database is reused instead of being read again from disk.
                        if (string.Equals(drawing, Application.DocumentManager.MdiActiveDocument.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            databasesList.Add(Application.DocumentManager.MdiActiveDocument.Database);
                            continue;
                        }
                        // An empty database with no document attached receives the drawing file;
                        // it is added to the list before reading so the finally block disposes it
                        // even if ReadDwgFile throws.
                        Database databaseToSend = new Database(false, true);
                        databasesList.Add(databaseToSend);
                        databaseToSend.ReadDwgFile(drawing, FileOpenMode.OpenTryForReadShare, false, string.Empty);
                        // CloseInput(true) loads the whole drawing into memory and releases the
                        // file, so it can be written back to later.
                        databaseToSend.CloseInput(true);
                    }
                }

                ICADEntity acadEntity = new ACadAssemblyEntity(Application.DocumentManager.MdiActiveDocument, withProject, projectFullFileName, databasesList);
                // Part numbers are stored in the drawing databases; the result decides whether the
                // configuration is saved afterwards.
                isPnsDefined = pnGenerator.GeneratePartNumber(acadEntity, new List<PartNumberStorage> { PartNumberStorage.Database }, true);

                if (withProject)
                {
                    foreach (var database in databasesList)
                    {
                        // Each side-loaded drawing is written back to its own file; the active
                        // drawing is skipped because its database belongs to the open document.
                        if (!string.Equals(database.Filename, Application.DocumentManager.MdiActiveDocument.Database.Filename, StringComparison.InvariantCultureIgnoreCase))
                        {
                            database.CloseInput(true);
                            database.SaveAs(database.Filename, DwgVersion.Current);
                        }
                    }
                }
            }
            finally
            {
                foreach (var database in databasesList)
                {
                    // Only databases created here are disposed; the active document's database
                    // remains owned by AutoCAD.
                    if (database != Application.DocumentManager.MdiActiveDocument.Database)
                        database.Dispose();
                }
            }

            // After successful generation the configuration is saved locally and also sent as team
            // settings through the generator's API client.
            if (isPnsDefined)
            {
                Log.Info("ACadExtractor.GeneratePartNumber(). Attempting to save selected catalog.");
                cfgStore.SaveConfiguration(configuration as ConfigurationModelAutoCADElectrical);
                GarmeTia.Utils.SaveTeamSettings(pnGenerator._api, configuration);
            }
        }

        /// <summary>
        /// The importer calls this iterator and the entity is built only when enumerated, so it
        /// uses the field values ExportBOM set before starting the import.
        /// </summary>
        IEnumerable<ICADEntity> DocumentPreparing(Importer.Importer importer)
        {
            yield return new ACadAssemblyEntity(Application.DocumentManager.MdiActiveDocument, exportBomForProject, currentProjectFullFileName);
        }

        public void Settings()
        {
            try
            {
                UIHelper.SetMouseWaitCursor();
                UIHelper.SetParentWindow(Application.MainWindow.Handle);
                // A local store shadows the field, so the window edits and saves the configuration
                // on disk.
                var cfgStore = new AutoCADElectricalConfigurationStore();
                Window window = new SettingsWindow(cfgStore.GetConfiguration(), ACadHelper.ExtractProperties, null, c => cfgStore.SaveConfiguration(c as ConfigurationModelAutoCADElectrical));
                var helper = new WindowInteropHelper(window);
                helper.Owner = Application.MainWindow.Handle;
                // The wait cursor set above is cleared once the window is shown, since ShowDialog
                // blocks until it closes.
                window.Activated += (s, e) =>
                                    UIHelper.SetMouseDefaultCursor();
                window.ShowDialog();
                // Reloading after the window closes lets later commands and open preview delegates
                // see the saved changes.
                configuration = cfgStore.GetConfiguration();

            }
            catch (Exception ex)
            {
                // Errors are shown in full, stack trace included, in a message box owned by the
                // AutoCAD main window.
                UIHelper.ShowMessage(new WindowWrapper(Application.MainWindow.Handle), ex.ToString(), "Configuration Error", EMessageBoxIcon.Error);
            }
            finally
            {
                UIHelper.SetMouseDefaultCursor();
            }
        }
        /// <summary>
        /// Fills the message with the project name as {0} and the active drawing name as {1}, both
        /// without extension; returns the yes, no or null answer unchanged.
        /// </summary>
        private bool? ChooseProjectOrDrawing(string projectName, string message, string title)
        {
            var result = UIHelper.ShowYesNoDialog(new WindowWrapper(Application.MainWindow.Handle), string.Format(message, Path.GetFileNameWithoutExtension(projectName),
                Path.GetFileNameWithoutExtension(Application.DocumentManager.MdiActiveDocument.Name)), "[SelsaRix]: " + title,
                System.Windows.Forms.MessageBoxIcon.Asterisk);
            return result;
        }

        /// <summary>
        /// Fills the message with the drawing name as {0} and the project name as {1}, both without
        /// extension.
        /// </summary>
        private bool? ShowDrawingIsNotMemberOfCurrentProjectMessage(string drawingName, string projectName, string message)
        {
            var result = UIHelper.ShowYesNoDialog(new WindowWrapper(Application.MainWindow.Handle), string.Format(message, Path.GetFileNameWithoutExtension(drawingName),
                Path.GetFileNameWithoutExtension(projectName)), "[SelsaRix]: " + Resources.titleDrawingProjectMismatch,
                System.Windows.Forms.MessageBoxIcon.Asterisk);
            return result;
        }

        /// <summary>
        /// In drawing mode a null project is passed, so only the active document is checked.
        /// Example: an empty drawing "C:\Plans\Panel1.dwg" gives a warning titled "Panel1 is empty"
        /// and returns false.
        /// </summary>
        private bool EntityHasComponents(string projectFullFileName, bool generatePartNumbersFromProject)
        {
            if (!ACadHelper.HasComponents(generatePartNumbersFromProject ? projectFullFileName : null, Application.DocumentManager.MdiActiveDocument))
            {
                string assemblyToGenPnFrom = generatePartNumbersFromProject ? Path.GetFileNameWithoutExtension(projectFullFileName) : Path.GetFileNameWithoutExtension(Application.DocumentManager.MdiActiveDocument.Name);
                UIHelper.ShowWarningMessage(generatePartNumbersFromProject ? string.Format(Resources.msgProjectIsEmpty, assemblyToGenPnFrom) : string.Format(Resources.msgDrawingIsEmpty, assemblyToGenPnFrom), assemblyToGenPnFrom + " is empty");
                return false;
            }
            return true;
        }
    }
}
