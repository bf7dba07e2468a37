namespace SelsaRix.GarmeTia.Models.BOMDocumentStructure
{
    /// <summary>
    /// A BOM type offered by the server; read as a whole, no member is used by the callers.
    /// </summary>
    public class BomType
    {
    }

    /// <summary>
    /// One revision of a BOM document; read as a whole, no member is used by the callers.
    /// </summary>
    public class RevisionRecord
    {
    }
}
