/*
 * Startup creates the instance, sets up the configuration store and checks for a newer add-in
 * version. It then starts logging, hooks UIHelper callbacks, and registers a work-part-changed
 * handler and the menu actions. Static fields hold the NX session, UI, configuration store and
 * ribbon handle that every callback shares, so Startup must run before any of them fire. Each menu
 * action builds a new Extractor through GetExtractor and passes OnShowSettings, so commands can
 * open the settings window. The ribbon exists only while a work part is open, and ribbonHandle
 * records whether it has been created.
 */
using NXOpen;
using NXOpen.MenuBar;
using NXOpen.UF;
using NXOpen.Utilities;
using NXOpenUI;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.Serializer.Model;
using SelsaRix.UI;
using SelsaRix.UI.WPF.SettingsWindow;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using ZalroFen.Models;

namespace ZalroFen
{
    public class NXSelsaRixAddIn
    {
        /// <summary>
        /// Static because the static callbacks registered in Startup read it; assigned when Startup
        /// constructs the instance.
        /// </summary>
        private static Session session;
        private static UFSession ufSession;
        private static UI ui;
        private static ConfigurationStore<ConfigurationModelNX> configStore;
        private static AddinUpdater addinUpdater;
        /// <summary>
        /// Set once in Startup, so the update button reflects only that single check.
        /// </summary>
        private static bool addinHasUpdates = false;
        public static NXSelsaRixAddIn nxAddin;
        public static bool isDisposeCalled = false;
        /// <summary>
        /// Zero means no ribbon exists; CreateRibbon and RemoveRibbon keep it in step with NX.
        /// </summary>
        private static IntPtr ribbonHandle;

        public NXSelsaRixAddIn()
        {
            // An NXException from any getter is swallowed, leaving the fields after it unassigned.
            try
            {
                session = Session.GetSession();
                ufSession = UFSession.GetUFSession();
                ui = UI.GetUI();
                isDisposeCalled = false;
            }
            catch (NXOpen.NXException)
            {
            }
        }

