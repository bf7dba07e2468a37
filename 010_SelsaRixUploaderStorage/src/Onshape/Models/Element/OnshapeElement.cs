/*
 * Holds one element of an Onshape document as deserialized from JSON, adding units, type and
 * version details to the inherited Href, Id and Name. OnshapeStorage matches blob elements by Name
 * and passes the Id on to build the element's href.
 */
using System;
using Newtonsoft.Json;
using SelsaRix.UploaderStorage.Models;

namespace SelsaRix.UploaderStorage.Onshape.Models.Element
{
    public class OnshapeElement : OnshapeObject
    {
        [JsonProperty("angleUnits")]
        public string AngleUnits { get; set; }

        [JsonProperty("dataType")]
        public string DataType { get; set; }

        /// <summary>
        /// Binds the JSON "elementType" value to the EElementType enum used when listing blob
        /// elements.
        /// </summary>
        [JsonProperty("elementType")]
        public EElementType ElementType { get; set; }

        [JsonProperty("filename")]
        public object Filename { get; set; }

        [JsonProperty("foreignDataId")]
        public object ForeignDataId { get; set; }

        [JsonProperty("lengthUnits")]
        public string LengthUnits { get; set; }

        [JsonProperty("massUnits")]
        public string MassUnits { get; set; }

        [JsonProperty("microversionId")]
        public string MicroversionId { get; set; }

        [JsonProperty("thumbnailInfo")]
        public object ThumbnailInfo { get; set; }

        [JsonProperty("thumbnails")]
        public object Thumbnails { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
