/*
 * Declares an empty internal class with no members or behavior.
 */
namespace ALService.Tasks
{
    internal class SessionElemSerializer
    {
        
    }
}
