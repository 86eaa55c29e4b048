/*
 * Exception type that carries only a message.
 */
using System;

namespace ALTool.ServiceChecking
{
	class ServiceCheckerException : Exception
	{
		public ServiceCheckerException(string message)
			:base(message)
		{

		}
	}
}
