/*
 * Models the JSON:API envelope that A360 endpoints return, with Newtonsoft mapping each lowercase
 * key to a property. The generic Data lets one envelope carry a single resource or a list.
 * Included is read into A360Item records from the Folder models, and Errors, Links and Jsonapi use
 * the small classes below.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SelsaRix.UploaderStorage.A360.Models.Folder;

namespace SelsaRix.UploaderStorage.A360.Models.Base;

public class A360ApiResponse<T>
{
   [JsonProperty("jsonapi")]
   public A360Jsonapi Jsonapi { get; set; }
   [JsonProperty("links")]
   public A360Links Links { get; set; }
   [JsonProperty("data")]
   public T Data { get; set; }
   [JsonProperty("included")]
   public List<A360Item> Included { get; set; }
   /// <summary>
   /// Meta is typed as object, so any shape is accepted and callers must inspect it themselves.
   /// </summary>
   [JsonProperty("meta")]
   public object Meta { get; set; }
   [JsonProperty("errors")]
   public List<A360Error> Errors { get; set; }
}

public class A360Error
{
   [JsonProperty("id")]
   public string Id { get; set; }
   [JsonProperty("status")]
   public string Status { get; set; }
   [JsonProperty("code")]
   public string Code { get; set; }
   [JsonProperty("detail")]
   public string Detail { get; set; }
}

public class A360Jsonapi
{
   [JsonProperty("version")]
   public string Version { get; set; }
}

public class A360Link
{
   [JsonProperty("href")]
   public string Href { get; set; }
}

/// <summary>
/// Each link slot is optional: a key the JSON leaves out leaves its property null.
/// </summary>
public class A360Links
{
   [JsonProperty("self")]
   public A360Link Self { get; set; }
   [JsonProperty("related")]
   public A360Link Related { get; set; }
   [JsonProperty("link")]
   public A360Link Link { get; set; }
}
