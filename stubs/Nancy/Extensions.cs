// Small replacement of Nancy.Extensions (Stream.AsString) for the uploader service; not the real Nancy.
using System.IO;
using System.Text;

namespace Nancy.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the whole stream from its start as text (UTF-8 unless told otherwise).
        /// </summary>
        public static string AsString(this Stream stream, Encoding encoding = null)
        {
            if (stream.CanSeek)
                stream.Position = 0;
            using (var reader = new StreamReader(stream, encoding ?? Encoding.UTF8, true, 4096, true))
                return reader.ReadToEnd();
        }
    }
}
