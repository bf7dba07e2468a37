using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models.ContextMapping
{
    /// <summary>
    /// Content of the shared files.json: display names of uploaded files (FileNames), file items
    /// (FileItems) and, per root design project id, the sub-projects the files belong to (FileProjects).
    /// </summary>
    public class ContextMappingModel
    {
        public Dictionary<string, string> FileNames { get; set; }
        public Dictionary<string, string> FileItems { get; set; }
        public Dictionary<string, List<ContextMappingFileProject>> FileProjects { get; set; }
    }

    /// <summary>
    /// A design sub-project; ProjectId is empty until the project is known on the server.
    /// </summary>
    public class ContextMappingFileProject
    {
        public string ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string ParentPath { get; set; }
        public List<ContextMappingRow> Rows { get; set; }
    }

    public class ContextMappingRow
    {
        public string SourceId { get; set; }
    }
}
