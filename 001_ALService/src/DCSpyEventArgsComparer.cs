using System.Collections.Generic;
using ALService.EventWatch;

namespace ALService
{
    /// <summary>
    /// Equality uses DCName and RecordNumber, but the hash comes from the object itself, so equal
    /// events with different hashes can go unmatched in hashed collections.
    /// </summary>
    class DCSpyEventArgsComparer : IEqualityComparer<DCSpyEventArgs>
    {
        public bool Equals(DCSpyEventArgs x, DCSpyEventArgs y)
        {
            return x.DCName.Equals(y.DCName) &&
                x.RecordNumber == y.RecordNumber;
        }

        public int GetHashCode(DCSpyEventArgs obj)
        {
            return obj.GetHashCode();
        }
    }
}
