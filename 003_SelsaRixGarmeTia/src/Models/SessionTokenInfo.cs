/*
 * Mirrors a nested session-token response with public fields: expiry, status and token at the top,
 * then _embedded.user.profile for user details and _links.cancel with an href and a hints.allow
 * string array. Nested classes keep each level's shape local, and names such as _embedded and
 * _links rely on name matching rather than attributes.
 */
using System;

namespace SelsaRix.GarmeTia.Models
{
    public class SessionTokenInfo
    {

        public DateTime expiresAt;
        public string status;
        public string sessionToken;
        public Embeded _embedded;
        public Links _links;

        public class Embeded
        {
            public User user;


            public class User
            {
                public string id;
                /// <summary>
                /// Kept as a string, not parsed into a date.
                /// </summary>
                public string passwordChanged;
                public Profile profile;


                public class Profile
                {
                    public string login;
                    public string firstName;
                    public string lastName;
                    public string locale;
                    public string timeZone;
                }
            }
        }
        public class Links
        {
            public Cancel cancel;


            public class Cancel
            {

                public string href;
                public Hints hints;

                public class Hints
                {
                    public string[] allow;
                }

            }
        }
    }
}
