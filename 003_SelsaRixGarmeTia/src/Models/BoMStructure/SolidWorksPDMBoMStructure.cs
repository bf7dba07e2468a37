/*
 * Extends the common BoM document so that generationParams holds a subclass with four extra string
 * fields. The outer class does not derive from CommonBoMStructure, so it declares its own
 * bomdocument list of the extended document type.
 */
using SelsaRix.GarmeTia.JSONSerializer;
using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models.BoMStructure
{
    public class SolidWorksPDMBoMStructure
    {
        public List<BoMDocument> bomdocument;
        
        public class BoMDocument : CommonBoMStructure.BoMDocument
        {
            
            /// <summary>
            /// Inside this class, GenerationParams names the nested subclass below, so the
            /// inherited field ends up holding that subclass.
            /// </summary>
            protected override void Init()
            {
                generationParams = new GenerationParams();
              
            }
            
             /// <summary>
             /// The field stays typed as the base class, so code must cast it to reach bomLayout,
             /// vaultId, fileId or fileVersion.
             /// </summary>
             public class GenerationParams : CommonBoMStructure.BoMDocument.GenerationParams{
                
                public string bomLayout;
                
                public string vaultId;
                
                public string fileId;
                
                public string fileVersion;
            
            }
        }
    }
}
