using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using SelsaRix.GarmeTia.Models.Session;
using SelsaRix.Monitor.DataModel.Helpers;
using SelsaRix.Tests.Uploader;
using SelsaRix.UploaderWcfServiceLibrary;
using SelsaRix.UploaderWcfServiceLibrary.Models;
using Proxy = SelsaRix.Monitor.UploaderServiceReference;
using Xunit;

namespace SelsaRix.Tests.Monitor
{
    /// <summary>
    /// The Monitor (002). Its window and MonitorFormModel are WPF and do not load under Mono (the model
    /// holds the window), and its net.pipe client cannot open a channel there; so what is tested is what
    /// the model is fed: the service's GetUploads as the Monitor's proxy receives it over WCF.
    /// </summary>
    public class MonitorTests
    {
        /// <summary>
        /// What WCF does with a reply: the service's object written by DataContractSerializer and read
        /// back as the proxy's type.
        /// </summary>
        private static T Cross<T>(object reply)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(reply.GetType()).WriteObject(stream, reply);
                stream.Position = 0;
                return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
            }
        }

        [Fact]
        public void GetUploads_AfterAnUpload_ReachesTheMonitorWithItsFilesAndPauseState()
        {
            var service = new UploaderService();
            var request = UploaderHost.Request("doc" + Guid.NewGuid().ToString("N"), UploaderHost.NewFolder());
            Assert.NotEqual(0, UploaderHost.Port);
            Assert.True(service.UploadFiles(request));
            Assert.True(UploaderHost.WaitFor(() => UploaderHost.Status(request.files[1].filePath) == EUploadStatus.RefUpdated));

            var reply = service.GetUploads();
            var state = Cross<Proxy.GetUploadsState>(reply);
            Assert.True(state.activeStatus);
            Assert.Equal(reply.serviceVersion, state.serviceVersion);
            Assert.Equal(reply.files.Count, state.files.Length);
            Assert.Equal(reply.data.Count, state.data.Length);
            // Both files count as "Success" in the Monitor: the thumbnail uploaded to SelsaRix, the drawing's reference updated.
            var thumbnail = state.files.Last(file => file.name == request.files[0].filePath);
            Assert.Equal(Proxy.EStorageType.SelsaRix, thumbnail.storage);
            Assert.Equal(Proxy.EUploadStatus.Uploaded, thumbnail.status);
            var drawing = state.files.Last(file => file.name == request.files[1].filePath);
            Assert.Equal(Proxy.EStorageType.SelsaRixStorage, drawing.storage);
            Assert.Equal(Proxy.EUploadStatus.RefUpdated, drawing.status);

            // The Monitor's Stop menu: the service pauses and says so in the next poll.
            service.SetActiveState(false);
            try
            {
                Assert.False(Cross<Proxy.GetUploadsState>(service.GetUploads()).activeStatus);
            }
            finally
            {
                service.SetActiveState(true);
            }
            Assert.True(Cross<Proxy.GetUploadsState>(service.GetUploads()).activeStatus);
        }

        [Fact]
        public void EveryDataTypeAndStatus_OfTheService_IsKnownToTheMonitor()
        {
            var reply = new GetUploadsState();
            foreach (DataType type in Enum.GetValues(typeof(DataType)))
                foreach (DataStatus status in Enum.GetValues(typeof(DataStatus)))
                    reply.data.Add(new UploadDataInfo { name = $"{type} {status}.json", type = type, state = status, dateAdded = DateTime.Now.Ticks });

            var state = Cross<Proxy.GetUploadsState>(reply);
            Assert.Equal(reply.data.Select(item => $"{item.name} {item.type} {item.state} {item.dateAdded}"),
                state.data.Select(item => $"{item.name} {item.type} {item.state} {item.dateAdded}"));
            Assert.Empty(state.files);
        }
    }
}
