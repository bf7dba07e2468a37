/*
 * Collects every property name offered by the libraries that a schematic hierarchy's components
 * came from. Documents are gathered from the top-level document and opened as schematic documents,
 * loading any that are not already open. Each placed component is then mapped to a library object:
 * a vault library, a database library table or a plain schematic library. Libraries are
 * de-duplicated by id with AltiumLibraryEqualityComparer, both per sheet and across sheets, so
 * each library is read once before all names are merged.
 */
using System.Collections.Generic;
using System.Linq;
using EDP;
using GalroZo.Source_Code.InfoReader;
using SelsaRix.InternalLogger;
using SCH;

namespace GalroZo.Source_Code
{
    internal class SCHPropertiesExtractor
    {
        /// <summary>
        /// Names are merged here case-sensitively, although each library reports its own names
        /// through a case-insensitive set, so case variants from different libraries can both
        /// appear.
        /// </summary>
        public IEnumerable<string> GetPropertiesFromAllLibrariesInSchematicDocuments(EDP.IDocument topLevelDocument, EDP.IProject currentProject)
        {
            var properties = new HashSet<string>();
            var documents = GetAllDocuments(topLevelDocument, currentProject);
            var schDocuments = GetSchDocumentsFromIDocuments(documents);

            // retrieving all the properties from all components in all libraries used by the schematic documents
            var allLibraries = GetAllLibrariesFromAllSchDocuments(schDocuments);

            foreach (var allLibrary in allLibraries) 
            {
                foreach (var libraryProperty in allLibrary.GetAllPropertiesFromAllComponents())
                {
                    properties.Add(libraryProperty);
                }
            }
            
            return properties;
        }

        private IEnumerable<IAltiumLibrary> GetAllLibrariesFromAllSchDocuments(List<ISch_Document> schDocuments)
        {
            var altiumLibraryHashSet = new HashSet<IAltiumLibrary>(new AltiumLibraryEqualityComparer());

            foreach (var schDocument in schDocuments)
            {
                foreach (var library in GetLibrariesFromComponentsInSchDocument(schDocument))
                {
                    altiumLibraryHashSet.Add(library);
                }
            }

            return altiumLibraryHashSet;
        }

        /// <summary>
        /// Chooses the library kind for one component. Vault components are recognised by
        /// identifier kind. Otherwise the manager resolves the component's library identifier and
        /// design item to a file path and table. A path that has a database library document
        /// becomes a DatabaseLibrary for that table, and any other resolved path becomes a
        /// SchematicLibrary. An unresolved component gives null, which the caller skips.
        /// </summary>
        private IAltiumLibrary GetLibraryFromSchComponent(ISch_Component schComponent)
        {
            if (IsVaultComponent(schComponent))
            {
                return new VaultLibrary(
                    schComponent.GetState_VaultGUID(),
                    schComponent.GetState_ItemGUID(),
                    schComponent.GetState_RevisionGUID(),
                    schComponent.GetState_SourceLibraryName());
            }

            var libIdentifierKind = schComponent.GetState_LibIdentifierKind();
            var libraryIdentifier = schComponent.GetState_LibraryIdentifier();
            var designItemId = schComponent.GetState_DesignItemId();

            var libManager = EDP.Utils.LoadIntegratedLibraryManager();
            if (!libManager.FindLibraryInformation(
                    libIdentifierKind,
                    libraryIdentifier,
                    designItemId,
                    out var dbLibFullFileName,
                    out var dbLibTableName))
            {
                Log.Warn("Failed to determine library of component");
                return null;
            }

            var dbLib = libManager.GetAvailableDBLibDocAtPath(dbLibFullFileName);
            if (dbLib != null)
            {
                return new DatabaseLibrary(dbLib, dbLibFullFileName, dbLibTableName);
            }

            return new SchematicLibrary(dbLibFullFileName);
        }

        bool IsVaultComponent(ISch_Component schComponent)
        {
            return schComponent.GetState_LibIdentifierKind().Equals(
                EDP.TLibIdentifierKind.eLibIdentifierKind_Vault);
        }

        private IEnumerable<IAltiumLibrary> GetLibrariesFromComponentsInSchDocument(ISch_Document schDocument)
        {
            var altiumLibraryHashSet = new HashSet<IAltiumLibrary>(new AltiumLibraryEqualityComparer());

            var iterator = schDocument.SchIterator_Create();
            // The filter matters because the loop ends at the first object that is not an
            // ISch_Component.
            iterator.AddFilter_ObjectSet(new TObjectSet(TObjectId.eSchComponent));

            var schComponent = iterator.FirstSchObject() as ISch_Component;
            while (schComponent != null)
            {
                var library = GetLibraryFromSchComponent(schComponent);
                if (library != null)
                {
                    altiumLibraryHashSet.Add(library);
                }
                
                schComponent = iterator.NextSchObject() as ISch_Component;
            }

            // The iterator created above is handed back to the document once the walk ends.
            schDocument.SchIterator_Destroy(ref iterator);
            return altiumLibraryHashSet;
        }

        /// <summary>
        /// Reuses documents that are already open and loads the rest by path. Paths that cannot be
        /// opened either way are left out, so the result can be shorter than the input.
        /// </summary>
        private List<ISch_Document> GetSchDocumentsFromIDocuments(List<IDocument> documents)
        {
            var server = GlobalVars.SchServer;
            var schDocuments = new List<ISch_Document>(documents.Count);
            foreach (var document in documents)
            {
                var docPath = document.DM_FullPath();
                var schDocument = server.GetSchDocumentByPath(docPath);
                if (schDocument == null)
                {
                    schDocument = server.LoadSchDocumentByPath(docPath);
                }
                if (schDocument != null)
                {
                    schDocuments.Add(schDocument);
                }
            }

            return schDocuments;
        }

        /// <summary>
        /// Reads the document list from the top-level document through DocumentInfoReader and
        /// returns the list produced by Utils.ParseTree.
        /// </summary>
        private List<IDocument> GetAllDocuments(IDocument topLevelDocument, IProject project)
        {
            var documentInfoReader = new DocumentInfoReader(topLevelDocument, project);
            var documents = documentInfoReader.GetDocuments();
            var documentsTree = Utils.ParseTree(documents);
            return documentsTree;

        }
    }
}
