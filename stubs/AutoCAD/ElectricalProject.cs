// Plain stand-in of the AutoCAD Electrical project API for running the add-in here; not the real host.
// The active project is the full path of its .wdp file; a host sets it with SetActiveProject.
using System.IO;

namespace Autodesk.Electrical.Project
{
    public class ProjectManager
    {
        private static readonly ProjectManager instance = new ProjectManager();
        private Project activeProject;

        public static ProjectManager GetInstance() => instance;

        public Project GetActiveProject() => activeProject;

        public void SetActiveProject(string projectFileName)
        {
            activeProject = string.IsNullOrEmpty(projectFileName) ? null : new Project(Path.GetFullPath(projectFileName));
        }
    }

    public class Project
    {
        private readonly string projectFileName;
        internal Project(string projectFileName) { this.projectFileName = projectFileName; }
        public string GetProjectID() => projectFileName;
    }
}
