/*
 * WCF service contract for the uploader host, exposing five operations to clients through the
 * service binding: SendData, UploadFiles, GetUploads, ClearUploadsData and SetActiveState. Each
 * one carries [OperationContract], and the interface holds no behaviour of its own.
 */
using SelsaRix.UploaderWcfServiceLibrary.Models;
using SelsaRix.UploaderWcfServiceLibrary.Db;
using System.Collections.Generic;
using System.ServiceModel;

namespace SelsaRix.UploaderWcfServiceLibrary
{
    [ServiceContract]
    public interface IUploaderService
    {
        [OperationContract]
        void SendData(UploadConfiguration configuration, Dictionary<string, UploadFile[]> uploadFiles, Dictionary<string, List<string>> linkMapping);

        [OperationContract]
        bool UploadFiles(UploadFilesRequest data);

        [OperationContract]
        GetUploadsState GetUploads();

        [OperationContract]
        void ClearUploadsData();

        [OperationContract]
        void SetActiveState(bool state);
    }
}
