/*
 * Role names as compile-time constants, so they can serve as attribute arguments such as
 * CheckRole(RoleName = ...).
 */
namespace ALService.Security
{
    public static class Role
    {
        public const string Administrators = "Administrators";
        public const string HelpDeskOperators = "HelpDeskOperators";
    }
}
