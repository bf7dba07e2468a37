/*
 * Plain data shape for file references. Each item carries a source id, a part number and a list of
 * references, each naming a property, file, link and checksum. Both lists start empty rather than
 * null.
 */
using System.Collections.Generic;

namespace SelsaRix.UploaderWcfServiceLibrary.Models
{
    class UploadFileRefsStructure
    {
        public List<ReferenceItem> items = new List<ReferenceItem>();
        public class ReferenceItem
        {
            public string sourceId;
            public string partNumber;
            public List<FileReference> fileRefs = new List<FileReference>();
        }

        public class FileReference
        {
            public string propertyName;
            public string fileName;
            public string fileLink;
            public string fileChecksum;
        }
    }
}
