/*
 * Type strings that A360 JSON returns for hubs, folders, files and file versions, kept as
 * constants so code can compare a resource's type against them.
 */
namespace SelsaRix.UploaderStorage.A360
{
    public static class A360ExtensionType
    {
        public const string BIM360Hub = "hubs:autodesk.core:Hub";
        /// <summary>
        /// TeamHub holds the same string as BIM360Hub, so a comparison matches both.
        /// </summary>
        public const string TeamHub = "hubs:autodesk.core:Hub";
        public const string PersonalHub = "hubs:autodesk.a360:PersonalHub";

        public const string Folder = "folders:autodesk.core:Folder";

        public const string File = "items:autodesk.core:File";
        public const string FileVersion = "versions:autodesk.core:File";
    }
}
