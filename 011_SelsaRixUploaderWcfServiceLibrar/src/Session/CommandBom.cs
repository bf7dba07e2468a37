/*
 * A session command that deletes the file named by its source when disposing its resources, if the
 * file exists, and does nothing when extracting remaining data.
 */
using SelsaRix.GarmeTia;

using System;
using System.Collections.Generic;
using System.IO;

namespace SelsaRix.UploaderWcfServiceLibrary.Session
{
    public class CommandBom : CommandInstance
    {
        public CommandBom(SelsaRixWebService api, UploadConfiguration configuration, UploadDataInfo source, Action saveDataStatusProvider):base(api, configuration, source, saveDataStatusProvider)
        {
        }

        public override void ExtractRemainingData(IReadOnlyList<GarmeTia.Models.PusherEvent.DocumentResult> allImportedDocuments)
        {
           
        }

        public override void DisposeResources()
        {
            if (File.Exists(source.name))
            {
                File.Delete(source.name);
            }
        }
    }
}
