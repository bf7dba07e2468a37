using System.Collections.Generic;

namespace GalroZo.Source_Code
{
    /// <summary>
    /// A library the components of a design come from (schematic, database or vault library).
    /// Libraries with the same id are read once.
    /// </summary>
    interface IAltiumLibrary
    {
        IEnumerable<string> GetAllPropertiesFromAllComponents();

        string GetId();
    }
}
