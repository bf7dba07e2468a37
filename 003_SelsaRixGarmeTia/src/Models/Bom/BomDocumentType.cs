namespace SelsaRix.GarmeTia.Models.Bom
{
    /// <summary>
    /// The "documentType" values of SelsaRix documents that the client compares (file references pick
    /// their endpoint by them).
    /// </summary>
    public enum BomDocumentType
    {
        BOMDocument,
        ItemsDocument,
        ItemsDocumentParent,
        CustomObjectDocument
    }
}
