/*
 * Provides the href, id and name that documents, elements, users, workspaces and owners all share
 * in JSON. OnshapeOwner adds an ownership-transfer flag, an image and the owner's type.
 */
using Newtonsoft.Json;
using SelsaRix.UploaderStorage.Onshape.Models.User;
using System;

namespace SelsaRix.UploaderStorage.Onshape.Models
{
    public class OnshapeObject
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class OnshapeOwner : OnshapeObject
    {
        [JsonProperty("acceptOwnershipTransfer")]
        public bool AcceptOwnershipTransfer { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("type")]
        public OnshapeOwnerType Type { get; set; }
    }
}
