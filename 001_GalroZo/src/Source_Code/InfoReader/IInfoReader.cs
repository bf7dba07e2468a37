using System.Collections.Generic;
using EDP;

namespace GalroZo.Source_Code.InfoReader
{
    /// <summary>
    /// What an assembly is read from: a whole project or one document within its project.
    /// </summary>
    internal interface IInfoReader
    {
        string GetConfigurationName();

        IEnumerable<IDocument> GetDocuments();

        string GetFilePath();

        string GetName();

        IProject GetProject();

        string GetSourceId();

        string GetPartNumber(string partNumberPropertyName);
    }
}
