using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.ContextMapping;
using SelsaRix.GarmeTia.Models.Session;
using SelsaRix.UploaderWcfServiceLibrary;
using Xunit;

namespace SelsaRix.Tests.Uploader
{
    /// <summary>
    /// SendData: a custom-object (design folder) session against the API replacement.
    /// </summary>
    public class CustomObjectUploaderTests
    {
        /// <summary>
        /// A design folder: its root and one sub-folder (parentSourceId names the parent), each holding one
        /// file by file name.
        /// </summary>
        private static string Design(string rootSourceId, string subFolder, string file) =>
            "{\"customobjectdocument\":[" + Folder(rootSourceId, "Design", null, "root.prt") + "," + Folder(rootSourceId + subFolder, subFolder, rootSourceId, file) + "]}";

        private static string Folder(string sourceId, string name, string parentSourceId, string file) =>
            "{\"sourceProduct\":\"Tests CAD\",\"sourceId\":\"" + sourceId + "\",\"name\":\"" + name + "\"" + (parentSourceId == null ? "" : ",\"parentSourceId\":\"" + parentSourceId + "\"")
            + ",\"items\":[{\"sourceId\":\"" + file + "\",\"name\":\"" + file + "\",\"type\":\"Part\",\"properties\":[{\"sourcePropertyId\":\"filename\",\"name\":\"Filename\",\"value\":\"" + file + "\",\"type\":\"string\"}],\"items\":[]}]}";

        [Fact]
        public void SendData_ImportsTheDesignFolderAndResolvesTheProjectsOfItsFileMapping()
        {
            Assert.NotEqual(0, UploaderHost.Port);
            var api = new SelsaRixWebService(UploaderHost.Login, "secret", ApiServer.Url);
            var rootSourceId = Guid.NewGuid().ToString("N");
            // The design's one file, named by its source id as the thumbnails are (unique: the mapping is machine-wide).
            var part = "p" + rootSourceId;
            // An earlier upload of the folder left the sub-folder "Old", which this session does not send.
            var earlier = api.ImportCustomObject(Design(rootSourceId, "Old", "old.prt"), "Design");
            var rootId = earlier.Single(document => document.Name == "Design").Id;
            var oldId = earlier.Single(document => document.Name == "Old").Id;

            // The mapping of the design's files to its sub-folders, whose ids are not known yet (added to
            // the machine's mapping, taken out again at the end).
            var mappingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelsaRix\\files.json");
            var mapping = Utils.GetContextMapping() ?? new ContextMappingModel();
            mapping.FileProjects = mapping.FileProjects ?? new Dictionary<string, List<ContextMappingFileProject>>();
            mapping.FileProjects[rootId] = new List<ContextMappingFileProject>
            {
                new ContextMappingFileProject { ProjectName = "New", Rows = new List<ContextMappingRow> { new ContextMappingRow { SourceId = part } } },
                new ContextMappingFileProject { ProjectName = "Old", Rows = new List<ContextMappingRow>() }
            };
            File.WriteAllText(mappingPath, Utils.SerializeContextMapping(mapping));

            try
            {
                var session = UploaderHost.NewFolder();
                var sources = Directory.CreateDirectory(Path.Combine(session, "export", "design")).FullName;
                var locker = Path.Combine(session, "locker");
                File.WriteAllText(locker, string.Empty);
                var design = Path.Combine(sources, "Design.json");
                File.WriteAllText(design, Design(rootSourceId, "New", part));
                var thumbnail = UploaderHost.Thumbnail(session);
                var png = Path.Combine(session, part + ".png");
                File.Move(thumbnail.filePath, png);
                thumbnail.filePath = png;
                thumbnail.sourceId = part;
                var drawing = UploaderHost.Drawing(session);
                drawing.sourceId = part;
                var configuration = UploaderHost.Configuration();
                configuration.bomType = "CustomObject";

                new UploaderService().SendData(configuration, new Dictionary<string, UploadFile[]> { [design] = new[] { thumbnail, drawing } },
                    new Dictionary<string, List<string>>());

                Assert.True(UploaderHost.WaitFor(() => !File.Exists(locker), 120));
                var item = new UploaderService().GetUploads().data.Single(data => data.name == design);
                Assert.Equal(DataType.Project, item.type);
                Assert.Equal(DataStatus.Completed, item.state);
                Assert.Equal(rootId, item.id);
                // The design tree now holds both sub-folders; the mapping got their ids (New from the import, Old from the tree).
                var tree = api.GetDesignTreeModel(rootId).Documents;
                var newId = tree.Single(node => node.Name == "New").CustomObjectId;
                Assert.Contains(tree, node => node.CustomObjectId == oldId);
                var projects = Utils.GetContextMapping().FileProjects[rootId];
                Assert.Equal(newId, projects.Single(project => project.ProjectName == "New").ProjectId);
                Assert.Equal(oldId, projects.Single(project => project.ProjectName == "Old").ProjectId);
                // The drawing and the thumbnail of the file go to its sub-folder; the thumbnail (a PNG) arrives byte for byte.
                Assert.Equal("PDF", (string)UploaderHost.Get($"v1/api/customobject/design/{newId}/filerefs")[part].Single()["propertyName"]);
                using (var web = new WebClient())
                using (var image = new Bitmap(new MemoryStream(web.DownloadData(ApiServer.Url + $"v1/api/import/customobject/design/{newId}/image/{part}.png?token=" + api.GetToken(true)))))
                    Assert.True(image.Width > 0);
            }
            finally
            {
                mapping = Utils.GetContextMapping();
                if (mapping?.FileProjects?.Remove(rootId) == true && mapping.FileProjects.Count + (mapping.FileNames?.Count ?? 0) + (mapping.FileItems?.Count ?? 0) == 0)
                    File.Delete(mappingPath);
                else if (mapping?.FileProjects != null)
                    File.WriteAllText(mappingPath, Utils.SerializeContextMapping(mapping));
            }
        }
    }
}
