/*
 * Onshape reference kinds. Workspace is 0, so it is the default value.
 */
namespace SelsaRix.UploaderStorage.Onshape.Models;

public enum EVersionType
{
    Workspace,
    Version,
    Microversion
}
