/*
 * Bit flags matching the Win32 MessageBox style values, OR-ed into one unsigned argument: a button
 * set, an icon, a default button and option bits.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using System.Drawing.Imaging;
namespace ALTool.Utils
{
    [Flags]
    enum MessageBoxTypes : uint {
        /// <summary>
        /// Button sets are exclusive codes in the low bits, not flags: YESNO (4) | OKCANCEL (1)
        /// gives 5, which is RETRYCANCEL.
        /// </summary>
        ABORTRETRYIGNORE = 0x00000002,
        CANCELTRYCONTINUE = 0x00000006,
        HELP = 0x00004000,
        OK = 0x00000000,
        OKCANCEL = 0x00000001,
        RETRYCANCEL = 0x00000005,
        YESNO = 0x00000004,
        YESNOCANCEL = 0x00000003,
        ICONEXCLAMATION = 0x00000030,
        /// <summary>
        /// Aliases share values, so formatting such a value may show either name.
        /// </summary>
        ICONWARNING = 0x00000030,
        ICONINFORMATION = 0x00000040,
        ICONASTERISK = 0x00000040,
        ICONQUESTION = 0x00000020,
        ICONSTOP = 0x00000010,
        ICONERROR = 0x00000010,
        ICONHAND = 0x00000010,
        DEFBUTTON1 = 0x00000000,
        DEFBUTTON2 = 0x00000100,
        DEFBUTTON3 = 0x00000200,
        DEFBUTTON4 = 0x00000300,
        DEFAULT_DESKTOP_ONLY = 0x00020000,
        RIGHT = 0x00080000,
        RTLREADING = 0x00100000,
        SETFOREGROUND = 0x00010000,
        TOPMOST = 0x00040000,
        SERVICE_NOTIFICATION = 0x00200000
    }
}
