using System;

namespace ALService.Examination.Results
{
    /// <summary>
    /// A flags enum, so a result may combine several values, for example Warning | Continue, which
    /// is 0x22.
    /// </summary>
    [Flags]
    public enum FailType {
        /* no investigation was performed*/
        Nothing             = 0x0,
        /// <summary>
        /// Nothing is 0, so a test with HasFlag(Nothing) is always true.
        /// </summary>
        Ok                  = 0x1,
        Warning             = 0x2,
        /* fail other investigations according local Chain stategy*/
        StopChain           = 0x4,
        /* notify parent Chaine about unsuccessful investigation*/
        SendErrorToParents  = 0x8,
        /* fail other investigations according parent Chain stategy*/
        StopParentChain     = 0x10,
        /* continue investigation */
        Continue            = 0x20,
        /* per-item failures: the investigation goes on */
        Error                   = 0x40,
        BrokenAgent             = 0x80,
        SecurityDescriptorCheck = 0x100,
        ServiceConfiguration    = 0x200,
        JSError                 = 0x400,
    }
}
