/*
 * Exposes the add-in's menu commands as pairs of methods: a Command_ method that runs the action
 * and a GetState_ method that reports, through its ref parameters, whether the command is enabled.
 * Most state methods look at the kind of the current document. The BOM commands are switched off
 * on library documents, catalog creation is switched on only there, and part number generation
 * needs a schematic, database library or schematic library. The BOM, catalog and part number
 * commands hand their work to a new Extractor, while the configure, workspace and update commands
 * call static helpers.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using DXP;
using GalroZo.Source_Code;
using GalroZo.UI;
using SelsaRix.ConfigurationStore;
using SelsaRix.GarmeTia;
using SelsaRix.UI;

public class Commands
{
    #region LocateBOM

    /// <summary>
    /// Disables LocateBOM for SCHLIB, DATABASELIB and INTLIBRARY documents, matched without regard
    /// to case, so "SchLib" counts as SCHLIB. For any other kind, argEnabled keeps whatever value
    /// it came in with.
    /// </summary>
    public void GetState_LocateBOM(DXP.IServerDocumentView argContext, ref String argParameters, ref Boolean argEnabled, ref Boolean argChecked, ref Boolean argVisible, ref String argCaption, ref String argImageFile)
    {
        // With no open document the null-conditional gives null, and String.Equals against null is
        // false, so none of the branches below disables the command.
        var documentKind = DataManager.GetCurrentDocument()?.DM_DocumentKind();
        if (String.Equals("SCHLIB", documentKind, StringComparison.InvariantCultureIgnoreCase))
        {
            argEnabled=false;
            return;
        }

        if (String.Equals("DATABASELIB", documentKind, StringComparison.InvariantCultureIgnoreCase))
        {
            argEnabled=false;
            return;
        }

        if (String.Equals("INTLIBRARY", documentKind, StringComparison.InvariantCultureIgnoreCase))
        {
            argEnabled=false;
            return;
        }
    }

    /// <summary>
    /// The parameters string is ignored, and each call builds a fresh Extractor.
    /// </summary>
    public void Command_LocateBOM(DXP.IServerDocumentView view, ref String parameters)
    {
        var extractor = new Extractor();
        extractor.LocateInSelsaRix();
    } 

    #endregion


    #region CreateBOM
    /// <summary>
    /// Uses the same library-kind gating as GetState_LocateBOM, so both BOM commands are enabled
    /// and disabled together.
    /// </summary>
    public void GetState_CreateBOM(DXP.IServerDocumentView argContext, ref String argParameters, ref Boolean argEnabled, ref Boolean argChecked, ref Boolean argVisible, ref String argCaption, ref String argImageFile)
    {
        var documentKind = DataManager.GetCurrentDocument()?.DM_DocumentKind();
        if (String.Equals("SCHLIB", documentKind, StringComparison.InvariantCultureIgnoreCase))
        {
            argEnabled = false;
            return;
        }

        if (String.Equals("DATABASELIB", documentKind, StringComparison.InvariantCultureIgnoreCase))
        {
            argEnabled = false;
            return;
        }

        if (String.Equals("INTLIBRARY", documentKind, StringComparison.InvariantCultureIgnoreCase))
        {
            argEnabled = false;
            return;
        }
    }
    public void Command_CreateBOM(DXP.IServerDocumentView view, ref String parameters)
    {
        var extractor = new Extractor();
        extractor.Import();
    } 
    #endregion


    #region CreateCatalog
    /// <summary>
    /// Inverts the BOM rule and leaves the command enabled only on the three library kinds. A null
    /// document kind fails every comparison, so with no open document the command is disabled.
    /// </summary>
    public void GetState_CreateCatalog(DXP.IServerDocumentView argContext, ref String argParameters, ref Boolean argEnabled, ref Boolean argChecked, ref Boolean argVisible, ref String argCaption, ref String argImageFile)
    {
        var documentKind = DataManager.GetCurrentDocument()?.DM_DocumentKind();
        if (String.Equals("SCHLIB", documentKind, StringComparison.InvariantCultureIgnoreCase) == false
            && String.Equals("DATABASELIB", documentKind, StringComparison.InvariantCultureIgnoreCase) == false
            && String.Equals("INTLIBRARY", documentKind, StringComparison.InvariantCultureIgnoreCase) == false)
        {
            argEnabled = false;
            return;
        }

    }
    #endregion

    #region WorkspaceManager

    public void Command_WorkspaceManager(DXP.IServerDocumentView view, ref String parameters)
    {
        // If GetConfigStore returns null, a null path is passed on. The main window handle is
        // widened to long for the helper.
        UIHelper.ShowWorkspaceManager(Extractor.GetConfigStore()?.ConfigurationFullFilePath, (long)DXP.GlobalVars.Client.GetMainWindowHandle());
    }
    public void GetState_WorkspaceManager(DXP.IServerDocumentView argContext, ref String argParameters, ref Boolean argEnabled, ref Boolean argChecked, ref Boolean argVisible, ref String argCaption, ref String argImageFile)
    {
        // Always enabled, whatever document is open.
        argEnabled = true;
    }
    #endregion

    #region CreateCatalog

    public void Command_CreateCatalog(DXP.IServerDocumentView view, ref String parameters)
    {
        var extractor = new Extractor();
        extractor.CreateCatalog();
    }
    #endregion

    #region Configure
    public void GetState_Configure(DXP.IServerDocumentView argContext, ref String argParameters, ref Boolean argEnabled, ref Boolean argChecked, ref Boolean argVisible, ref String argCaption, ref String argImageFile)
    {
    }
    /// <summary>
    /// Shows the settings window modally over the main window, then reloads the configuration. Any
    /// exception is shown as a warning instead of being thrown back to the host.
    /// </summary>
    public void Command_Configure(DXP.IServerDocumentView view, ref String parameters)
    {
        UIHelper.SetMouseWaitCursor();
        try
        {
            // The configuration is cast to ConfigurationModel. A failed cast, or a null store,
            // throws and ends up in the catch below.
            var settingsWindow = new SelsaRix.UI.WPF.SettingsWindow.SettingsWindow(
                (SelsaRix.ConfigurationStore.Models.ConfigurationModel)Extractor.GetConfigStore().GetConfiguration(),
                Extractor.ExtractProperties,
                null,
                Extractor.SaveSettings);

            // Setting the Win32 owner keeps the WPF dialog tied to the host's main window, even
            // though the host window is not a WPF window.
            var helper = new WindowInteropHelper(settingsWindow);
            helper.Owner = new IntPtr((long)DataManager.GetMainWindowHandle());
            settingsWindow.ShowDialog();
            // Runs only after ShowDialog returns, however the dialog was closed, so settings saved
            // through Extractor.SaveSettings take effect.
            Extractor.LoadConfiguration();
        }
        catch (Exception ex)
        {
            UIHelper.ShowWarningMessage(ex.Message, "Configuration error", false);
        }
        finally
        {
            // Puts the cursor back even when building or showing the window throws.
            UIHelper.SetMouseDefaultCursor();
        }
    }

    #endregion

    #region Generate Part Number

    public void Command_GeneratePartNumber(DXP.IServerDocumentView view, ref String parameters)
    {
        var extractor = new Extractor();
        extractor.GeneratePartNumber();
    }

    /// <summary>
    /// Enabled only for SCH, DATABASELIB and SCHLIB documents. For example, a PCB document or no
    /// document at all gives false.
    /// </summary>
    public void GetState_GeneratePartNumber(DXP.IServerDocumentView argContext, ref String argParameters, ref Boolean argEnabled, ref Boolean argChecked, ref Boolean argVisible, ref String argCaption, ref String argImageFile)
    {
        var documentKind = DataManager.GetCurrentDocument()?.DM_DocumentKind();
        if (String.Equals("SCH", documentKind, StringComparison.InvariantCultureIgnoreCase) == false
            && String.Equals("DATABASELIB", documentKind, StringComparison.InvariantCultureIgnoreCase) == false
            && String.Equals("SCHLIB", documentKind, StringComparison.InvariantCultureIgnoreCase) == false)
        {
            argEnabled = false;
            return;
        }
    } 
    #endregion

    #region AddInUpdate

    public void Command_UpdateExtractorAddIn(DXP.IServerDocumentView view, ref String parameters)
    {
        UpdateAddInService.StartExtractorUpdate();
    }
    /// <summary>
    /// Follows AddInHasUpdates directly, so the update command is clickable only when an update is
    /// reported.
    /// </summary>
    public void GetState_UpdateExtractorAddIn(DXP.IServerDocumentView argContext, ref String argParameters, ref Boolean argEnabled, ref Boolean argChecked, ref Boolean argVisible, ref String argCaption, ref String argImageFile)
    {
        if (UpdateAddInService.AddInHasUpdates())
        {
            argEnabled = true;
        }
        else
        {
            argEnabled = false;
        }
    }
    #endregion

}
