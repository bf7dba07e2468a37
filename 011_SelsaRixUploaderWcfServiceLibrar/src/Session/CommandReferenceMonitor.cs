using System.Collections.Generic;

namespace SelsaRix.UploaderWcfServiceLibrary.Session
{
    /// <summary>
    /// What a catalog or custom-object source has handed to the upload queue: the request ids sent
    /// and which kinds of files (thumbnails, general files, 3D views) went through, so a repeated run
    /// sends only the kinds that failed.
    /// </summary>
    public class CommandReferenceMonitor
    {
        public string ItemName { get; set; }
        public List<string> RequestIds { get; } = new List<string>();
        public bool ThumbnailsSuccess { get; set; }
        public bool GeneralFilesSuccess { get; set; }
        public bool ViewsSuccess { get; set; }
    }
}
