using System.Collections.Generic;
using ALService.EventWatch;

namespace ALService
{
    /// <summary>
    /// Equality and the hash use DCName and RecordNumber, so one record read twice is matched in
    /// hashed collections.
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
            return obj.DCName.GetHashCode() ^ obj.RecordNumber.GetHashCode();
        }
    }
}
