/*
 * Builds the JSON metadata body for creating a Drive item: a name, an optional MIME type string
 * from EnumHelper, and a one-item parents list when a parent id is given. ToString serializes
 * compactly and drops null fields, so an unset MimeType or Parents is left out.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace SelsaRix.UploaderStorage.GoogleDrive.Models {
	public class GoogleDriveFileMetadata {
		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("mimeType")]
		public string MimeType { get; set; }
		[JsonProperty("parents")]
		public List<string> Parents { get; set; }
		public GoogleDriveFileMetadata(string name, string parentId = null) {
			Name = name;
			if (parentId != null)
				Parents = new List<string> { parentId };
		}
		public GoogleDriveFileMetadata(EGoogleMimeType mimeType, string name, string parentId = null) : this(name, parentId) {
			MimeType = EnumHelper.GetValue(mimeType);
		}
		public override string ToString() {
			return JsonConvert.SerializeObject(this, Formatting.None, new JsonSerializerSettings {
				NullValueHandling = NullValueHandling.Ignore
			});
		}
	}
}
