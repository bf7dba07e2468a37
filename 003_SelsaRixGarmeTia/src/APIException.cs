using System;

namespace SelsaRix.GarmeTia
{
    /// <summary>
    /// Base of every error the SelsaRix web API answers with. The message is formatted with the
    /// arguments only when arguments are given, so a server message containing braces is kept as it is.
    /// </summary>
    public class APIException : Exception
    {
        public APIException(string message, params string[] args) : base(Format(message, args))
        {
        }

        public APIException(Exception innerException, string message, params string[] args) : base(Format(message, args), innerException)
        {
        }

        private static string Format(string message, string[] args)
        {
            return args == null || args.Length == 0 ? message : string.Format(message, args);
        }
    }

    /// <summary>
    /// The API refused the token or the credentials (HTTP 401).
    /// </summary>
    public class APIUnauthorizedException : APIException
    {
        public APIUnauthorizedException(string message, params string[] args) : base(message, args)
        {
        }

        public APIUnauthorizedException(Exception innerException, string message, params string[] args) : base(innerException, message, args)
        {
        }
    }

    /// <summary>
    /// The account has no licence for the requested operation.
    /// </summary>
    public class APILicenseException : APIException
    {
        public APILicenseException(string message, params string[] args) : base(message, args)
        {
        }

        public APILicenseException(Exception innerException, string message, params string[] args) : base(innerException, message, args)
        {
        }
    }

    /// <summary>
    /// An import would make an inventory larger than the account allows.
    /// </summary>
    public class APIInventorySizeExceededException : APIException
    {
        public APIInventorySizeExceededException(string message, params string[] args) : base(message, args)
        {
        }

        public APIInventorySizeExceededException(Exception innerException, string message, params string[] args) : base(innerException, message, args)
        {
        }
    }
}
