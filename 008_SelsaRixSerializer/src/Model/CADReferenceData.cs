using SelsaRix.ConfigurationStore.Enums;
using System.ComponentModel;
using System.IO;

namespace SelsaRix.Serializer.Model
{
    /// <summary>
    /// A file that goes with a CAD entity (thumbnail, drawing, exported model...). It either points
    /// at an existing file or creates its file on demand through CreateFileInternaly.
    /// </summary>
    public abstract class CADReferenceData
    {
        protected CADReferenceData(string filePath, CADReferenceDataType referenceType)
        {
            FilePath = filePath;
            Type = referenceType;
        }

        public string FilePath { get; protected set; }
        public CADReferenceDataType Type { get; protected set; }
        public CADDataType CADFileDataType { get; protected set; }

        private string name;
        public string Name
        {
            get => name ?? (FilePath == null ? null : Path.GetFileName(FilePath));
            set => name = value;
        }

        /// <summary>
        /// The existing file, or the file this reference is created as in the given folder: its
        /// path, or null when it can't be made.
        /// </summary>
        public string SaveIfNotExist(string folder)
        {
            if (!string.IsNullOrEmpty(FilePath) && Path.IsPathRooted(FilePath) && File.Exists(FilePath))
            {
                return FilePath;
            }
            if (string.IsNullOrWhiteSpace(Name))
            {
                return null;
            }
            var path = Path.Combine(folder, Name);
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(folder);
                path = CreateFileInternaly(path);
            }
            if (path == null || !File.Exists(path))
            {
                return null;
            }
            FilePath = path;
            return path;
        }

        public string GetFilePath() => FilePath;

        protected virtual string CreateFileInternaly(string filePath) => null;
    }

    public class CADFileReference : CADReferenceData
    {
        public CADFileReference(string filePath, CADReferenceDataType referenceType, bool isTemporary = false)
            : base(filePath, referenceType)
        {
            IsTemporary = isTemporary;
        }

        /// <summary>
        /// A temporary file is made for the upload only and is deleted after it.
        /// </summary>
        public bool IsTemporary { get; }
    }

    /// <summary>
    /// The display name is the file type sent with an upload; the uploader keys on "Thumbnail" and
    /// "Autodesk Viewer". The description names the files in progress messages.
    /// </summary>
    public enum CADReferenceDataType
    {
        [Display(DisplayName = "Thumbnail"), Description("thumbnail")]
        Image,
        [Display(DisplayName = "Design URL"), Description("design link")]
        DesignURL,
        [Display(DisplayName = "CAD"), Description("CAD")]
        NativeCAD,
        [Display(DisplayName = "Autodesk Viewer"), Description("3D view")]
        BomViewer,
        [Display(DisplayName = "PDF"), Description("2D PDF")]
        FlattenedVector,
        [Display(DisplayName = "PDF"), Description("3D PDF")]
        FullView,
        [Display(DisplayName = "Drawing"), Description("drawing")]
        DrawingFile,
        [Display(DisplayName = "DXF Drawing"), Description("DXF drawing")]
        DxfDrawing,
        [Display(DisplayName = "DWG Drawing"), Description("DWG drawing")]
        DwgDrawing,
        [Display(DisplayName = "IDW Drawing"), Description("IDW drawing")]
        IdwDrawing,
        [Display(DisplayName = "DRW Drawing"), Description("DRW drawing")]
        DrwDrawing,
        [Display(DisplayName = "STEP"), Description("STEP")]
        StepModel,
        [Display(DisplayName = "STL"), Description("STL")]
        StlModel,
        [Display(DisplayName = "STEP"), Description("STEP")]
        StepCAD,
        [Display(DisplayName = "STL"), Description("STL")]
        StlCAD,
        [Display(DisplayName = "DXF"), Description("DXF")]
        DxfCAD,
        [Display(DisplayName = "DWG"), Description("DWG")]
        DwgCAD,
        [Display(DisplayName = "Parasolid"), Description("Parasolid")]
        ParasolidCAD,
        [Display(DisplayName = "eDrawings"), Description("eDrawings")]
        eDrawings
    }

    /// <summary>
    /// Whether a reference file holds one part or a whole structure, or which mesh it is.
    /// </summary>
    public enum CADDataType
    {
        SimpleFile,
        ComplexFile,
        x_stl,
        x_cgr
    }
}
