/*
 * Three-level status, numbered so that worse states compare lower.
 */
namespace ALTool
{
    enum CommonState
    {
        Error = 0,
        Warning = 1,
        Ok = 2
    }
}
