/*
 * Exposes one POST route, /uploaderService, on the Nancy host: the request body is read as JSON,
 * deserialized into an UploadFilesRequest and handed to a new UploaderService, whose UploadFiles
 * result is returned as the response.
 */
using Nancy;
using Nancy.Extensions;
using SelsaRix.GarmeTia;

namespace SelsaRix.UploaderWcfServiceLibrary
{
    /// <summary>
    /// Set up rest api for passing upload requests to the Uploader
    /// </summary>
    public class RestApiUploaderServiceConnection : NancyModule
    {
        public RestApiUploaderServiceConnection()
        { 
            // The route answers false without calling the uploader when the body is empty or
            // deserializes to null.
            Post<bool>("/uploaderService", val =>
            {
                var json = this.Context.Request.Body.AsString();
                var data = ProcessRequest(json);
                if (data == null)
                {
                    return false;
                }

                // A fresh UploaderService is created for every request.
                var uploadService = new UploaderService();
                return uploadService.UploadFiles(data);
            });
        }

        private UploadFilesRequest ProcessRequest(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            var request = JSONSerializaer.Deserialize<UploadFilesRequest>(json);

            if (request == null)
            {
                return null;
            }

            return request;
        }


    }
}
