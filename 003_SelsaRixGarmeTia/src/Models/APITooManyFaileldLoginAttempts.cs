/*
 * Adds another APIException subtype with no state of its own; its two constructors forward the
 * message, string arguments and optional inner exception to the base.
 */
using System;

namespace SelsaRix.GarmeTia.Models
{
    public class APITooManyFaileldLoginAttempts : APIException
    {
        public APITooManyFaileldLoginAttempts(string message, params string[] args) : base(message, args)
        {
        }

        public APITooManyFaileldLoginAttempts(Exception innerException, string message, params string[] args) : base(innerException, message, args)
        {
        }
    }
}
