/*
 * Represents an integrated library and its components through the integrated library manager,
 * without compiling the document. AltiumIntLibDocumentEntity looks up one schematic library path
 * per GetItems call. It passes that path, the library document, the manager and each component's
 * index to an AltiumIntLibComponent. Each component entity reads its parameters from the manager
 * by that index and draws its thumbnail by loading the component by name from the schematic
 * library.
 */
using DXP;
using EDP;
using SelsaRix;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using System;
using System.Collections.Generic;
using System.Windows.Resources;

namespace GalroZo.Source_Code.Models
{
    internal class AltiumIntLibDocumentEntity : AltiumDocumentEntity
    {
        /// <summary>
        /// This is the same document the base class holds; it is stored again here because the base
        /// field is private.
        /// </summary>
        private readonly IDocument document;
        private readonly SCH.IIntegratedLibraryManager integratedLibraryManager;
        public AltiumIntLibDocumentEntity(IDocument document, SCH.IIntegratedLibraryManager libManager) : base(document)
        {
            this.document = document;
            integratedLibraryManager = libManager;
        }
        protected override List<CADEntityInstance> GetItems()
        {
            // Resolved once and shared by every component entity. It is null when no SchLib is
            // listed or when the lookup throws.
            string schLib = GetSchLibForIntLib();
            List<CADEntityInstance> items = new List<CADEntityInstance>();
            // Components are addressed by the library's full path plus an index. The index i is
            // later used for parameter lookups, so it has to follow the manager's own ordering.
            int numOfComponents = integratedLibraryManager.GetComponentCount(document.DM_FullPath());
            for (int i = 0; i < numOfComponents; i++)
            {               
                var subEntity = new AltiumIntLibComponent(integratedLibraryManager.GetComponentName(document.DM_FullPath(), i), i, 
                    integratedLibraryManager, document, schLib);
                items.Add(new CADEntityInstance(subEntity));
            }
            return items;
        }

        /// <summary>
        /// Returns the path of the first available library whose type is SchLib. It returns null
        /// when none matches or when any manager call throws, and that failure is only logged at
        /// Info level.
        /// </summary>
        private string GetSchLibForIntLib()
        {
            try
            {
                int schLibCount = integratedLibraryManager.AvailableLibraryCount();
                for (int i = 0; i < schLibCount; i++)
                {
                    if (integratedLibraryManager.AvailableLibraryType(i) == SCH.TLibraryType.eLibrary_SchLib)
                    {
                        return integratedLibraryManager.AvailableLibraryPath(i);
                    }
                }
            }
            catch
            {
                Log.Info("AltiumIntLibDocumentEntity.GetSchLibForIntLib(). Failed to get sch lib for int lib.");
            }
            return null;
        }
    }

    internal class AltiumIntLibComponent : AbstractAltiumEntity
    {
        private readonly IDocument library;
        private readonly SCH.IIntegratedLibraryManager libManager;
        private readonly string designItemId;
        private readonly int componentIndex;
        private readonly string schLib;

        public override CADEntityType Type => CADEntityType.AltiumComponent;

        public AltiumIntLibComponent(string designItemId, int componentIndex, SCH.IIntegratedLibraryManager libManager, IDocument library, string schLib)
        {
            this.designItemId = designItemId;
            this.componentIndex = componentIndex;
            this.libManager = libManager;
            this.library = library;
            this.schLib = schLib;
        }
        protected override string GetSourceId()
        {
            // Joins the library path and the design item id with a backslash. For example,
            // Lib.IntLib and R0603 give Lib.IntLib\R0603.
            return library.DM_FullPath()+"\\"+designItemId;
        }

        protected override string GetName()
        {
            return designItemId;
        }

        protected override string GetFilePath()
        {
            return SourceId;
        }

        protected override CADFileReference GetThumbnail()
        {
            // Loads the component by design item id from schLib, which may be null. A null
            // component yields a null thumbnail.
            var component = SCH.ISch_ServerInterfaceHelper.LoadComponentFromLibrary(SCH.GlobalVars.SchServer, designItemId, schLib);
            return component != null ? new Adapters.AltiumSchDocThumbnailAdapter(component) : null;
        }

        protected override List<CADEntityInstance> GetItems()
        {
            // Returns null rather than an empty list, because a library component has no child
            // items.
            return null;
        }

        protected override List<CADProperty> GetProperties()
        {
            int paramaterCount = this.libManager.GetParameterCount(library.DM_FullPath(), componentIndex);
            List<CADProperty> properties = new List<CADProperty>(paramaterCount);
            for (int i = 0; i < paramaterCount; i++)
            {
                var paramName = this.libManager.GetParameterName(library.DM_FullPath(), componentIndex, i);
                // Values are trimmed, and a null value stays null through ?. The parameter name
                // serves as both the property id and the display name.
                var paramValue = this.libManager.GetParameterValue(library.DM_FullPath(), componentIndex, i)?.Trim();
                properties.Add(new CADProperty(paramName, paramName, paramValue));
            }

            return properties;
        }
    }
}
