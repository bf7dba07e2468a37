/*
 * Server address, login, password and storage token for uploads, stored by Entity Framework as
 * columns of an owning entity; Required makes null values fail validation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelsaRix.UploaderWcfServiceLibrary.Db
{
    [ComplexType]
    public class UploadConfiguration
    {
        [Required]
        public string SelsaRixUrl { get; set; }
        [Required]
        public string SelsaRixLogin { get; set; }
        [Required]
        public string SelsaRixPassword { get; set; }
        [Required]
        public string StorageToken { get; set; }
    }
}
