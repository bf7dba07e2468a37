/*
 * Prints every drawing sheet of one NX part into a single PDF file on demand. CreateFileInternaly
 * switches the display part to this part if needed and enters drafting. It then builds and commits
 * the print, and in finally exits drafting and restores the earlier display part. It returns the
 * output path, or null when the part has no sheets or an exception is caught and logged.
 */
using NXOpen;
using NXOpen.Drawings;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using System;


namespace ZalroFen.Exporters
{
    internal class NXDrawingPDFExporter : CADFileReference
    {
        private readonly Session session;
        private readonly Part part;
        private bool needDraftingAppExit;

        public NXDrawingPDFExporter(Session session, Part part):base(null, CADReferenceDataType.DrawingFile, true)
        {
            this.part = part;
            this.session = session;
            // The name keeps the part extension and appends .pdf, so C:\parts\bracket.prt gives
            // bracket.prt.pdf.
            this.Name = System.IO.Path.GetFileName(part.FullPath + ".pdf");
        }

        protected override string CreateFileInternaly(string filePath)
        {
            Part currentPart = session.Parts.Display;

            try
            {
                if (currentPart != part)
                {
                    PartLoadStatus loadStatus;
                    session.Parts.SetActiveDisplay(part, DisplayPartOption.AllowAdditional, PartDisplayPartWorkPartOption.UseLast, out loadStatus);

                }

                var sheetsList = part.DrawingSheets.ToArray();
                   
                // An empty sheet array becomes null so the next line can bail out.
                DrawingSheet[] drawings = sheetsList.Length > 0 ? sheetsList : null;

                // This early return still runs the finally block, so the display part is restored.
                if (drawings == null) { return null; }

                part.Drafting.EnterDraftingApplication();
                needDraftingAppExit = true;

                var pdfBuilder = part.PlotManager.CreatePrintPdfbuilder();

                // The page is a custom 8.5 by 11 inch sheet at scale 1, with raster images at 150
                // dpi.
                pdfBuilder.Scale = 1.0;
                pdfBuilder.Size = PrintPDFBuilder.SizeOption.Custom;
                pdfBuilder.Units = PrintPDFBuilder.UnitsOption.Inches;
                pdfBuilder.XDimension = 8.5;
                pdfBuilder.YDimension = 11.0;

                pdfBuilder.RasterImages = true;
                pdfBuilder.ImageResolution = PrintPDFBuilder.ImageResolutionOption.Dpi150;


                // All sheets of the part go into the one PDF.
                pdfBuilder.SourceBuilder.SetSheets(drawings);
                pdfBuilder.CreateNewFromUi = false;

                pdfBuilder.Filename = filePath;
                pdfBuilder.Commit();
                pdfBuilder.Destroy();

                return filePath;
            }
            catch (Exception e)
            {
                Log.Info("NXStepExporter.CreateFileInternally(). Failed to generate PDF of Drawing, path: '{0}', Message '{1}'", part.Name,e.Message);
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
