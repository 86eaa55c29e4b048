/*
 * Orders ALObjData records by one chosen column in one direction for any IComparer-based sort.
 * AscCompare gives the ascending result for the column, and Compare then keeps or flips its sign
 * based on the sorting type's numeric value.
 */
using System;
using System.Collections.Generic;
using ALService.Contracts;

namespace ALService.Entities.ALInfos
{
    public class ALObjComparer: IComparer<ALObjData>
    {
        private SortingColumn column;
        private SortingType type;

        public ALObjComparer(SortingColumn column, SortingType type)
        {
            this.column = column;
            this.type = type;
        }

        /// <summary>
        /// SortingColumn.None falls back to the account name. Any column without a case compares as
        /// equal, so those records keep whatever order the sort leaves them in.
        /// </summary>
        private int AscCompare(ALObjData x, ALObjData y)
        {
            switch (column)
            {
                case SortingColumn.None:
                case SortingColumn.Account:
                    return String.Compare(x.FullName, y.FullName);
                case SortingColumn.BadPwdCount:
                    // The subtraction only needs the right sign. For example, counts 3 and 5 give
                    // -2, so x sorts first.
                    return x.BadPwdCount - y.BadPwdCount;
                case SortingColumn.DC:
                    return String.Compare(x.DCName, y.DCName);
                case SortingColumn.LockoutCount:
                    return x.LockoutsCount - y.LockoutsCount;
                case SortingColumn.LockoutTime:
                    // A null LockoutTime sorts before any set time, and two nulls are equal.
                    if (x.LockoutTime == null)
                    {
                        return y.LockoutTime == null ? 0 : -1;
                    }
                    if (y.LockoutTime == null)
                    {
                        return 1;
                    }
                    TimeSpan? timeSpanDiff = x.LockoutTime - y.LockoutTime;
                    if (timeSpanDiff < TimeSpan.Zero)
                    {
                        return -1;
                    }
                    if (timeSpanDiff > TimeSpan.Zero)
                    {
                        return 1;
                    }
                    return 0;
                case SortingColumn.Status:
                    return String.Compare(x.IsLockedOutStr, y.IsLockedOutStr);
                default:
                    return 0;
            }
        }

        public int Compare(ALObjData x, ALObjData y)
        {
            // For a type value of 0, order is -1, and the extra * -1 makes the multiplier +1, so
            // the result stays ascending. For a value of 1, order is +1, which becomes -1 and
            // reverses the result.
            var order = (int) type*2 - 1;
            return AscCompare(x, y) * order * -1;
        }
    }
}