        public static int Startup()
        {
            // Startup returns 0 whether or not an NXException was caught.
            int _continue = 0;
            try
            {
                nxAddin = new NXSelsaRixAddIn();
                configStore = new NXConfigurationStore();
                LoadConfiguration();

                addinUpdater = new AddinUpdater(configStore.ApiUrl, "Siemens_NX", null, "_SelsaRixExtractor_AddIn.msi", null, false, false);
                // Compares the running extractor version with what the updater finds at the
                // store's API URL; the result is cached for HandleUpdateButtonState.
                addinHasUpdates = addinUpdater.AddinHasUpdates(new Version(Utils.GetExtractorVersion()));

                // Logging needs the store's folder and level, so it starts only after the store
                // exists.
                Log.Init(configStore.ConfigurationFolder, configStore.LogLevel);
                // Shared hooks through which SelsaRix UI gets property names and saves settings.
                UIHelper.PropertiesExtractor = ExtractProperties;
                UIHelper.SaveSettings = SaveConfiguration;

                session.Parts.AddWorkPartChangedHandler((basePart) =>
                {
                    // While a derived file export runs, part switches leave the ribbon and buttons
                    // untouched.
                    if (Importer.DerivedFileExportInProgress)
                        return;

                    if (session.Parts.Work == null)
                    {
                        // no part open, remove the ribbon
                        RemoveRibbon();
                    }
                    else
                    {
                        // part present, ensure that ribbon is visible
                        CreateRibbon();
                        // Button states are refreshed on every change that leaves a work part
                        // open.
                        HandleBOMButtonState();
                        HandleUpdateButtonState();
                    }
                });

                ui.MenuBarManager.RegisterApplication("SELSARIX_NX_EXTRACTOR",
                    () => { return 0; },
                    () => { return 0; },
                    () => { return 0; },
                    true, true, true);

                // Each click builds a new Extractor, so each command sees the configuration stored
                // at that moment.
                ui.MenuBarManager.AddMenuAction("SELSARIX_LOCATE_ACTION", (MenuButtonEvent e) =>
                {
                    GetExtractor().Locate();
                    return MenuBarManager.CallbackStatus.Continue;
                });

                ui.MenuBarManager.AddMenuAction("SELSARIX_BOM_ACTION", (e) =>
                {
                    GetExtractor().ExportBOM();
                    return MenuBarManager.CallbackStatus.Continue;
                });

                ui.MenuBarManager.AddMenuAction("SELSARIX_SAVE_ITEM_ACTION", (e) =>
                {
                    GetExtractor().SaveItem();
                    return MenuBarManager.CallbackStatus.Continue;
                });

                ui.MenuBarManager.AddMenuAction("SELSARIX_GENERATE_PART_NUMBER_ACTION", (e) =>
                {
                    GetExtractor().GeneratePartNumber();
                    return MenuBarManager.CallbackStatus.Continue;
                });

                ui.MenuBarManager.AddMenuAction("SELSARIX_UPDATE_PROPERTIES_ACTION", (e) =>
                {
                    GetExtractor().UpdateProperties();
                    return MenuBarManager.CallbackStatus.Continue;
                });

                ui.MenuBarManager.AddMenuAction("SELSARIX_WM_ACTION", (e) =>
                {
                    UIHelper.ShowWorkspaceManager(configStore.ConfigurationFullFilePath, FormUtilities.GetDefaultParentWindowHandle().ToInt64());
                    return MenuBarManager.CallbackStatus.Continue;
                });

                ui.MenuBarManager.AddMenuAction("SELSARIX_SETTINGS_ACTION", (MenuButtonEvent e) =>
                {
                    OnShowSettings();
                    return MenuBarManager.CallbackStatus.Continue;
                });

                ui.MenuBarManager.AddMenuAction("SELSARIX_UPDATE_ACTION", (e) =>
                {
                    OnUpdate();
                    return MenuBarManager.CallbackStatus.Continue;
                });
            }            
            catch (NXOpen.NXException)
            {
            }
            return _continue;
        }

        public void Dispose()
        {
            try
            {
                // If ReleaseAll throws an NXException the flag stays false, so a later Dispose
                // call tries again.
                if (!isDisposeCalled)
                {
                    // This will be called when the addin is unloaded from NX.
                    session.LicenseManager.ReleaseAll(null);
                }
                isDisposeCalled = true;
            }
            catch (NXOpen.NXException)
            {
            }
        }

        /// <summary>
        /// The argument is not used; NX is told to unload the library only when the session ends.
        /// </summary>
        public static int GetUnloadOption(string arg)
        {
            //Unloads the image when the NX session terminates
            return System.Convert.ToInt32(Session.LibraryUnloadOption.AtTermination);
        }

        #region Private methods
        private static void CreateRibbon()
        {
            // Without this guard, repeated work-part changes would create a second ribbon.
            if (ribbonHandle == IntPtr.Zero)
                ufSession.Ui.CreateRibbon("SelsaRixRibbon.rtb", UF_UI_RIBBON_LAYOUT_e.UF_UI_RIBBON_LAYOUT_BUTTON_LABEL, out ribbonHandle);
        }

        private static void RemoveRibbon()
        {
            if (ribbonHandle != IntPtr.Zero)
            {
                ufSession.Ui.RemoveRibbon(ribbonHandle);
                // Resetting the handle lets the next CreateRibbon build the ribbon again.
                ribbonHandle = IntPtr.Zero;
            }
        }

        private static void HandleUpdateButtonState()
        {
            MenuButton updateButton = ui.MenuBarManager.GetButtonFromName("SELSARIX_UPDATE_BUTTON");
            if (updateButton == null)
                return;

            updateButton.ButtonAvailability = addinHasUpdates ? MenuButton.AvailabilityStatus.Available : MenuButton.AvailabilityStatus.GreyedOut;
        }

