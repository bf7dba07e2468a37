/*
 * Maps a list of items, each pairing a sourceId with a status string.
 */
namespace SelsaRix.GarmeTia.Models.Design
{
    public class LockStatusItems
    {
        public LockStatusItem[] items;
    }

    public class LockStatusItem
    {
        public string sourceId;
        public string status;
    }
}
