/*
 * Kinds of change; ChangeCollection treats Add and Modify alike, as add-or-replace.
 */
namespace ALObjFilter
{
    public enum ChangeTypes
    {
        Add, Remove, Modify
    }
}
