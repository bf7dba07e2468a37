/*
 * Describes a bill-of-materials export as nested classes with public fields. A list of documents
 * holds items, and each item holds properties plus child items of the same type, so the tree can
 * be of any depth. The BoMDocument constructor calls the virtual Init so that a subclass can
 * decide which GenerationParams object fills generationParams. The member names are the key names
 * as written.
 */
using SelsaRix.GarmeTia.JSONSerializer;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SelsaRix.GarmeTia.Models.BoMStructure
{
    public class CommonBoMStructure
    {
        /// <summary>
        /// Holds the top-level documents; it starts as null until a deserializer or the caller
        /// assigns it.
        /// </summary>
        public List<BoMDocument> bomdocument;
        
        /// <summary>
        /// Sequential layout fixes the marshaled field order to declaration order, so reordering
        /// fields here changes that layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public class BoMDocument {
            
            public string extractorVersion;
            
            public string sourceId;
            
            public string sourceProduct;
            
            public string sourceProductVersion;
            
            public string name;
            
            public string configurationName;
           
            [NonNullSerialized]
            public string thumbnail;

            /// <summary>
            /// Calls Init before any derived constructor body runs, so an override must not rely on
            /// state that a derived constructor sets.
            /// </summary>
            public BoMDocument()
            {
                this.Init();
            }

            /// <summary>
            /// Puts a base GenerationParams in place so bomType can be set without a null check;
            /// overrides may store a subclass instead.
            /// </summary>
            protected virtual void Init()
            {
                generationParams=new GenerationParams();
            }

            public GenerationParams generationParams;
            
            public string created;
            
            public string createdBy;
            
            public List<Item> items;
            
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public class GenerationParams
            {
                public string bomType;

            }
            
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            public class Item
            {
                public string sourceId;

                public string name;

                public string configurationName;

                [NonNullSerialized]
                public string thumbnail;

                /// <summary>
                /// Stored alongside the nested items lists, so it is not derived from the nesting
                /// depth here.
                /// </summary>
                public int itemLevel;

                public string type;
                
                /// <summary>
                /// A float, so fractional quantities such as 2.5 fit; very large whole counts lose
                /// precision.
                /// </summary>
                public float quantity;

                public List<Property> properties;
                
                /// <summary>
                /// Child items use the same Item type, which is how the tree nests; null or empty
                /// marks a leaf.
                /// </summary>
                public List<Item> items;
               
                [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
                public class Property
                {
                    public string sourcePropertyId;

                    public string name;

                    public string value;

                    public string type;
                }
            }

        }
    }
}
