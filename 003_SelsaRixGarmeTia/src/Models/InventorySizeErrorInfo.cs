/*
 * Describes an error payload whose lowercase property names match JSON keys directly with no
 * attributes; httpStatus stays a string and Metadata nests one error string.
 */
using System;

namespace SelsaRix.GarmeTia.Models
{
    public class Metadata
    {
        public string error { get; set; }
    }

    public class InventorySizeErrorInfo
    {
        public string errorId { get; set; }
        public string httpStatus { get; set; }
        public string errorCode { get; set; }
        public Metadata metadata { get; set; }
        public DateTime timestamp { get; set; }
        public string name { get; set; }
        public string message { get; set; }
    }
}
