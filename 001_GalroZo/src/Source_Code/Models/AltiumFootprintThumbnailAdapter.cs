/*
 * Produces a footprint preview image for a component as a temporary image file reference. The
 * constructor keeps the first implementation and the footprint name and sets Name to the footprint
 * plus ".png". CreateFileInternaly later finds the PCB library that holds that footprint and draws
 * the footprint into the requested file. If the component has no implementation or no footprint,
 * Name is not assigned and no file is produced.
 */
using EDP;
using SCH;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;

namespace GalroZo.Source_Code.Models
{
    internal class AltiumFootprintThumbnailAdapter : CADFileReference
    {
        private string _footprint;
        private IComponentImplementation _componentImpl;
        public AltiumFootprintThumbnailAdapter(IComponent component) : base(filePath: null, referenceType: CADReferenceDataType.Image, isTemporary: true)
        {
            var implCnt = component.DM_ImplementationCount();
            if (implCnt <= 0)
            {
                return;
            }

            _componentImpl = component.DM_Implementations(0);

            _footprint = component.DM_Footprint();

            if (string.IsNullOrEmpty(_footprint))
            {
                return;
            }

            Name = _footprint + ".png";
        }

        /// <summary>
        /// Returns null when the constructor stopped early. Otherwise the implementation reports
        /// the PCBLIB data file that holds the footprint. The footprint is then drawn to filePath
        /// in full colour at print scale, and filePath is returned; without a library file the
        /// result is null.
        /// </summary>
        protected override string CreateFileInternaly(string filePath)
        {
            if (_componentImpl == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(Name))
            {
                return null;
            }

            string pcbLibFileName = null;
            _componentImpl.DM_DatafileFullPath(0, _footprint, "PCBLIB", ref pcbLibFileName);
            if (!string.IsNullOrEmpty(pcbLibFileName))
            {
                var modelEditor = EDP.Utils.LoadModelTypeManager().ModelTypeFromName("PCBLIB").Editor();
                modelEditor.DrawModelToMetaFile(filePath, _footprint, pcbLibFileName, TPaintColorMode.epcmFullColor, TPaintScaleMode.epsmPrint);
                return filePath;
            }

            return null;
        }
    }
}
