/*
 * Adds nothing to OnshapeObject; Upload reads only its Id.
 */
namespace SelsaRix.UploaderStorage.Onshape.Models.Workspace
{
    public class OnshapeWorkspace : OnshapeObject
    {

    }
}
