using System;

namespace SelsaRix.UploaderStorage.Models
{
    /// <summary>
    /// A storage web request failed. When the server answered, the inner exception's message holds
    /// the response body.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }

        public ApiException(Exception innerException, string format, params object[] args)
            : base(string.Format(format, args), innerException)
        {
        }
    }

    /// <summary>
    /// The server refused the token (HTTP 401).
    /// </summary>
    public class ApiUnauthorizedException : ApiException
    {
        public ApiUnauthorizedException(string format, params object[] args)
            : base(format, args)
        {
        }
    }

    /// <summary>
    /// The storage has less free space than the upload needs.
    /// </summary>
    public class InsufficientStorageException : Exception
    {
        public InsufficientStorageException()
            : base("Not enough space in the storage")
        {
        }
    }
}
