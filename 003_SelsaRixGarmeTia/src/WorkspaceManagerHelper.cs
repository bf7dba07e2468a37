/*
 * Carries boolean switches and a list of files to download as plain settable properties; it has no
 * behavior, and DownloadFiles stays null until assigned.
 */
using System.Collections.Generic;

namespace SelsaRix.GarmeTia
{
    public class WorkspaceManagerHelper
    {
        public bool AttachMe { get; set; }
        public bool FocusOnMe { get; set; }
        public bool SendWmData { get; set; }
        public bool ReleaseFiles { get; set; }
        public bool EnableDesignStructure { get; set; }
        public List<string> DownloadFiles { get; set; }
    }
}
