/*
 * Models a team record with no JSON attributes, so lowercase property names match keys by name;
 * TeamData nests Data, which nests TeamDesignSettings with sync flags and a data source list.
 */
using System;
using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models
{
    public class TeamDesignSettings
    {
        public bool createVersionOnSmartSync { get; set; }
        public List<string> dataSources { get; set; }
        public bool syncOnlyLockedFiles { get; set; }
    }

    public class Data
    {
        public TeamDesignSettings designSettings { get; set; }
        public bool enableIntegrationSettingsAutoUsage { get; set; }
    }

    public class TeamData
    {
        public string teamName { get; set; }
        public string updatedBy { get; set; }
        public Data data { get; set; }
        public string createdBy { get; set; }
        public DateTime created { get; set; }
        /// <summary>
        /// An int, while _id is a string, so the record carries two identifiers of different types.
        /// </summary>
        public int teamId { get; set; }
        public string _id { get; set; }
        public DateTime updated { get; set; }
    }
}
