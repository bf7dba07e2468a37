/*
 * States of a Forge manifest. Unknown is 0, so an unset value reads as Unknown.
 */
namespace SelsaRix.UploaderStorage.ForgeOss.Model;

public enum ManifestStatus
{
    Unknown,
    Pending,
    InProgress,
    Complete,
    Failed
}
