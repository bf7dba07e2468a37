/*
 * Writes the solid bodies of an NX part to an STL file that the base file-reference type treats as
 * the generated file. The constructor derives the file name from the part's path and records
 * whether the part is an assembly. CreateFileInternaly makes the part the displayed part if it is
 * not already, collects its solid bodies through GetAllBodies, and commits an STL export to the
 * given path. The previously displayed part is restored whether or not the export succeeds, and
 * failure yields null instead of the path.
 */
using System;
using System.Collections.Generic;
using NXOpen;
using NXOpen.UF;
using SelsaRix.Serializer.Model;

namespace ZalroFen.Exporters
{
    internal class NXStlExporter : CADFileReference
    {
        private readonly Session _session;
        private readonly Part _part;

        public NXStlExporter(Session session, Part part, CADEntityType type)
            : base(null, CADReferenceDataType.StlCAD, true)
        {

            // Tells the importer whether the STL file holds an assembly or a single part.
            CADFileDataType = type == CADEntityType.Assembly ? CADDataType.ComplexFile : CADDataType.SimpleFile;
            this._session = session;
            this._part = part;
            // The part's file name with its extension swapped, e.g. a full path ending in
            // "bracket.prt" gives "bracket.stl".
            Name = System.IO.Path.GetFileName(System.IO.Path.ChangeExtension(_part.FullPath, "stl"));
        }


        protected override string CreateFileInternaly(string filePath)
        {
            // Captured before any switch so the finally block can put the same part back on
            // display.
            Part displayedPart = _session.Parts.Display;
            try
            {
                // The switch happens only when needed, and the finally block repeats this
                // comparison so it restores only what was changed.
                if (displayedPart != _part)
                {
                    PartLoadStatus loadStatus;
                    _session.Parts.SetActiveDisplay(_part, DisplayPartOption.AllowAdditional, PartDisplayPartWorkPartOption.SameAsDisplay, out loadStatus);
                }

                // Save the file to the specified path
                STLCreator stlCreator = _session.DexManager.CreateStlCreator();
                stlCreator.AutoNormalGen = true;
                // Both tolerances are set to the same value of 0.08.
                stlCreator.ChordalTol = 0.08;
                stlCreator.AdjacencyTol = 0.08;
                stlCreator.OutputFile = filePath;
                foreach (Body body in GetAllBodies(_part))
                {
                    stlCreator.ExportSelectionBlock.Add(body);
                }
                stlCreator.Commit();
                stlCreator.Destroy();
                return filePath;
            }
            catch (Exception ex)
            {
                SelsaRix.InternalLogger.Log.Info( "NXStlExporter.CreateFileInternally(). Failed to generate STL, path: '{0}', Message '{1}'", _part.Name, ex.Message);
            }
            finally
            {
                // revert to what was open
                if (displayedPart != _part)
                {
                    PartLoadStatus loadStatus;
                    _session.Parts.SetActiveDisplay(displayedPart, DisplayPartOption.AllowAdditional, PartDisplayPartWorkPartOption.SameAsDisplay, out loadStatus);
                }
            }
            // Reached only after an exception was caught; null tells the caller that no file was
            // produced.
            return null;
        }

        /// <summary>
        /// Cycles through every object of the solid type in the part, starting from a null tag and
        /// stopping when the cycle returns a null tag again. Objects of other subtypes under that
        /// type are skipped, as are tags that do not resolve to a Body.
        /// </summary>
        private List<Body> GetAllBodies(Part part)
        {
            List<Body> bodies = new List<Body>();
            UFSession ufSession = UFSession.GetUFSession();
            Tag objectTag = Tag.Null;
            int objectType = 0, objectSubtype = 0;
            while (true)
            {
                ufSession.Obj.CycleObjsInPart(part.Tag, UFConstants.UF_solid_type, ref objectTag);
                if (objectTag == Tag.Null)
                {
                    break;
                }
                ufSession.Obj.AskTypeAndSubtype(objectTag, ref objectType, ref objectSubtype);
                if (objectSubtype == UFConstants.UF_solid_body_subtype)
                {
                    Body body = _session.GetObjectManager().GetTaggedObject(objectTag) as Body;
                    if (body != null)
                    {
                        bodies.Add(body);
                    }
                }
            }
            return bodies;
        }
    }
}
