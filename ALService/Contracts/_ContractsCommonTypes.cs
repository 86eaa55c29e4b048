/*
 * Sort column and direction choices; SortingColumn.None and SortingType.Asc are 0, the values an
 * unset field holds.
 */
namespace ALService.Contracts
{
    public enum SortingColumn
    {
        None,
        Account,
        Workstation,
        DC,
        BadPwdCount,
        LockoutTime,
        LockoutCount,
        Status
    }

    public enum SortingType
    {
        Asc,
        Desc
    }
}
