/*
 * Turns an EGoogleMimeType value into its wire string: the Value of the field's
 * EnumMemberAttribute if present, otherwise the member's own name.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
namespace SelsaRix.UploaderStorage.GoogleDrive.Models {
	public static class EnumHelper {
		public static string GetValue(this EGoogleMimeType instance) {
			var attribute = instance.GetType().GetField(instance.ToString()).GetCustomAttributes(typeof(EnumMemberAttribute), false) as EnumMemberAttribute[];
			if (attribute != null && attribute.Count() > 0) {
				return attribute[0].Value;
			}
			return instance.ToString();
		}
	}
}