        /// <summary>
        /// The BOM button is available only when the work part has an assembly root component; a
        /// plain part greys it out.
        /// </summary>
        private static void HandleBOMButtonState()
        {
            MenuButton bomButton = ui.MenuBarManager.GetButtonFromName("SELSARIX_BOM_BUTTON");
            Part workPart = session.Parts.Work;
            if (workPart == null)
            {
                bomButton.ButtonAvailability = MenuButton.AvailabilityStatus.GreyedOut;
            }
            else
            {
                if (workPart.ComponentAssembly?.RootComponent != null)
                    bomButton.ButtonAvailability = MenuButton.AvailabilityStatus.Available;
                else
                    bomButton.ButtonAvailability = MenuButton.AvailabilityStatus.GreyedOut;
            }
        }

        /// <summary>
        /// Builds a depth-first pre-order list: root A with child B, where B holds C, and a second
        /// child D gives A, B, C, D; a component used twice appears once per occurrence.
        /// </summary>
        private static List<ICADEntity> GetFlatHierarchy(Part root)
        {
            var rootEntity = new ZalroFen.Models.NXEntityCADAdapter(root);
            var container = new List<ICADEntity>
            {
                rootEntity
            };
            GetFlatHierarchyHelper(rootEntity, container);
            return container;
        }

        private static void GetFlatHierarchyHelper(ICADEntity comp, List<ICADEntity> container)
        {
            // Recursion depth equals assembly depth.
            foreach (CADEntityInstance child in comp.Items)
            {
                container.Add(child.Entity);
                GetFlatHierarchyHelper(child.Entity, container);
            }
        }

        private static void OnShowSettings()
        {
            // The finally block restores the cursor even if the window throws.
            UIHelper.SetMouseWaitCursor();
            try
            {
                var main = FormUtilities.GetDefaultParentWindowHandle();
                UIHelper.SetParentWindow(main);

                var settings = new SettingsWindow(configStore.Configuration, ExtractProperties,
                    null, SaveConfiguration) as Window;

                // Making the NX main window the owner keeps the modal settings dialog tied to NX.
                WindowInteropHelper helper = new WindowInteropHelper(settings);
                helper.Owner = main;
                settings.ShowDialog();
                settings.Activated += (s, e) =>
                {
                    UIHelper.SetMouseDefaultCursor();
                };
                // Rereads the store after the dialog closes, so later commands see any saved
                // changes.
                LoadConfiguration();
            }
            finally
            {
                UIHelper.SetMouseDefaultCursor();
            }
        }

        private static void OnUpdate()
        {
            // The new version downloads into the directory that holds the configuration file.
            string assemblyPath = Path.GetDirectoryName(configStore.ConfigurationFullFilePath);
            addinUpdater.DownloadNewVersion(assemblyPath, "NX", 0);
        }

        private static void ExtractProperties(ICollection<string> properties)
        {
            // Names are compared case-insensitively, so "Mass" then "MASS" adds only "Mass", in
            // first-seen order; entries already in the caller's collection are not checked.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (ICADEntity component in GetFlatHierarchy(session.Parts.Work))
            {
                foreach (CADProperty prop in component.Properties)
                {
                    string raw = prop.Name;
                    if (!set.Contains(raw))
                    {
                        properties.Add(raw);
                        set.Add(raw);
                    }
                }
            }
        }

        private static Extractor GetExtractor()
        {
            return new Extractor(FormUtilities.GetDefaultParentWindowHandle(), session, OnShowSettings);
        }

        private static void SaveConfiguration(ConfigurationModel config)
        {
            // Does nothing before Startup has created the store.
            configStore?.SaveConfiguration(config as ConfigurationModelNX);
        }

        private static void LoadConfiguration()
        {
            // The returned configuration is discarded.
            configStore?.GetConfiguration();
        }

        #endregion
    }
}
