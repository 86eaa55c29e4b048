/*
 * Lists managed object types as a Flags-marked enum whose members take the implicit values 0, 1
 * and 2.
 */
using System;

namespace ALService
{
    [Flags]
    public enum ManagedObjectTypes
    {
        AllDomainControllers,
        PDCOnly,
        DC
    }
}
