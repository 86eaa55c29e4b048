/*
 * Exception that carries only a message and adds nothing of its own to System.Exception.
 */
using System;
using System.Windows;
using System.DirectoryServices;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ALService.RemoteControl.Listeners.MSExchange.ADUtils
{
	public class ADNavigatorException : Exception
	{
		public ADNavigatorException(String message) : base(message) { }
	}
}
