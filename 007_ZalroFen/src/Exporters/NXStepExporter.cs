/*
 * Exports an NX part or assembly to a STEP file on demand. The constructor fixes the STEP schema
 * option and marks the reference as a complex file for assemblies and a simple file otherwise.
 * CreateFileInternaly switches the display part to this part if needed and configures and commits
 * a StepCreator on the part file. It restores the earlier display part in finally, returning the
 * path, or null after logging a caught exception.
 */
using NXOpen;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using System;

namespace ZalroFen.Exporters
{
    internal class NXStepExporter : CADFileReference
    {
        private readonly Session session;
        private readonly Part part;
        /// <summary>
        /// Chosen by the caller; the entity adapter passes AP214.
        /// </summary>
        private readonly StepCreator.ExportAsOption stepOption;

        public NXStepExporter(Session session, Part part, StepCreator.ExportAsOption stepOption,CADEntityType type) : base(null, CADReferenceDataType.StepCAD, true)
        {
            // Only the Assembly type gives ComplexFile; Part and any other value give SimpleFile.
            CADFileDataType = type == CADEntityType.Assembly ? CADDataType.ComplexFile : CADDataType.SimpleFile;
            this.session = session;
            this.part = part;
            this.stepOption = stepOption;
            // The extension is replaced, so bracket.prt becomes bracket.stp.
            this.Name = System.IO.Path.GetFileName(System.IO.Path.ChangeExtension(part.FullPath, "stp"));

        }

        protected override string CreateFileInternaly(string filePath)
        {
            Part currentPart = session.Parts.Display;

            try
            {
                if (currentPart != this.part)
                {
                    PartLoadStatus loadStatus;
                    session.Parts.SetActiveDisplay(part, DisplayPartOption.AllowAdditional, PartDisplayPartWorkPartOption.UseLast, out loadStatus);
                }
                StepCreator exporter = session.DexManager.CreateStepCreator();

                exporter.ExportAs = stepOption;

                //*** USE ONLY SOLID MODELS. NO SHEET BODIES, WIRES OR POINTS ***
                exporter.ObjectTypes.Solids = true;

                //*** EXPORT FILE ***
                exporter.InputFile = part.FullPath;
                exporter.OutputFile = filePath;

                // *** DO NOT SAVE FILE WHEN EXPORTING ***
                exporter.FileSaveFlag = false;

                //*** SET LAYERS TO EXPORT ***
                exporter.LayerMask = "1-256";

                //*** INDICATE THAT WE WANT TO KEEP HOLDER OPEN AFTER COMMIT IS HIT ***
                exporter.ProcessHoldFlag = true;

                //*** COMMIT THE STEP EXPORT ***
                exporter.Commit();

                // Releases the creator once Commit has returned.
                exporter.Destroy();

                return filePath;
            }
            catch (Exception e)
            {
                Log.Info("NXStepExporter.CreateFileInternally(). Failed to generate STEP, path: '{0}', Message '{1}'", part.Name, e.Message);
            }
            finally
            {
               
                if (currentPart != part)
                {
                    PartLoadStatus loadStatus;
                    session.Parts.SetActiveDisplay(currentPart, DisplayPartOption.AllowAdditional, PartDisplayPartWorkPartOption.UseLast, out loadStatus);
                }
            }
            return null;
        }
    }
}
