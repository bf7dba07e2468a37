using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using RestSharp;
using SelsaRix.UploaderStorage.ForgeOss.Model;
using SelsaRix.UploaderStorage.Models;

namespace SelsaRix.UploaderStorage.ForgeOss
{
    /// <summary>
    /// Client for the Forge Object Storage Service (OSS) calls ForgeOssStorage needs: check and create
    /// a bucket, list objects by key prefix and upload an object. The token is a two-legged Forge token.
    /// </summary>
    public class ForgeOssApi : BaseApi
    {
        private static readonly string BASE_URL = StorageUrl.Of("https://developer.api.autodesk.com");

        private const string BUCKETS_ENDPOINT = "/oss/v2/buckets";
        private const string BUCKET_DETAILS_ENDPOINT = "/oss/v2/buckets/{bucketKey}/details";
        private const string OBJECTS_ENDPOINT = "/oss/v2/buckets/{bucketKey}/objects";
        private const string OBJECT_ENDPOINT = "/oss/v2/buckets/{bucketKey}/objects/{objectKey}";

        public ForgeOssApi()
            : base(BASE_URL)
        {
        }

        public void SetToken(string token)
        {
            Token = token;
        }

        protected override string Authorization => "Bearer " + Token;

        public bool BucketExists(string bucketKey)
        {
            RestRequest request = InitRequest(BUCKET_DETAILS_ENDPOINT.Replace("{bucketKey}", bucketKey));
            IRestResponse response = GetClient().Execute(request);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new ApiUnauthorizedException("Request '{0} {1}{2}' is not authorized", request.Method, BaseUrl, request.Resource);
            }
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new ApiException(new Exception(response.Content ?? response.ErrorMessage), "Request '{0} {1}{2}' failed. status:'{3}'", request.Method, BaseUrl, request.Resource, response.StatusCode);
            }
            return true;
        }

        /// <summary>
        /// A persistent bucket; bucket keys are lower case letters, digits, '-', '_' and '.'.
        /// </summary>
        public void CreateBucket(string bucketKey)
        {
            RestRequest request = InitRequest(BUCKETS_ENDPOINT, Method.POST);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new { bucketKey, policyKey = "persistent" }), ParameterType.RequestBody);
            ExecuteRequest(request);
        }

        /// <summary>
        /// All objects of the bucket whose key starts with the prefix, page by page.
        /// </summary>
        public List<ForgeOssObject> GetObjects(string bucketKey, string beginsWith)
        {
            var result = new List<ForgeOssObject>();
            string startAt = null;
            do
            {
                RestRequest request = InitRequest(OBJECTS_ENDPOINT.Replace("{bucketKey}", bucketKey));
                request.AddQueryParameter("beginsWith", beginsWith);
                request.AddQueryParameter("limit", "100");
                if (startAt != null)
                {
                    request.AddQueryParameter("startAt", startAt);
                }
                ForgeOssObjectList page = ExecuteRequest<ForgeOssObjectList>(request);
                result.AddRange(page?.Items ?? new List<ForgeOssObject>());
                // The next page starts after the last key of this one.
                startAt = page?.Next == null || result.Count == 0 ? null : result[result.Count - 1].ObjectKey;
            }
            while (startAt != null);
            return result;
        }

        public ForgeOssObject UploadObject(string bucketKey, string objectKey, byte[] content)
        {
            RestRequest request = InitRequest(OBJECT_ENDPOINT.Replace("{bucketKey}", bucketKey).Replace("{objectKey}", Uri.EscapeDataString(objectKey)), Method.PUT);
            request.AddParameter("application/octet-stream", content, ParameterType.RequestBody);
            return ExecuteRequest<ForgeOssObject>(request);
        }
    }
}
