using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.ContextMapping;
using SelsaRix.GarmeTia.Models.PusherEvent;

namespace SelsaRix.UploaderWcfServiceLibrary.Session
{
    /// <summary>
    /// <see cref="CommandCatalog"/> subclass for "Custom Object" uploads. Reuses the resource
    /// handling of CommandCatalog and resolves missing project IDs in the context mapping.
    /// </summary>
    public class CommandCustomObject : CommandCatalog
    {
        public CommandCustomObject(SelsaRixWebService api, UploadConfiguration configuration, UploadDataInfo source, UploadFile[] uploadFiles, Action saveDataStatusProvider, CommandReferenceMonitor referenceMonitorItem, Func<UploadFilesRequest, bool> sendFilesProvider, Action<string> completeReferenceMonitor)
            : base(api, configuration, source, uploadFiles, saveDataStatusProvider, referenceMonitorItem, sendFilesProvider, completeReferenceMonitor, "CustomObjectDocument")
        {

        }
        public override void ExtractRemainingData(IReadOnlyList<DocumentResult> allImportedDocuments)
        {
            try
            {
                // --- Identify the root project (shallowest imported document) ---
                HashSet<string> importedIds = new HashSet<string>(
                    allImportedDocuments.Select(doc => doc.Id),
                    StringComparer.OrdinalIgnoreCase);

                // A single imported document is taken as the root. Otherwise the root is the first
                // document with no parent, or whose parent was not imported. The id comparison
                // ignores case.
                string rootProjectId = allImportedDocuments.Count == 1
                    ? allImportedDocuments[0].Id
                    : allImportedDocuments.FirstOrDefault(doc =>
                        string.IsNullOrEmpty(doc.ParentId) || !importedIds.Contains(doc.ParentId))?.Id;

                if (string.IsNullOrEmpty(rootProjectId))
                {
                    return;
                }

                // --- Load and validate file-project mapping ---
                var contextMapping = GarmeTia.Utils.GetContextMapping();

                // FileProjects is keyed by root project id. Only the entry list for this root is
                // examined and updated.
                if (contextMapping?.FileProjects == null ||
                    !contextMapping.FileProjects.TryGetValue(rootProjectId, out var fileProjects))
                {
                    return; // No mapping for this root project – nothing to do.
                }

                // Fast-path: nothing to resolve if all entries already have a project ID.
                if (fileProjects.All(projectRecord => !string.IsNullOrEmpty(projectRecord.ProjectId)))
                {
                    return;
                }

                // --- Primary: resolve directly from the already-known response data ---
                List<ContextMappingFileProject> unresolved = ResolveViaImportedDocuments(fileProjects, allImportedDocuments);

                // --- Fallback: fetch the full tree from the server for any still-unresolved entries ---
                if (unresolved.Count > 0)
                {
                    Log.Info(
                        $"CommandCustomObject.ExtractRemainingData. " +
                        $"{unresolved.Count} project(s) could not be resolved from importedInstances; " +
                        $"falling back to BuildIndexedChildProjects.");

                    // One server call per node that has children, so cost grows with the size of
                    // the tree under the root.
                    List<IndexedProject> allNestedProjects = BuildIndexedChildProjects(api, rootProjectId);

                    var stillUnresolved = new List<ContextMappingFileProject>();

                    foreach (var projectRecord in unresolved)
                    {
                        var candidates = allNestedProjects
                            .Where(p => string.Equals(p.Name, projectRecord.ProjectName, StringComparison.OrdinalIgnoreCase))
                            .ToList();

                        // Zero candidates leave the record unresolved with no warning, because
                        // only the ambiguous cases are added to stillUnresolved.
                        if (candidates.Count == 1)
                        {
                            projectRecord.ProjectId = candidates[0].CustomObjectId;
                        }
                        else if (candidates.Count > 1 && !string.IsNullOrEmpty(projectRecord.ParentPath))
                        {
                            // Multiple candidates — disambiguate using the hierarchical path.
                            var pathMatch = candidates.FirstOrDefault(p =>
                                string.Equals(p.FullPath, projectRecord.ParentPath, StringComparison.OrdinalIgnoreCase));

                            if (pathMatch != null)
                            {
                                projectRecord.ProjectId = pathMatch.CustomObjectId;
                            }
                            else
                            {
                                stillUnresolved.Add(projectRecord);
                            }
                        }
                        else if (candidates.Count > 1)
                        {
                            // >1 candidates and no path — treat as unresolvable.
                            stillUnresolved.Add(projectRecord);
                        }
                    }

                    foreach (var entry in stillUnresolved)
                    {
                        Log.Warn(
                            $"CommandCustomObject.ExtractRemainingData. " +
                            $"Could not resolve project id for '{entry.ProjectName}' " +
                            $"(parentPath='{entry.ParentPath}'). " +
                            $"Multiple server projects share the same name and the parent path " +
                            $"did not produce a unique match.");
                    }
                }

                // --- Persist the (possibly updated) context-mapping file ---
                string contextMappingFilePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    @"SelsaRix\files.json");

                // Touch the file so it always exists before we write.
                if (!File.Exists(contextMappingFilePath))
                {
                    // File.Create returns an open stream. It is closed right away so the Truncate
                    // open below does not conflict with it.
                    File.Create(contextMappingFilePath).Close();
                }

                // Truncate requires the file to exist, which is why it is created above. The whole
                // mapping for every root is rewritten, not just this root's entries.
                using (var fileStream = new FileStream(
                           contextMappingFilePath,
                           FileMode.Truncate,
                           FileAccess.Write,
                           FileShare.ReadWrite))
                using (var streamWriter = new StreamWriter(fileStream))
                {
                    streamWriter.Write(GarmeTia.Utils.SerializeContextMapping(contextMapping));
                }
            }
            catch (Exception ex)
            {
                // Every failure, including I/O or server errors, is logged and swallowed, so
                // import completion never depends on this step.
                Log.Error(ex, "CommandCustomObject.ExtractRemainingData. Failed to extract remaining data for custom object.");
            }
        }
        /// <summary>
        /// Tries to fill in mapping entries whose ProjectId is still empty using the documents
        /// that were already imported — no extra network call needed.
        ///
        /// <para>Matching strategy (in priority order):</para>
        /// <list type="number">
        ///   <item>Name match alone -> Assign.</item>
        ///   <item>Multiple name matches + ParentPath -> compute each candidate's full A\B\C
        ///         path inside the imported set and pick the first one whose path equals
        ///         ParentPath.</item>
        /// </list>
        /// </summary>
        /// <param name="fileProjects">Mapping entries for a single root document — modified in place.</param>
        /// <param name="allImportedDocuments">Every imported document.</param>
        /// <returns>
        /// The subset of <paramref name="fileProjects"/> that has NOT been resolved yet; the caller
        /// uses this as the input to the BuildIndexedChildProjects fallback pass.
        /// </returns>
        private List<ContextMappingFileProject> ResolveViaImportedDocuments(
            List<ContextMappingFileProject> fileProjects,
            IReadOnlyList<DocumentResult> allImportedDocuments)
        {
            // Documents with an empty id are left out because they cannot serve as parents. For a
            // duplicate id, the later document wins.
            var docById = new Dictionary<string, DocumentResult>(allImportedDocuments.Count, StringComparer.OrdinalIgnoreCase);
            foreach (var doc in allImportedDocuments)
            {
                if (!string.IsNullOrEmpty(doc.Id))
                {
                    docById[doc.Id] = doc;
                }
            }

            var unresolved = new List<ContextMappingFileProject>();

            foreach (var projectRecord in fileProjects)
            {
                if (!string.IsNullOrEmpty(projectRecord.ProjectId))
                {
                    continue;
                }

                // Only documents with a parent are candidates, so the root itself never matches a
                // record by name.
                var byName = allImportedDocuments
                    .Where(doc => !string.IsNullOrEmpty(doc.ParentId)
                                  && string.Equals(doc.Name, projectRecord.ProjectName, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                switch (byName.Count)
                {
                    case 0:
                        unresolved.Add(projectRecord);
                        break;

                    case 1:
                        projectRecord.ProjectId = byName[0].Id;
                        break;

                    default:
                        // Ambiguous by name alone — disambiguate with ParentPath using the
                        // documents already in hand (no network calls).
                        if (!string.IsNullOrEmpty(projectRecord.ParentPath))
                        {
                            DocumentResult pathMatch = null;
                            foreach (var candidate in byName)
                            {
                                // The first candidate whose computed path matches wins. Later
                                // equal matches are ignored.
                                if (string.Equals(
                                        BuildFullPath(candidate, docById),
                                        projectRecord.ParentPath,
                                        StringComparison.OrdinalIgnoreCase))
                                {
                                    pathMatch = candidate;
                                    break;
                                }
                            }

                            if (pathMatch != null)
                            {
                                projectRecord.ProjectId = pathMatch.Id;
                            }
                            else
                            {
                                unresolved.Add(projectRecord);
                            }
                        }
                        else
                        {
                            unresolved.Add(projectRecord);
                        }
                        break;
                }
            }

            return unresolved;
        }

        /// <summary>
        /// Walks the parent chain of a <see cref="DocumentResult"/> using the id-indexed
        /// dictionary and reconstructs its A\B\C path, joined with backslashes.
        ///
        /// <para>Stops at a node with no ParentId, a cycle, or a parent that is not in the
        /// dictionary.</para>
        /// </summary>
        private static string BuildFullPath(DocumentResult node, Dictionary<string, DocumentResult> idMap)
        {
            var parts = new List<string>();
            var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            DocumentResult current = node;

            // The loop stops at a root (empty ParentId), at a repeated id, or when the parent is
            // not in the map. Roots are not included, so for root R → A → B the path of B is
            // "A\B".
            while (current != null
                   && !string.IsNullOrEmpty(current.ParentId)
                   && visited.Add(current.Id))
            {
                parts.Add(current.Name);
                // On a failed lookup, TryGetValue sets current to null, which ends the loop.
                idMap.TryGetValue(current.ParentId, out current);
            }

            parts.Reverse();
            return string.Join("\\", parts);
        }

        /// <summary>
        /// Fallback path for <see cref="ExtractRemainingData"/> — only reached when
        /// <see cref="ResolveViaImportedDocuments"/> could not resolve every mapping entry.
        ///
        /// <para>Calls the server once per tree node with children, breadth-first, and keeps
        /// every returned child document.</para>
        /// </summary>
        private List<IndexedProject> BuildIndexedChildProjects(SelsaRixWebService apiService, string rootProjectId)
        {
            var result = new List<IndexedProject>();
            // The root is marked visited in advance, so a child pointing back to it is treated as
            // a cycle.
            var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { rootProjectId };
            var queue = new Queue<KeyValuePair<string, string>>();  // (customObjectId, fullPath)
            queue.Enqueue(new KeyValuePair<string, string>(rootProjectId, string.Empty));

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                string currentProjectId = current.Key;
                string parentPath = current.Value;

                var nextLevel = apiService.GetDesignTreeModel(currentProjectId);
                // A null Documents list ends that branch only; other queued nodes are still
                // processed.
                if (nextLevel.Documents == null)
                {
                    continue;
                }

                foreach (var childNode in nextLevel.Documents)
                {
                    // Guard against cycles — can’t get onto the queue twice.
                    if (!visited.Add(childNode.CustomObjectId))
                    {
                        Log.Warn(
                            $"CommandCustomObject.BuildIndexedChildProjects. " +
                            $"Circular reference detected: node '{childNode.CustomObjectId}' was already visited. " +
                            $"Skipping to prevent infinite loop.");
                        continue;
                    }

                    // Direct children of the root get just their own name. Deeper nodes get a
                    // backslash-joined path, for example "A\B".
                    string fullPath = string.IsNullOrEmpty(parentPath)
                        ? childNode.Name
                        : parentPath + "\\" + childNode.Name;

                    result.Add(new IndexedProject(childNode.CustomObjectId, childNode.Name, fullPath));

                    if (childNode.HasChildren)
                    {
                        queue.Enqueue(new KeyValuePair<string, string>(childNode.CustomObjectId, fullPath));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Flat projection of a discovered child node: the project ID, its leaf display name,
        /// and its full A\B\C path from the root.
        /// </summary>
        private sealed class IndexedProject
        {
            public string CustomObjectId { get; }
            public string Name { get; }
            public string FullPath { get; }
            public IndexedProject(string customObjectId, string name, string fullPath)
            {
                CustomObjectId = customObjectId;
                Name = name;
                FullPath = fullPath;
            }
        }
    }
}
