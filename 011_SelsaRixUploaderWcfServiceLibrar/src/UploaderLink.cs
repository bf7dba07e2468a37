/*
 * Maps each string key to a list of linked strings for serialization.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelsaRix.UploaderWcfServiceLibrary
{
  [DataContract]
  public class UploaderLink
  {
    [DataMember]
    public Dictionary<string, List<string>> linkPairs;
  }
}
