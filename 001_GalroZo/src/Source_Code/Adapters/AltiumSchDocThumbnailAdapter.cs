using SCH;

namespace GalroZo.Source_Code.Adapters
{
    /// <summary>
    /// Thumbnail reference that draws a schematic component's symbol (its library reference in its
    /// source library) to an image file on demand, as AltiumSchThumbnailAdapter does for a placed
    /// component.
    /// </summary>
    internal class AltiumSchDocThumbnailAdapter : AltiumSchThumbnailAdapter
    {
        public AltiumSchDocThumbnailAdapter(ISch_Component component) : base(component.GetState_LibReference(), component.GetState_SourceLibraryName())
        {
        }
    }
}
