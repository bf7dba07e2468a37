/*
 * Connects the add-in to AutoCAD's extension lifecycle. Initialize loads the configuration, starts
 * logging, wires the UI helper callbacks and puts off building the ribbon until the first Idle
 * event. Terminate deletes the license session. The ribbon gets one Tools panel whose buttons each
 * send a command string to the active document, and an Update button appears only when the updater
 * reports a version newer than the running one. The configuration field set in Initialize is also
 * used by the settings callback and by Terminate, so Initialize has to run first.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.UI;
using SelsaRix.UI.Commands;
using SelsaRix.UI.Properties;
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SelsaRix.AutoCADElectrical
{
    [Guid("007EE94E-FBC8-4EFB-AF8F-08D2A1321224")]
    public class AutoCADAddInApplicationServer : IExtensionApplication
    {
        /// <summary>
        /// Used to find an existing tab, so calling CreateRibbon again does not add a second
        /// SelsaRix tab.
        /// </summary>
        private const string SelsaRixTabId = "SELSARIX_RIBBON_TAB";
        /// <summary>
        /// Assigned in Initialize and captured by the settings-save callback, then read again in
        /// Terminate.
        /// </summary>
        private ConfigurationStore<ConfigurationModelAutoCADElectrical> configuration;
        private AddinUpdater addinUpdater;

        public void Initialize()
        {
            configuration = new ConfigurationStore<ConfigurationModelAutoCADElectrical>();
            // Called before Log.Init, which takes its folder and log level from this store.
            configuration.GetConfiguration();

            Log.Init(configuration.ConfigurationFolder, configuration.LogLevel);
            Log.Info("AutoCADAddInApplicationServer.Initialize(). Launching SelsaRix AutoCAD Electrical Add-In. SelsaRix Add-In Version: '{0}', AutoCAD Electrical Version '{1}'", Utils.GetExtractorVersion(), Application.Version.ToString());

            // This updater gets no callback, so it only decides whether the Update button is
            // shown; the UPDATE command builds its own updater with a quit callback.
            addinUpdater = new AddinUpdater(configuration.ApiUrl, "AutoCADElectrical", null, "_SelsaRixExtractor_AddIn.msi");
            UIHelper.PropertiesExtractor = ACadHelper.ExtractProperties;
            // The "as" cast turns any model that is not an AutoCAD Electrical model into null
            // before it is saved.
            UIHelper.SaveSettings = (c) => { configuration.SaveConfiguration(c as ConfigurationModelAutoCADElectrical); };
            UIHelper.SetParentWindow(Application.MainWindow.Handle);

            // Subscribe for IDLE in case the AutoCAD has no UI built yet
            Application.Idle += OnIdle;
        }

        public void Terminate()
        {
            try
            {
                // Any exception, including one thrown when configuration was never assigned, is
                // logged as a warning and not rethrown, so AutoCAD shutdown goes on.
                Importer.Helpers.Utils.DeleteLicenseSession(configuration.GetConfiguration(), (c) => { configuration.SaveConfiguration(c as ConfigurationModelAutoCADElectrical); });
            }
            catch (Exception e)
            {
                Log.Warn("AutoCADAddInApplicationServer.Terminate(). Failed to delete license session, message '{0}'", e.Message);
            }
        }

        /// <summary>
        /// The handler removes itself before building the ribbon, so it runs only on the first idle
        /// tick of the session.
        /// </summary>
        private void OnIdle(object sender, EventArgs e)
        {
            // Unsubscribe we don't need that anymore
            Application.Idle -= OnIdle;
            CreateRibbon();
        }

        private void CreateRibbon()
        {
            Log.Info("AutoCADAddInApplicationServer.CreateRibbon(). Started ribbon created.");
            RibbonControl ribbon = ComponentManager.Ribbon;
            // The Idle handler is already gone at this point, so a missing ribbon is logged and
            // never retried.
            if (ribbon == null)
            {
                Log.Error("AutoCADAddInApplicationServer.CreateRibbon(). Failed to create ribbon.");
                return;
            }

            // Create the ribbon tab if needed
            foreach (RibbonTab ribbonTab in ribbon.Tabs)
            {
                // A tab with the same Id counts as already built, and the method returns without
                // adding any panel or button.
                if (ribbonTab.Id == SelsaRixTabId)
                {
                    // Already created
                    return;
                }
            }

            RibbonTab selsaRixRibbonTab = new RibbonTab()
            {
                Title = "SelsaRix",
                Id = SelsaRixTabId
            };

            ribbon.Tabs.Add(selsaRixRibbonTab);

            RibbonPanelSource ribbonPanelSource = new RibbonPanelSource()
            {
                Title = "Tools"
            };

            RibbonPanel ribbonPanel = new RibbonPanel
            {
                Source = ribbonPanelSource
            };
            selsaRixRibbonTab.Panels.Add(ribbonPanel);

            // add buttons to the tools panel
            ribbonPanelSource.Items.Add(CreateButton("Locate", "Locate BOM in SelsaRix dashboard", "LOCATE ", Resources.locate16x16, Resources.locate32x32));
            // Each command parameter ends in a space, which SendStringToExecute treats like
            // pressing Enter, so the command runs at once.
            ribbonPanelSource.Items.Add(CreateButton("BOM", "Create/Update BOM and items catalog in one operation", "BOM ", Resources.export16x16, Resources.export32x32));
            ribbonPanelSource.Items.Add(CreateButton("Generate\nPart Number", "Get the next part number from an SelsaRix Catalog and save it as property", "GENERATE_PART_NUMBERS ", Resources.generatePn16x16, Resources.generatePn32x32));
            ribbonPanelSource.Items.Add(CreateButton("Settings", "Display SelsaRix Settings dialog", "SETTINGS ", Resources.Settings16x16, Resources.Settings32x32));

            // Check for Extractor update here
            Version addInVersion = new Version(Utils.GetExtractorVersion());
            // The Version constructor needs a dotted numeric string, so the extractor version must
            // parse that way or this throws.
            if (addinUpdater.AddinHasUpdates(addInVersion))
            {
                ribbonPanelSource.Items.Add(CreateButton("Update ", "Update SelsaRix Extractor Add-In", "UPDATE ", Resources.update16x16, Resources.update32x32));
            }

            // Brings the new tab to the front once all of its buttons are in place.
            selsaRixRibbonTab.IsActive = true;

            Log.Info("AutoCADAddInApplicationServer.CreateRibbon(). Ribbon created successfully.");
        }

        /// <summary>
        /// Builds a large vertical button with its text shown; clicking it sends the button's own
        /// CommandParameter to whichever document is active at that moment.
        /// </summary>
        private RibbonButton CreateButton(string text, string toolTip, string commandParameter, System.Drawing.Bitmap image, System.Drawing.Bitmap largeImage)
        {
            RibbonButton result = new RibbonButton();
            result.Text = text;
            result.ToolTip = toolTip;
            result.ShowText = true;
            result.Orientation = Orientation.Vertical;
            result.Size = RibbonItemSize.Large;
            result.CommandParameter = commandParameter;
            result.CommandHandler = new RelayCommand<RibbonButton>((parameter) =>
            {
                // The arguments activate the document, do not wrap up inactive documents, and turn
                // off command echo.
                Application.DocumentManager.MdiActiveDocument.SendStringToExecute(parameter.CommandParameter as string, true, false, false);
            });
            result.Image = UIHelper.BitmapToImageSource(image);
            result.LargeImage = UIHelper.BitmapToImageSource(largeImage);

            return result;
        }
    }
}
