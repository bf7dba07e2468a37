/*
 * A part entity for a terminal that also keeps the identifiers of its linked terminals, compared
 * case-insensitively and starting with the one given to the constructor.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;

namespace SelsaRix.AutoCADElectrical.Models
{
    internal sealed class ACadPartTerminalEntity : ACadPartEntity
    {
        public HashSet<string> LinkTerminals { get; }

        public ACadPartTerminalEntity(
            BlockReference blockReference,
            Database database,
            string tag,
            string catalog,
            string linkTerminal)
            : base(blockReference, database, tag, catalog)
        {
            this.LinkTerminals = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase) { linkTerminal };
        }
    }
}
