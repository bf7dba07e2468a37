/*
 * Gives callers a separate APIException subtype to catch; neither constructor adds state, each
 * forwarding message, arguments and inner exception to the base.
 */
using System;

namespace SelsaRix.GarmeTia.Models
{
    public class APITrialExpiredException : APIException
    {
        public APITrialExpiredException(string message, params string[] args) : base(message, args)
        {
        }

        public APITrialExpiredException(Exception innerException, string message, params string[] args) : base(innerException, message, args)
        {
        }
    }
}
