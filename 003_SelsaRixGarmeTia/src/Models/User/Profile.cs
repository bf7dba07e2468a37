/*
 * Maps a user profile: names, email, a permission code, team, licenses, role flags and license
 * model. The perm key binds to PermissionCode. Each role flag reads as false when absent, so a
 * missing key cannot be told apart from a denied role.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models.User
{
    public class Profile
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("userEmail")]
        public string UserEmail { get; set; }

        [JsonProperty("perm")]
        public string PermissionCode { get; set; }

        [JsonProperty("teamName")]
        public string TeamName { get; set; }

        /// <summary>
        /// Null when the key is absent, so guard before iterating.
        /// </summary>
        [JsonProperty("licenses")]
        public List<string> Licenses { get; set; }

        [JsonProperty("teamAdmin")]
        public bool TeamAdmin { get; set; }


        [JsonProperty("teamOwner")]
        public bool TeamOwner { get; set; }

        [JsonProperty("companyAdmin")]
        public bool CompanyAdmin { get; set; }

        [JsonProperty("licenseModel")]
        public string LicenseModel { get; set; }
    }
}
