/*
 * Plain settings holders: one class bundles integration flags, the signed-in user account and a
 * list of file paths, and the other carries the account's API domain, credentials, company id and
 * SSO switch.
 */
using System.Collections.Generic;

namespace SelsaRix.GarmeTia
{
    public class IntegrationsHelper
    {
        public bool DetachMode { get; set; } = false;
        public bool ForceSendEvent { get; set; } = false;

        public bool? IgnoreFiles { get; set; } = null;

        public UserAccount User { get; set; }

        public List<string> RelevantFiles { get; set; }
    }

    public class UserAccount
    {
        public string ApiDomain { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string CompanyId { get; set; }
        public bool IsSsoMode { get; set; }
    }
}
