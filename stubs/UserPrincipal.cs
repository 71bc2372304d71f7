// Stand-in for System.DirectoryServices.AccountManagement's UserPrincipal, which Mono does not
// ship. It holds only the members that NSR_Support.GenerateHeader reads, and behaves as on a
// machine outside any directory: Current throws, so the caller falls back to machine and user.
using System;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The directory account of a user. No directory is reachable here.
    /// </summary>
    public class UserPrincipal
    {
        /// <summary>
        /// The account of the user running the process; always throws, as no directory answers.
        /// </summary>
        public static UserPrincipal Current
        {
            get { throw new InvalidOperationException("No directory is available to look up the current user."); }
        }

        public string DistinguishedName
        {
            get { return null; }
        }
    }
}
