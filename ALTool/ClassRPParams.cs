/*
 * Holds a password plus flags to expire it and to unlock.
 */
namespace ALTool
{
    class ClassRPParams
    {
        public string Password { get; set; }
        public bool ExpirePassword { get; set; }
        public bool Unlock { get; set; }
    }
}
