/*
 * An APIException subtype that can also carry raw JSON content; only one constructor sets it, so
 * JsonContent stays null for the rest.
 */
using System;

namespace SelsaRix.GarmeTia.Models
{
    public class ApiAuthenticationException : APIException
    {
        public readonly string JsonContent;
        public ApiAuthenticationException(string message) : base(message)
        {
        }

        /// <summary>
        /// A call with exactly two strings binds here, not to the params overload, so the second
        /// string becomes JsonContent rather than an argument.
        /// </summary>
        public ApiAuthenticationException(string message, string jsonContent) : base(message)
        {
            this.JsonContent = jsonContent;
        }

        public ApiAuthenticationException(string message, params string[] args) : base(message, args)
        {
        }

        public ApiAuthenticationException(Exception innerException, string message, params string[] args) : base(innerException, message, args)
        {
        }
    }
}
