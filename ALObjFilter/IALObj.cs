/*
 * Account shape: Sid identifies it, IsLockedOut picks its list.
 */
namespace ALObjFilter
{
    public interface IALObj
    {
        string Sid
        {
            get; set;
        }

        bool? IsLockedOut
        {
            get; set;
        }
    }
}
