using System;
using System.Collections.Generic;
using TCX.Configuration;

namespace syleZa
{
    /// <summary>
    /// Defines methods to supports the comparison of DN objects for equality.
    /// </summary>
    public class IEqDNComparer : IEqualityComparer<DN>
    {
        #region IEqualityComparer Members

        /// <summary>
        /// Determines whether the specified DN equals another DN.
        /// </summary>
        /// <param name="x">The first object of type T to compare.</param>
        /// <param name="y">The second object of type T to compare.</param>
        /// <returns>true if the specified DN is equal to the current
        /// DN; otherwise, false.</returns>
        public bool Equals(DN x, DN y)
        {
            // Uses reference equality only, so two distinct DN objects describing the same number
            // are treated as different.
            if (x == y)
                return true;
            return false;
        }

        /// <summary>
        /// Returns a hash code for this DN.
        /// </summary>
        /// <param name="obj">The System.Object for which a hash code is to be returned.</param>
        /// <returns>A hash code for this System.Object.</returns>
        public int GetHashCode(DN obj)
        {
            // A constant hash puts every DN in one bucket; lookups stay correct but degrade to
            // linear scans.
            return 0;
        }

        #endregion
    }
}
