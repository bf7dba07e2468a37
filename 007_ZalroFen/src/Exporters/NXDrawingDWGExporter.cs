/*
 * Writes the drawing sheets of one NX part to a DWG file when the serializer asks for it.
 * CreateFileInternaly first makes the part the display part if another part is shown. It then
 * enters drafting and runs a DXF/DWG creator on the part file. Its finally block leaves drafting
 * and puts the earlier display part back. It returns the output path on success, and null when the
 * part has no sheets or any step throws.
 */
using NXOpen;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using System;

namespace ZalroFen.Exporters
{
    internal class NXDrawingDWGExporter : CADFileReference
    {
        private readonly Session session;
        private readonly Part part;
        private bool needDraftingAppExit;

        /// <summary>
        /// The base gets a null path, the DwgDrawing type and isTemporary true. The name swaps the
        /// part's extension, so C:\parts\bracket.prt gives bracket.dwg.
        /// </summary>
        public NXDrawingDWGExporter(Session session, Part part):base(null, CADReferenceDataType.DwgDrawing, true)
        {
            this.session = session;
            this.part = part;
            this.Name = System.IO.Path.GetFileName(System.IO.Path.ChangeExtension(part.FullPath, "dwg"));

        }
        protected override string CreateFileInternaly(string filePath)
        {
            // Saved before any switch so the finally block can restore it. Parts are compared by
            // reference.
            Part currentPart = session.Parts.Display;

            try
            {
                if (currentPart != part)
                {
                    PartLoadStatus loadStatus;
                    session.Parts.SetActiveDisplay(part, DisplayPartOption.AllowAdditional, PartDisplayPartWorkPartOption.UseLast, out loadStatus);
                }

                NXOpen.Drawings.DrawingSheet [] sheetList = part.DrawingSheets.ToArray();
                    
                // With no sheets nothing is exported: control falls past the try and the method
                // returns null.
                if (sheetList.Length > 0)
                {
                    part.Drafting.EnterDraftingApplication();
                    needDraftingAppExit = true;

                    // The file is written by exporting the drawing sheets of the part to the given path, while in the
                    // drafting application.
                    DxfdwgCreator dwgCreator = session.DexManager.CreateDxfdwgCreator();
                    try
                    {
                        dwgCreator.ExportData = DxfdwgCreator.ExportDataOption.Drawing;
                        dwgCreator.OutputFileType = DxfdwgCreator.OutputFileTypeOption.Dwg;
                        dwgCreator.InputFile = part.FullPath;
                        dwgCreator.OutputFile = filePath;
                        dwgCreator.Commit();
                    }
                    finally
                    {
                        // Destroy runs even if Commit throws; that exception then reaches the
                        // outer catch.
                        dwgCreator.Destroy();
                    }
                    return filePath;
                }
            }
            catch (Exception e)
            {
                // Failures are logged at info level and not rethrown, so the caller gets null.
                Log.Info("NXDrawingDWGExporter.CreateFileInternally(). Failed to generate DWG, path: '{0}', Message '{1}'", part.Name,e.Message);
            }
            finally
            {
                if (needDraftingAppExit)
                {
                    part.Drafting.ExitDraftingApplication();
                }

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
