/*
 * Produces a PDF for an NX part, registered as the FullView reference, using the same page and
 * image settings as the drawing PDF exporter. Unlike that exporter, it neither requires drawing
 * sheets nor enters drafting. It switches the display part if needed, commits the print to the
 * requested path and restores the earlier display part in finally. It returns the path, or null
 * after logging a caught exception.
 */
using NXOpen;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using System;

namespace ZalroFen.Exporters
{
    internal class NXModelPDFAdapter : CADFileReference
    {
        private readonly Session session;
        private readonly Part part;

        public NXModelPDFAdapter(Session session, Part part):base(null, CADReferenceDataType.FullView, true)
        {
            // The extension is replaced, so C:\parts\bracket.prt gives bracket.pdf.
            this.Name = System.IO.Path.GetFileName(System.IO.Path.ChangeExtension(part.FullPath, "pdf"));
            this.session = session;
            this.part = part;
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
       
                var pdfBuilder = part.PlotManager.CreatePrintPdfbuilder();

                pdfBuilder.Scale = 1.0;
                pdfBuilder.Size = PrintPDFBuilder.SizeOption.Custom;
                pdfBuilder.Units = PrintPDFBuilder.UnitsOption.Inches;
                pdfBuilder.XDimension = 8.5;
                pdfBuilder.YDimension = 11.0;

                pdfBuilder.RasterImages = true;
                pdfBuilder.ImageResolution = PrintPDFBuilder.ImageResolutionOption.Dpi150;


                // The sheet list is a one-element array whose only element is null.
                pdfBuilder.SourceBuilder.SetSheets(new NXObject[1]);
                pdfBuilder.CreateNewFromUi = false;

                pdfBuilder.Filename = filePath;
                pdfBuilder.Commit();
                pdfBuilder.Destroy();

                // Reached only if Commit and Destroy both return without throwing.
                return filePath;
            }
            catch (Exception e)
            {
                Log.Info("NXModelPDFAdapter.CreateFileInternally(). Failed to generate PDF, path: '{0}', Message '{1}'", part.Name, e.Message);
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
