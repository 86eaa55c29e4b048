/*
 * Shows a native Win32 message box with no owner window through user32 MessageBox and casts its
 * return code to MessageBoxResult. OK, Cancel, Yes and No have the same numbers in both.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace ALTool.Utils
{
	internal static class WinAPIMessageBox
	{
		[DllImport("user32", EntryPoint = "MessageBox")]		
		static extern int MessageBox(IntPtr hParent, string text, string caption, uint type);

		public static MessageBoxResult Show(String text, String caption, MessageBoxTypes type)
		{
			return (MessageBoxResult)MessageBox(IntPtr.Zero, text, caption, (uint)type);
		}

		public static MessageBoxResult Show(String text, String caption)
		{
			return (MessageBoxResult)MessageBox(IntPtr.Zero, text, caption, (uint)MessageBoxTypes.OK);
		}		
	}
}
