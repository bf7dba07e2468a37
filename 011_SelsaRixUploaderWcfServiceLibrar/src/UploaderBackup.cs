/*
 * Persists a list of upload file entries using the UploadFile contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelsaRix.UploaderWcfServiceLibrary
{
  [DataContract]
  public class UploaderBackup
  {
    [DataMember]
    public List<UploadFile> files;
  }
}
