/*
 * Wraps the remote project and data REST service over RestSharp. Each public method fills an
 * endpoint template, builds a request through InitRequest and sends it through ExecuteRequest<T>,
 * which unwraps the JSON:API envelope to its data member. Read methods (hubs, projects, folder
 * contents) add optional filter query parameters. Write methods serialize a hand-built
 * A360ApiResponse<A360Item> envelope as the POST body. A file upload needs a fixed order of calls
 * from the caller: CreateFileStorage yields a storage id, UploadFile PUTs the bytes to the bucket
 * object parsed from that id, and CreateNewFileVersion or UpdateFileVersion then links that
 * storage id to an item.
 */
using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage.A360.Models;
using SelsaRix.UploaderStorage.A360.Models.Base;
using SelsaRix.UploaderStorage.A360.Models.Folder;
using SelsaRix.UploaderStorage.A360.Models.Hub;
using SelsaRix.UploaderStorage.A360.Models.Project;
using SelsaRix.UploaderStorage.A360.Models.Relationship;
using SelsaRix.UploaderStorage.Models;
using RestSharp;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace SelsaRix.UploaderStorage.A360
{
    public class A360Api : BaseApi
    {
        /// <summary>
        /// Root host handed to BaseApi through StorageUrl.Of; the endpoint templates below are
        /// relative paths.
        /// </summary>
        private static readonly string BASE_URL = StorageUrl.Of("https://developer.api.autodesk.com");

        /// <summary>
        /// Path templates: the method that uses each one swaps every {name} placeholder with
        /// StringBuilder.Replace, e.g. PROJECTS_ENDPOINT with hubId "h1" becomes
        /// /project/v1/hubs/h1/projects.
        /// </summary>
        private const string HUBS_ENDPOINT = "/project/v1/hubs";
        private const string PROJECTS_ENDPOINT = "/project/v1/hubs/{hubId}/projects";
        private const string FOLDERS_ENDPOINT = "/data/v1/projects/{projectId}/folders";
        private const string FOLDERS_CONTENT_ENDPOINT = "/data/v1/projects/{projectId}/folders/{folderId}/contents";
        private const string STORAGE_ENDPOINT = "/data/v1/projects/{projectId}/storage";
        private const string ITEMS_ENDPOINT = "/data/v1/projects/{projectId}/items";
        private const string VERIONS_ENDPOINT = "/data/v1/projects/{projectId}/versions";
        /// <summary>
        /// Object path in the bucket store; bucketKey and objectName are taken from the storage id
        /// parsed in UploadFile, not passed in by the caller directly.
        /// </summary>
        private const string BUCKET_ENDPOINT = "/oss/v2/buckets/{bucketKey}/objects/{objectName}";
        public A360Api(string token)
            : base(BASE_URL, token)
        { }

        protected override RestRequest InitRequest(string url, Method method = Method.GET)
        {
            RestRequest request = new RestRequest(url, method)
            {
                RequestFormat = DataFormat.Json
            };
            request.AddHeader("Accept", "application/json");
            // The token is sent verbatim as the header value, so any scheme prefix the service
            // expects has to be part of the token itself.
            request.AddHeader("Authorization", Token);

            return request;
        }

        /// <summary>
        /// Responses arrive wrapped in a JSON:API envelope; the base call deserializes into
        /// A360ApiResponse&lt;T&gt; and only its Data member is returned, so any other envelope
        /// content is dropped.
        /// </summary>
        protected override T ExecuteRequest<T>(RestRequest request)
        {
            var response = base.ExecuteRequest<A360ApiResponse<T>>(request);
            return response.Data;
        }

        public List<A360Hub> GetHubs(string extensionType = null)
        {
            RestRequest request = InitRequest(HUBS_ENDPOINT, Method.GET);
            // The filter is added only when given; a null extensionType sends no filter parameter
            // at all.
            if (extensionType != null)
            {
                request.AddQueryParameter("filter[extension.type]", extensionType);
            }
            return ExecuteRequest<List<A360Hub>>(request);
        }

        public List<A360Project> GetProjects(string hubId, string projectName = null)
        {
            StringBuilder builder = new StringBuilder(PROJECTS_ENDPOINT)
                .Replace("{hubId}", hubId);
            RestRequest request = InitRequest(builder.ToString(), Method.GET);
            // Server-side name filter; the caller in A360Storage still compares the name itself
            // before accepting a project.
            if (projectName != null)
            {
                request.AddQueryParameter("filter[attributes.name]", projectName);
            }
            return ExecuteRequest<List<A360Project>>(request);
        }

        /// <summary>
        /// Lists a folder's entries; both filters are optional and can be combined, and the callers
        /// in A360Storage take only the first entry returned.
        /// </summary>
        public List<A360Item> GetContent(string projectId, string folderId, string extensionType = null, string name = null)
        {
            StringBuilder builder = new StringBuilder(FOLDERS_CONTENT_ENDPOINT)
                .Replace("{projectId}", projectId)
                .Replace("{folderId}", folderId);
            RestRequest request = InitRequest(builder.ToString(), Method.GET);
            if (extensionType != null)
            {
                //filter[extension.type]=items:autodesk.core:File
                request.AddQueryParameter("filter[extension.type]", extensionType);
            }
            if (name != null)
            {
                request.AddQueryParameter("filter[attributes.displayName]", name);
            }
            return ExecuteRequest<List<A360Item>>(request);
        }

        /// <summary>
        /// Builds a JSON:API create-folder body and POSTs it to the project's folders endpoint,
        /// returning the created folder. The body holds data of type folders with the given name
        /// and folder extension, plus a parent relationship pointing at parentId.
        /// </summary>
        public A360Item CreateNewFolder(string projectId, string parentId, string name)
        {
            StringBuilder builder = new StringBuilder(FOLDERS_ENDPOINT)
                .Replace("{projectId}", projectId);
            //Create body object
            A360ApiResponse<A360Item> body = new A360ApiResponse<A360Item>()
            {
                Jsonapi = new A360Jsonapi()
                {
                    Version = "1.0"
                },
                Data = new A360Item()
            };
            var folder = body.Data;
            folder.Type = "folders";
            folder.Attributes = new A360ItemAttributes()
            {
                Name = name
            };
            folder.Attributes.Extension = new A360Extension()
            {
                Type = "folders:autodesk.core:Folder",
                Version = "1.0"
            };
            folder.Relationships = new A360ItemRelationships();
            folder.Relationships.Parent = new A360Relationship();
            folder.Relationships.Parent.Data = new A360RelationshipData()
            {
                Type = "folders",
                Id = parentId
            };
            // Properties left null, such as Id, Links, Included and the unset relationships, are
            // omitted from the JSON instead of being written as null.
            string content = JsonConvert.SerializeObject(body, Formatting.None, new JsonSerializerSettings()
                                                        {
                                                            //Prenent create folder to "Unknown project"
                                                            NullValueHandling = NullValueHandling.Ignore
                                                        }); ;

            RestRequest request = InitRequest(builder.ToString(), Method.POST);
            // RestSharp uses a request-body parameter's Name as its Content-Type, so the JSON goes
            // out as application/vnd.api+json.
            request.AddParameter(new Parameter(null, null, ParameterType.RequestBody)
            {
                Type = ParameterType.RequestBody,
                Value = content,
                Name = "application/vnd.api+json"
            });
            return ExecuteRequest<A360Item>(request);
        }

        /// <summary>
        /// Reserves a storage object for fileName inside folderId, through a target relationship to
        /// the folder, and returns it. Its Id is the storage id that UploadFile parses and that the
        /// version methods reference.
        /// </summary>
        public A360Item CreateFileStorage(
            string projectId,
            string folderId,
            string fileName)
        {
            StringBuilder builder = new StringBuilder(STORAGE_ENDPOINT)
                .Replace("{projectId}", projectId);
            //Create body object
            A360ApiResponse<A360Item> body = new A360ApiResponse<A360Item>()
            {
                Jsonapi = new A360Jsonapi()
                {
                    Version = "1.0"
                },
                Data = new A360Item()
            };
            var item = body.Data;
            item.Type = "objects";
            item.Attributes = new A360ItemAttributes()
            {
                Name = fileName
            };
            item.Relationships = new A360ItemRelationships();
            item.Relationships.Target = new A360Relationship();
            item.Relationships.Target.Data = new A360RelationshipData()
            {
                Type = "folders",
                Id = folderId
            };
            // Same null-omitting settings as CreateNewFolder, so unset reference-type members such
            // as Id, Links and the parent relationship are left out of the body.
            string content = JsonConvert.SerializeObject(body, Formatting.None, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            }); ;

            RestRequest request = InitRequest(builder.ToString(), Method.POST);
            request.AddParameter(new Parameter(null, null, ParameterType.RequestBody)
            {
                Type = ParameterType.RequestBody,
                Value = content,
                Name = "application/vnd.api+json"
            });
            return ExecuteRequest<A360Item>(request);
            
        }

        /// <summary>
        /// Sends the raw bytes with a PUT to the bucket object named in storageId; a storageId the
        /// pattern cannot match is logged and raises ApiException before any request is made.
        /// </summary>
        public string UploadFile(string storageId, byte[] content)
        {
            //urn:adsk.objects:os.object:wip.dm.prod/96e7db01-ede0-4bf6-8aac-743d6ff2e592.dwg"

            const string PATTERN = @":([\w.]*)\/([\w-.]*)$";
            // A match needs a colon, a run of word characters and dots, a slash, then a final run
            // of word characters, dots and hyphens up to the end. The first colon that fits wins:
            // for urn:a:bkt/obj.dwg the attempt at the first colon fails at the second colon, so
            // bucketKey becomes bkt and objectName becomes obj.dwg.
            Regex rgx = new Regex(PATTERN, RegexOptions.IgnoreCase);
            var matches = rgx.Matches(storageId);
            if (matches.Count == 0)
            {
                Log.Error("A360API.UploadFile() Incorrect strorageId:'{0}'", storageId);
                throw new ApiException("Incorrect strorageId: '{0}'", storageId);
            }
            string bucketKey = matches[0].Groups[1].Value;
            string objectName = matches[0].Groups[2].Value;

            StringBuilder builder = new StringBuilder(BUCKET_ENDPOINT)
                .Replace("{bucketKey}", bucketKey)
                .Replace("{objectName}", objectName);
            RestRequest request = InitRequest(builder.ToString(), Method.PUT);
            // The byte array is the whole body; nothing is added beyond the headers set in
            // InitRequest.
            request.AddParameter("body", content, ParameterType.RequestBody);
            // Uses the base class's non-generic ExecuteRequest, not the envelope-unwrapping
            // override, and returns its string result.
            return ExecuteRequest(request);
        }

        /// <summary>
        /// Creates a new item in folderId whose first version points at the uploaded storage
        /// object; A360Storage calls this when no item with that name exists yet.
        /// </summary>
        public A360Item CreateNewFileVersion(
            string storageId,
            string projectId,
            string folderId, 
            string fileName)
        {
            StringBuilder builder = new StringBuilder(ITEMS_ENDPOINT)
                .Replace("{projectId}", projectId);
            
            //Create source item
            A360ApiResponse<A360Item> body = new A360ApiResponse<A360Item>()
            {
                Jsonapi = new A360Jsonapi()
                {
                    Version = "1.0"
                },
                Data = new A360Item()
            };
            var item = body.Data;
            item.Type = "items";
            item.Attributes = new A360ItemAttributes()
            {
                Name = fileName,
                DisplayName = fileName
            };
            item.Attributes.Extension = new A360Extension()
            {
                Type = "items:autodesk.core:File",
                Version = "1.0"
            };
            item.Relationships = new A360ItemRelationships();
            item.Relationships.Parent = new A360Relationship();
            item.Relationships.Parent.Data = new A360RelationshipData()
            {
                Type = "folders",
                Id = folderId
            };
            //Tip version
            item.Relationships.Tip = new A360Relationship();
            // The tip's type and id "1" match the included version below; that pair is a reference
            // inside this request body, tying the item's tip to the version created with it.
            item.Relationships.Tip.Data = new A360RelationshipData()
            {
                Type = "versions",
                Id = "1"
            };
            //Add included item
            body.Included = new List<A360Item>();
            // The included version carries the file extension and the storage relationship, so the
            // new item's first version holds the bytes uploaded under storageId.
            body.Included.Add(new A360Item()
            {
                Type = "versions",
                Id = "1"
            });
            var iitem = body.Included[0];
            iitem.Attributes = new A360ItemAttributes()
            {
                Name = fileName
            };
            iitem.Attributes.Extension = new A360Extension()
            {
                Type = "versions:autodesk.core:File",
                Version = "1.0"
            };
            iitem.Relationships = new A360ItemRelationships();
            iitem.Relationships.Storage = new A360Relationship();
            iitem.Relationships.Storage.Data = new A360RelationshipData()
            {
                Type = "objects",
                Id = storageId
            };
            string content = JsonConvert.SerializeObject(body, Formatting.None, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            });

            RestRequest request = InitRequest(builder.ToString(), Method.POST);
            request.AddParameter(new Parameter(null, null, ParameterType.RequestBody)
            {
                Type = ParameterType.RequestBody,
                Value = content,
                Name = "application/vnd.api+json"
            });
            return ExecuteRequest<A360Item>(request);
        }

        /// <summary>
        /// Adds a version to an existing item: the item relationship names itemId and the storage
        /// relationship names the uploaded object. A360Storage reads the returned version for its
        /// item id and version number.
        /// </summary>
        public A360Item UpdateFileVersion(
            string storageId,
            string projectId,
            string itemId,
            string fileName)
        {
            StringBuilder builder = new StringBuilder(VERIONS_ENDPOINT)
                .Replace("{projectId}", projectId);

            //Create source item
            A360ApiResponse<A360Item> body = new A360ApiResponse<A360Item>()
            {
                Jsonapi = new A360Jsonapi()
                {
                    Version = "1.0"
                },
                Data = new A360Item()
            };
            var version = body.Data;
            version.Type = "versions";
            version.Attributes = new A360ItemAttributes()
            {
                Name = fileName
            };
            version.Attributes.Extension = new A360Extension()
            {
                Type = "versions:autodesk.core:File",
                Version = "1.0"
            };
            version.Relationships = new A360ItemRelationships();
            version.Relationships.Item = new A360Relationship();
            version.Relationships.Item.Data = new A360RelationshipData()
            {
                Type = "items",
                Id = itemId
            };
            version.Relationships.Storage = new A360Relationship();
            version.Relationships.Storage.Data = new A360RelationshipData()
            {
                Type = "objects",
                Id = storageId
            };
            string content = JsonConvert.SerializeObject(body, Formatting.None, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            });

            RestRequest request = InitRequest(builder.ToString(), Method.POST);
            request.AddParameter(new Parameter(null, null, ParameterType.RequestBody)
            {
                Type = ParameterType.RequestBody,
                Value = content,
                Name = "application/vnd.api+json"
            });
            return ExecuteRequest<A360Item>(request);
        }
    }
}
