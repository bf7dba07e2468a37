using System.Collections.Generic;
using Newtonsoft.Json;
using RestSharp;
using SelsaRix.UploaderStorage.BoxCom.Models;
using SelsaRix.UploaderStorage.Models;

namespace SelsaRix.UploaderStorage.BoxCom
{
    /// <summary>
    /// Client for the Box folder endpoints BoxComStorage uses: list a folder and create a folder.
    /// Uploads go to the upload host through BoxComUploadApi.
    /// </summary>
    public class BoxComApi : BaseApi
    {
        private static readonly string BASE_URL = StorageUrl.Of("https://api.box.com/2.0");

        private const string FOLDERS_ENDPOINT = "/folders";
        private const string FOLDER_ITEMS_ENDPOINT = "/folders/{folderId}/items";

        public BoxComApi(string token)
            : base(BASE_URL, token)
        {
        }

        protected override string Authorization => "Bearer " + Token;

        /// <summary>
        /// The files and folders directly in the folder (up to 1000).
        /// </summary>
        public List<BoxComItem> GetFolderItems(string folderId)
        {
            RestRequest request = InitRequest(FOLDER_ITEMS_ENDPOINT.Replace("{folderId}", folderId));
            request.AddQueryParameter("fields", "id,type,name,size,sha1");
            request.AddQueryParameter("limit", "1000");
            return ExecuteRequest<BoxComCollection>(request)?.Entries;
        }

        public BoxComItem CreateFolder(string name, string parentId)
        {
            RestRequest request = InitRequest(FOLDERS_ENDPOINT, Method.POST);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new { name, parent = new { id = parentId } }), ParameterType.RequestBody);
            return ExecuteRequest<BoxComItem>(request);
        }
    }
}
