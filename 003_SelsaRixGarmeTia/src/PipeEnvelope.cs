/*
 * Carries a string payload, a cache file path and a flag marking whether the envelope is
 * file-backed.
 */
namespace SelsaRix.GarmeTia
{
    public sealed class PipeEnvelope
    {
        public string Payload { get; set; }
        public string CacheFilePath { get; set; }
        public bool IsFileBacked { get; set; }
    }
}
