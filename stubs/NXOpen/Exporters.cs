// Plain stand-in of the NXOpen exporters (STEP, STL, DWG, PDF) for running the add-in here; not the real host.
// Each builder writes a small plain-text output file on Commit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NXOpen
{
    public class DexManager
    {
        public StepCreator CreateStepCreator() => new StepCreator();
        public STLCreator CreateStlCreator() => new STLCreator();
        public DxfdwgCreator CreateDxfdwgCreator() => new DxfdwgCreator();
    }

    internal static class OutputWriter
    {
        public static void Write(string path, IEnumerable<string> lines)
        {
            if (string.IsNullOrEmpty(path)) throw new NXException("No output file is set");
            File.WriteAllLines(path, lines);
        }
    }

    public class StepObjectTypes
    {
        public bool Solids { get; set; }
    }

    public class StepCreator
    {
        public enum ExportAsOption { Ap214 }

        public ExportAsOption ExportAs { get; set; }
        public StepObjectTypes ObjectTypes { get; } = new StepObjectTypes();
        public string InputFile { get; set; }
        public string OutputFile { get; set; }
        public bool FileSaveFlag { get; set; }
        public string LayerMask { get; set; }
        public bool ProcessHoldFlag { get; set; }

        public void Commit()
        {
            OutputWriter.Write(OutputFile, new[]
            {
                "ISO-10303-21;",
                "/* plain stand-in STEP export, " + ExportAs + ", solids: " + ObjectTypes.Solids + ", layers: " + LayerMask + " */",
                "HEADER;",
                "FILE_NAME('" + Path.GetFileName(OutputFile) + "');",
                "FILE_DESCRIPTION(('" + InputFile + "'));",
                "ENDSEC;",
                "END-ISO-10303-21;"
            });
        }

        public void Destroy() { }
    }

    public class ObjectSelectionBlock
    {
        internal readonly List<NXObject> Objects = new List<NXObject>();

        public bool Add(NXObject obj)
        {
            Objects.Add(obj);
            return true;
        }
    }

    public class STLCreator
    {
        public bool AutoNormalGen { get; set; }
        public double ChordalTol { get; set; }
        public double AdjacencyTol { get; set; }
        public string OutputFile { get; set; }
        public ObjectSelectionBlock ExportSelectionBlock { get; } = new ObjectSelectionBlock();

        public void Commit()
        {
            var lines = new List<string>();
            foreach (var body in ExportSelectionBlock.Objects)
            {
                lines.Add("solid " + body.Name);
                lines.Add("endsolid " + body.Name);
            }
            OutputWriter.Write(OutputFile, lines);
        }

        public void Destroy() { }
    }

    public class DxfdwgCreator
    {
        public enum ExportDataOption { Drawing }
        public enum OutputFileTypeOption { Dwg }

        public ExportDataOption ExportData { get; set; }
        public OutputFileTypeOption OutputFileType { get; set; }
        public string InputFile { get; set; }
        public string OutputFile { get; set; }

        public void Commit()
        {
            OutputWriter.Write(OutputFile, new[] { "plain stand-in " + OutputFileType + " export, " + ExportData + " of " + InputFile });
        }

        public void Destroy() { }
    }

    public class PlotManager
    {
        private readonly Part part;

        internal PlotManager(Part part) { this.part = part; }

        public PrintPDFBuilder CreatePrintPdfbuilder() => new PrintPDFBuilder(part);
    }

    public class SheetSourceBuilder
    {
        internal NXObject[] Sheets = new NXObject[0];

        public void SetSheets(NXObject[] sheets) { Sheets = sheets ?? new NXObject[0]; }
    }

    public class PrintPDFBuilder
    {
        public enum SizeOption { Custom }
        public enum UnitsOption { Inches }
        public enum ImageResolutionOption { Dpi150 }

        private readonly Part part;

        internal PrintPDFBuilder(Part part) { this.part = part; }

        public double Scale { get; set; }
        public SizeOption Size { get; set; }
        public UnitsOption Units { get; set; }
        public double XDimension { get; set; }
        public double YDimension { get; set; }
        public bool RasterImages { get; set; }
        public ImageResolutionOption ImageResolution { get; set; }
        public SheetSourceBuilder SourceBuilder { get; } = new SheetSourceBuilder();
        public bool CreateNewFromUi { get; set; }
        public string Filename { get; set; }

        public void Commit()
        {
            var lines = new List<string>
            {
                "%PDF-1.4",
                "% plain stand-in PDF of part " + part.FullPath,
                "% page " + XDimension + " x " + YDimension + " " + Units + ", scale " + Scale + ", " + ImageResolution
            };
            lines.AddRange(SourceBuilder.Sheets.Select(s => "% sheet: " + (s == null ? "(model)" : s.Name)));
            lines.Add("%%EOF");
            OutputWriter.Write(Filename, lines);
        }

        public void Destroy() { }
    }
}
