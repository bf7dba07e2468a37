/*
 * Each backend has an explicit number, with gaps between them. Undefined is 0, so an unset value
 * reads as Undefined.
 */
namespace SelsaRix.UploaderStorage.Models;

public enum EStorageType
{
    Undefined = 0,
    Dropbox = 1,
    GoogleDrive = 2,
    Onshape = 5,
    OnshapeDemoC = 6,
    A360 = 10,
    OneDrive = 15,
    BoxCom = 20,
    SelsaRix = 30,
    ForgeSelsaRix = 40,
    SelsaRixStorage = 45,
}
