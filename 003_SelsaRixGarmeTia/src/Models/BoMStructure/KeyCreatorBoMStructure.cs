/*
 * Declares a type that adds nothing to CommonBoMStructure, keeping the same bomdocument shape.
 */
namespace SelsaRix.GarmeTia.Models.BoMStructure
{
    public class KeyCreatorBoMStructure : CommonBoMStructure
    {
    }
}
