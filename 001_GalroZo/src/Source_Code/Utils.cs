using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalroZo.Source_Code
{
    internal static class Utils
    {
        /// <summary>
        /// The function will return a list of all the documents that are part of the documents tree
        /// from the given collection
        /// </summary>
        /// <param name="documents">A collection of root documents</param>
        /// <returns>A list of all documents in the root documents tree</returns>
        public static List<EDP.IDocument> ParseTree(IEnumerable<EDP.IDocument> documents)
        {
            // Documents come out in depth-first pre-order: each root, then its whole subtree,
            // before the next root. A document reachable from two parents is added once per path,
            // so the result can hold duplicates.
            List<EDP.IDocument> res = new List<EDP.IDocument>();
            foreach (EDP.IDocument document in documents)
            {
                res.Add(document);
                ParseTreeHelper(document, res);
            }

            return res;
        }
        
        /// <summary>
        /// Inspects the inner children of the given document until no nested children remain
        /// </summary>
        /// <param name="document">The document to be inspected</param>
        /// <param name="instances">A list of all document instances found in the tree</param>
        private static void ParseTreeHelper(EDP.IDocument document, List<EDP.IDocument> instances)
        {
            // With no child documents the recursion stops here, so a leaf adds nothing further.
            int docCount = document.DM_ChildDocumentCount();

            if (docCount > 0)
            {
                for (int i = 0; i < docCount; i++)
                {
                    EDP.IDocument childDoc = EDP.IDocumentHelper.DM_ChildDocuments(document, i);
                    instances.Add(childDoc);
                    ParseTreeHelper(childDoc, instances);
                }
            }
        }

        /// <summary>
        /// Returns the schematic server, loading every logical schematic document of the current
        /// project first when it is not yet available. The result can still be null if the project
        /// has no schematic documents.
        /// </summary>
        public static SCH.ISch_ServerInterface GetSchServer()
        {
            if (SCH.GlobalVars.SchServer != null)
                return SCH.GlobalVars.SchServer;

            EDP.IProject project = DataManager.GetCurrentProject();

            int docCount = project.DM_LogicalDocumentCount();
            for (int i = 0; i < docCount; i++)
            {
                EDP.IDocument logicalDoc = EDP.IProjectHelper.DM_LogicalDocuments(project, i);
                // The kind is compared case-insensitively, so "SCH" and "sch" both count as
                // schematics.
                if (logicalDoc.DM_DocumentKind().Equals("SCH", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Loading a schematic is what brings up the schematic server, so the global is
                    // read again after the loop rather than before it.
                    logicalDoc.DM_LoadDocument();
                }
            }
            return SCH.GlobalVars.SchServer;
        }

        public static string ItemID = "Item ID";

        /// <summary>
        /// Gives the client's product version in lower case with the word "version" removed and
        /// trimmed, for example "Version 21.0" becomes "21.0". Returns an empty string when there
        /// is no client or the call throws.
        /// </summary>
        public static string GetProductVersion()
        {
            try
            {
                if (DXP.GlobalVars.Client != null)
                    return DXP.GlobalVars.Client.GetProductVersion().ToLower().Replace("version", string.Empty).Trim();
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Returns the CAD property type of the given property
        /// </summary>
        /// <param name="parameter">The parameter to inspect</param>
        /// <returns>The CAD property type</returns>
        public static CADPropertyType GetCADType(this SCH.ISch_Parameter parameter)
        {
            // Boolean maps to Boolean, float and integer both map to Numeric, and strings and any
            // other kind map to Unspecified.
            var type = SCH.ISch_ParameterHelper.GetState_ParamType(parameter);
            switch (type)
            {
                case SCH.TParameterType.eParameterType_Boolean:
                    return CADPropertyType.Boolean;
                case SCH.TParameterType.eParameterType_Float:
                    return CADPropertyType.Numeric;
                case SCH.TParameterType.eParameterType_Integer:
                    return CADPropertyType.Numeric;
                case SCH.TParameterType.eParameterType_String:
                default:
                    return CADPropertyType.Unspecified;
            }
        }
        
        /// <summary>
        /// Returns the CAD property type of the given property
        /// </summary>
        /// <param name="parameter">The parameter to inspect</param>
        /// <returns>The CAD property type</returns>
        public static CADPropertyType GetCADType(this EDP.IParameter parameter)
        {
            var type = EDP.IParameterHelper.DM_Kind(parameter);
            switch (type)
            {
                case EDP.TParameterKind.eParameterKind_Boolean:
                    return CADPropertyType.Boolean;
                case EDP.TParameterKind.eParameterKind_Float:
                    return CADPropertyType.Numeric;
                case EDP.TParameterKind.eParameterKind_Integer:
                    return CADPropertyType.Numeric;
                default:
                    return CADPropertyType.Unspecified;
            }
        }

        /// <summary>
        /// Get the component kind in type string
        /// </summary>
        public static string GetComponentKind(EDP.TComponentKind componentKind)
        {
            // Unknown kinds give an empty string rather than throwing.
            switch (componentKind)
            {
                case EDP.TComponentKind.eComponentKind_Standard:
                    return "Standard";
                case EDP.TComponentKind.eComponentKind_Mechanical:
                    return "Mechanical";
                case EDP.TComponentKind.eComponentKind_Graphical:
                    return "Graphical";
                case EDP.TComponentKind.eComponentKind_NetTie_BOM:
                    return "Net Tie (In BOM)";
                case EDP.TComponentKind.eComponentKind_NetTie_NoBOM:
                    return "Net Tie (No BOM)";
                case EDP.TComponentKind.eComponentKind_Standard_NoBOM:
                    return "Standard (No BOM)";
                case EDP.TComponentKind.eComponentKind_Jumper:
                    return "Jumper";
                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// Checks if the object is null
        /// </summary>
        /// <param name="obj">The object to check</param>

        public static void ThrowIfNull(this object obj)
        {
            // The exception message is always the literal "obj", not the caller's argument name.
            if (obj == null)
                throw new NullReferenceException(nameof(obj));
        }
    }
}
