/*
 * Stores one process-wide year value that the setter writes and the getter returns.
 */
namespace SelsaRix.UI.DataProviders
{
    public class CadSystemVersionProvider
    {
        /// <summary>
        /// Static and shared by all callers; reads return 0 before any set.
        /// </summary>
        private static int year;

        public static void SetCadItemVersion(int year)
        {
            CadSystemVersionProvider.year = year;
        }
        public static int GetCadItemVersion()
        {
            return year;
        }
    }
}
