using System.IO;
using EDP;
using SCH;
using SelsaRix.Serializer.Model;

namespace GalroZo.Source_Code.Adapters
{
    /// <summary>
    /// Thumbnail reference that draws a schematic component's symbol (its library reference in its
    /// source library) to an image file on demand; it is marked temporary, so the file exists only
    /// for the export.
    /// </summary>
    internal class AltiumSchDocThumbnailAdapter : CADFileReference
    {
        private readonly string _libraryReference;
        private readonly string _sourceLibraryName;

        public AltiumSchDocThumbnailAdapter(ISch_Component component) : base(filePath: null, referenceType: CADReferenceDataType.Image, isTemporary: true)
        {
            _libraryReference = component.GetState_LibReference();
            _sourceLibraryName = component.GetState_SourceLibraryName();

            // Without a library reference there is nothing to draw; Name stays empty and no file is made.
            if (string.IsNullOrEmpty(_libraryReference))
            {
                return;
            }

            Name = Path.GetFileNameWithoutExtension(_sourceLibraryName ?? string.Empty) + "_" + _libraryReference + ".png";
        }

        protected override string CreateFileInternaly(string filePath)
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                return null;
            }

            var modelEditor = EDP.Utils.LoadModelTypeManager().ModelTypeFromName("SCHLIB").Editor();
            modelEditor.DrawModelToMetaFile(filePath, _libraryReference, _sourceLibraryName, TPaintColorMode.epcmFullColor, TPaintScaleMode.epsmPrint);
            return filePath;
        }
    }
}
