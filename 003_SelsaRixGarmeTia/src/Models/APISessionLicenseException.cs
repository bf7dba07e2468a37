/*
 * Declares a distinct APIException subtype so callers can catch it apart from others; both
 * constructors pass message, string arguments and inner exception to the base.
 */
using System;

namespace SelsaRix.GarmeTia.Models
{
    public class APISessionLicenseException : APIException
    {
        public APISessionLicenseException(string message, params string[] args) : base(message, args)
        {
        }

        public APISessionLicenseException(Exception innerException, string message, params string[] args) : base(innerException, message, args)
        {
        }
    }
}
