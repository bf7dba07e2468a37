using System.IO;
using EDP;
using SelsaRix.Serializer.Model;

namespace GalroZo.Source_Code.Adapters
{
    /// <summary>
    /// Thumbnail reference that draws a placed component's schematic symbol (its library reference
    /// in its source library) to an image file on demand; it is marked temporary, so the file exists
    /// only for the export.
    /// </summary>
    internal class AltiumSchThumbnailAdapter : CADFileReference
    {
        private readonly string _libraryReference;
        private readonly string _sourceLibraryName;

        public AltiumSchThumbnailAdapter(IComponent component) : this(component.DM_LibraryReference(), component.DM_SourceLibraryName())
        {
        }

        protected AltiumSchThumbnailAdapter(string libraryReference, string sourceLibraryName) : base(filePath: null, referenceType: CADReferenceDataType.Image, isTemporary: true)
        {
            _libraryReference = libraryReference;
            _sourceLibraryName = sourceLibraryName;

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
