/*
 * Compares DN values with DN's == operator; every DN gets hash 0, so hashed collections rely on
 * Equals alone.
 */
using TCX.Configuration;
using System.Collections.Generic;


namespace telvoTia
{
    public class IEqDNComparer : IEqualityComparer<DN>
    {
        public bool Equals(DN x, DN y)
        {
            if (x == y)
            {
                return true;
            }
            return false;
        }

        public int GetHashCode(DN obj)
        {
            return 0;
        }
    }
}
