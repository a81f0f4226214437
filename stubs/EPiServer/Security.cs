// Stand-in for EPiServer CMS's access levels and a page's access list.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace EPiServer.Security
{
    [Flags]
    public enum AccessLevel
    {
        Read = 1,
        Administer = 64
    }

    public class AccessControlList
    {
        private readonly Dictionary<string, AccessLevel> entries;

        internal AccessControlList(Dictionary<string, AccessLevel> entries)
        {
            this.entries = entries;
        }

        /// <summary>True when the list grants the level to a role the principal is in.</summary>
        public bool QueryDistinctAccess(IPrincipal principal, AccessLevel access)
        {
            return entries.Any(entry => (entry.Value & access) == access && principal.IsInRole(entry.Key));
        }
    }
}
