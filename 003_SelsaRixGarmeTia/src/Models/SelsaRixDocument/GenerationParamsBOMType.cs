namespace SelsaRix.GarmeTia.Models.SelsaRixDocument
{
    /// <summary>
    /// "generationParams.bomType" of a document: Catalog for part catalogs, otherwise the BOM type the
    /// import was sent with, named as in EBOMType so it can be mapped back by name.
    /// </summary>
    public enum GenerationParamsBOMType
    {
        Catalog,
        PartList,
        SingleLevelBOM,
        MultiLevelBOM,
        PartCatalog,
        ItemToCatalog,
        CustomObject,
        MultiLevelCustomObject,
        General,
        Package,
        Flat,
        Standard,
        FavoriteTree,
        mBOM,
        SingleItem,
        EngineeringView,
        Inventory,
        PartsUsedType,
        DevicesType,
        EBOM,
        BOM,
        FlattenedBOM,
        Active,
        MyInventory,
        ItemCollection,
        CommonBoM,
        Assemblies,
        SimpleComponents,
        DetailedComponents
    }
}
