/*
 * Entity Framework maps this row class for one queued file upload; its [Required] fields match NOT
 * NULL columns of the UploadFiles table, and [Column] renames two properties. The upload
 * configuration object is never stored directly: CloudConfiguration is its persisted form,
 * serialized to JSON and then Base64-encoded. PartNumber and Checksum live only in memory.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelsaRix.UploaderStorage.Models;
using SelsaRix.UploaderWcfServiceLibrary.Models;
using SelsaRix.GarmeTia;

namespace SelsaRix.UploaderWcfServiceLibrary.Db
{
    public class UploadFile
    {
        [Key]
        public int Id { get; set; }
        [Required]
        public EStorageType Storage { get; set; }
        [Required]
        public string BomDocumentId { get; set; }
        [Required]
        public string BomDocumentType { get; set; }
        [Required]
        public string ProjectName { get; set; }
        [Required]
        public string FilePath { get; set; }
        [Required]
        public string FileType { get; set; }

        [Required]
        public EUploadStatus Status { get; set; }
        [Required]
        public bool FileDelete { get; set; }
        [Required]
        public bool IsProcessed { get; set; }
        [Required]
        public DateTime DateAdded { get; set; }

        public string RequestId { get; set; }
        public string StorageLink { get; set; }
        public string StorageId { get; set; }


        /// <summary>
        /// Stored in the SourceIdsStored column; ParentId below goes to ParentIdsStored.
        /// </summary>
        [Required]
        [Column("SourceIdsStored")]
        public string SourceId { get; set; }
        [Column("ParentIdsStored")]
        public string ParentId  { get; set; }
        [Required]
        public string CloudConfiguration
        {
            // Returns null when no Configuration is set; otherwise the JSON text is
            // Base64-encoded, the same form Migrate6 writes.
            get
            {
                if (Configuration == null)
                    return null;

                var json = Configuration?.ToJSON();
                return Utils.Base64Encode(json);
            }

            set
            {
                // A null or empty stored value is ignored, so Configuration keeps whatever it held
                // before.
                if (!string.IsNullOrEmpty(value))
                { 
                    Configuration = Utils.Base64Decode(value).DeserializeJSON<UploadConfiguration>();
                }
            }
        }

        /// <summary>
        /// Persisted only through CloudConfiguration.
        /// </summary>
        [NotMapped]
        public UploadConfiguration Configuration { get; set; }

        [NotMapped]
        public string PartNumber { get; set; }
        [NotMapped]
        public string Checksum { get; set; }
    }
}
