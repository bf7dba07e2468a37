/*
 * Names the options of the configuration editor that a model class can show or hide.
 * ConfigurationModelSolidWorksAddIn refers to these members through its
 * ConfigurationControlVisibility attributes.
 */
using SelsaRix.ConfigurationStore.Enums;

namespace SelsaRix.ConfigurationStore
{
    /// <summary>
    /// No member sets a value, so each one numbers on from zero in the order written. Inserting or
    /// reordering members shifts the number of every member after it.
    /// </summary>
    public enum ConfigurationControls
    {
        CloudConfiguration,
        BOMtype,
        SendImages,
        BOMTemplate,
        SendDrawingToCloud,
        SendDXFDrawingToCloud,
        Viewer3D,
        DefaultCatalog,
        GroupAllConfigurations,
        IncludeWeldment,
        SavePartOption,
        UseCategories,
        UseDefaultCatalogMapping,
        ViewsGeneration,
        SendStepModelToCloud,
        PartNumberSelector,
        IncluceImportExportButtons,
        GeneratePartNumberForAssyStructure,

        RecurseIntoAllSubAssemblies,
        CreateNewPartNumbers,
        SendSTLModelToCloud,
        UpdatePropertiesEnabled,
        SendDrwDrawings,
        AllowStepAssembliesExport,
        FlattenSheetmetalPartsOnExport,
        BomOrdering,
        EnableCrossHighlighting,
        WeldmentLength,
        SendBomItemNumber,
        CategoryAdvancedFeatures,
        WorkspaceManagerOptions,
        ForceRecalculateThumbnails,
        BringBomItemNumber,
        AllowQuickStartMode,
        AllowStepFormatSelection,

        /// <summary>
        /// These members also take implicit numbers that follow on from AllowStepFormatSelection.
        /// </summary>
        UseAltiumBillOfMaterial,
        IncludeLibraryReference,
        ComponentParamToUseAsPN,
        AllowSmartSync,
        CreateNewPartNumbersForRenamedFiles
    }
}
