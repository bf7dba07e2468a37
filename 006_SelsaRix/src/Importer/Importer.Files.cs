using SelsaRix.Serializer.Model;

namespace SelsaRix.Importer
{
   public partial class Importer
   {
      /// <summary>
      /// Only a file reference made for the upload alone is temporary, so the uploader deletes it
      /// once sent; thumbnails and derived files saved in the app data folder are kept for reuse.
      /// </summary>
      protected bool IsRefFileTemporary(CADReferenceData refFile)
      {
         return refFile is CADFileReference fileReference && fileReference.IsTemporary;
      }
   }
}
