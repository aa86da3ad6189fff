using System;
using System.Collections.Generic;

namespace VSC.RBAC
{
    /// <summary>
    /// Compares a command directory granted to a cluster role (x) with a command a task needs (y).
    /// A directory covers itself and every command below it, ignoring case: "volume" covers
    /// "volume" and "volume snapshot create", but "volume snapshot" does not cover "volume".
    /// </summary>
    class RoleComparer : IEqualityComparer<String>
    {
        public bool Equals(String x, String y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return y.Equals(x, StringComparison.OrdinalIgnoreCase)
                || y.StartsWith(x + " ", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Names that compare equal share their first word, so that word is hashed.
        /// </summary>
        public int GetHashCode(String obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Split(' ')[0]);
        }
    }
}
