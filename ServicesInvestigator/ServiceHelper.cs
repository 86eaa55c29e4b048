/*
 * Lists the Win32 services on a computer through the service control manager and reads each one's
 * configuration. GetServices opens the manager and sizes a buffer with a first EnumServicesStatus
 * call. It then lazily yields one Service per entry, opening each with query-config access.
 * GetConfig reads a configuration through that stored handle. The manager handle and every opened
 * service handle are kept in fields and closed only in Dispose, so the helper must stay alive
 * until enumeration and all GetConfig calls are done. Services that fail to open are still
 * yielded, carrying their error for GetConfig to throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using ALService;
using ALService.Infrastructure;

namespace ServicesInvestigator
{
	public class ServiceHelper : IDisposable
	{
		#region Win32 Services Domain pull implementation

		/// <summary>
		/// Name of the service control manager database passed to OpenSCManager.
		/// </summary>
		private const string ServicesActive = "ServicesActive";

		private const string ServicesFailed = "ServicesFailed";

		private IntPtr serviceManager = IntPtr.Zero;

		/// <summary>
		/// Every service handle that OpenService returned successfully; Dispose closes each one.
		/// </summary>
		private List<IntPtr> openedServices = new List<IntPtr>();

		/// <summary>
		/// Failure to open is recorded on the Service rather than thrown, so one inaccessible
		/// service does not end the enumeration.
		/// </summary>
		private Service GetService(IntPtr serviceManager, ENUM_SERVICE_STATUS status)
		{
			IntPtr hService = OpenService(serviceManager, status.ServiceName, ScDesiredAccess.SERVICE_QUERY_CONFIG);
			var service = new Service(hService, status.DisplayName, status.ServiceName);

			if (hService == IntPtr.Zero)
			{
				service.FailedToOpen = true;
				// Read right after OpenService, which sets the last error (SetLastError = true),
				// before any other call can overwrite it.
				service.Exception = new Win32Exception(Marshal.GetLastWin32Error());
			}
			else
			{
				// Zero handles from failed opens are not recorded, so Dispose never closes them.
				openedServices.Add(hService);
			}

			return service;
		}

		/// <summary>
		/// An iterator: nothing here runs, not even OpenSCManager or its exception, until the
		/// caller starts enumerating.
		/// </summary>
		internal IEnumerable<Service> GetServices(string computerName)
		{
			serviceManager = OpenSCManager(computerName, ServicesActive, ScDesiredAccess.SC_MANAGER_CONNECT | ScDesiredAccess.SC_MANAGER_ENUMERATE_SERVICE);

			if (serviceManager == IntPtr.Zero)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}

			int bytesNeeded = 0;
			int servicesReturned = 0;
			int resumeHandle = 0;
			// The first call passes no buffer and is expected to fail, reporting the needed size
			// in bytesNeeded.
			if (!EnumServicesStatus(
				serviceManager,
				SERVICE_TYPES.SERVICE_WIN32,
				SERVICE_STATES.SERVICE_STATE_ALL,
				IntPtr.Zero,
				0,
				ref bytesNeeded,
				ref servicesReturned,
				ref resumeHandle))
			{
				//
				// Call failed as we expected, now we know how much memory is needed
				//
				IntPtr pBuf = Marshal.AllocHGlobal(bytesNeeded);

				try
				{
					if (!EnumServicesStatus(
						serviceManager,
						SERVICE_TYPES.SERVICE_WIN32,
						SERVICE_STATES.SERVICE_STATE_ALL,
						pBuf,
						bytesNeeded,
						ref bytesNeeded,
						ref servicesReturned,
						ref resumeHandle))
					{
						// A second failure means the list could not be read even with the reported
						// size.
						throw new Win32Exception(Marshal.GetLastWin32Error());
					}

					long current = pBuf.ToInt64();

					for (int serviceIndex = 0; serviceIndex < servicesReturned; serviceIndex++)
					{
						ENUM_SERVICE_STATUS serviceStatus;

						serviceStatus =
							(ENUM_SERVICE_STATUS)Marshal.PtrToStructure(new IntPtr(current),
								typeof(ENUM_SERVICE_STATUS));

						// Entries sit back to back as fixed-size structs, and their strings are
						// stored elsewhere in the same buffer, so each entry is advanced by the
						// managed size of the struct.
						current += Marshal.SizeOf(typeof(ENUM_SERVICE_STATUS));

						// The yield is inside the try, so pBuf stays allocated between yields and
						// is freed only when enumeration ends or the consumer disposes the
						// enumerator.
						yield return GetService(serviceManager, serviceStatus);
					}
				}
				finally
				{
					Marshal.FreeHGlobal(pBuf);
				}
			}
			else
			{
				// Success with a zero-byte buffer means there was nothing to list; a nonzero last
				// error is still thrown.
				int lastErr = Marshal.GetLastWin32Error();
				if (lastErr != 0)
					throw new Win32Exception(lastErr);
			}
		}

		/// <summary>
		/// The first attempt uses a buffer the size of the bare struct, which is normally too small
		/// because the native call stores the strings after the struct; the second attempt uses the
		/// exact size it reports.
		/// </summary>
		internal QUERY_SERVICE_CONFIG GetConfig(Service service)
		{
			int bytesNeeded;
			int initialBufferSize = Marshal.SizeOf(default(QUERY_SERVICE_CONFIG));

			IntPtr buffPtr = Marshal.AllocHGlobal(initialBufferSize);

			try
			{
				if (service.FailedToOpen)
				{
					// Thrown inside the try so the catch below traces it like any other failure.
					throw service.Exception;
				}

				IntPtr hService = service.Handle;

				// actually fetch the data.
				// first check if failed, if not probably the buffer is too small
				if (!QueryServiceConfig(hService, buffPtr, initialBufferSize, out bytesNeeded))
				{
					// The finally below frees buffPtr, which by then points at the new buffer, so
					// each allocation is freed once.
					Marshal.FreeHGlobal(buffPtr);
					buffPtr = Marshal.AllocHGlobal(bytesNeeded);

					// second attempt, using proper buffer size. no third attempt. 
					if (!QueryServiceConfig(hService, buffPtr, bytesNeeded, out bytesNeeded))
					{
						throw Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
					}
				}

				// pointer to structure and returning. 
				return (QUERY_SERVICE_CONFIG)Marshal.PtrToStructure(buffPtr, typeof(QUERY_SERVICE_CONFIG));
			}
			catch (Exception ex)
			{
				// Failures are traced as warnings and then passed on to the caller.
				TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
				throw ex;
			}
			finally
			{
				// Runs after PtrToStructure has copied the strings into managed memory, so the
				// returned struct does not depend on the freed buffer.
				Marshal.FreeHGlobal(buffPtr);
			}
		}

		/// <summary>
		/// Exercises the helper on one computer; First() throws InvalidOperationException if no
		/// Win32 service is listed.
		/// </summary>
		public void Test(string compName)
		{
			List<Service> services = GetServices(compName).ToList();

			int failed = services.Count(x => x.FailedToOpen);

			QUERY_SERVICE_CONFIG config = GetConfig(services.First());
		}

		#region Win32 API implementation

		/// <summary>
		/// Opens the SCM on a specific computer
		/// </summary>
		/// <param name="machineName">Computer to open SCM on</param>
		/// <param name="databaseName">Name of the SCM database</param>
		/// <param name="access">Access requested</param>
		/// <returns>Handle of SCM</returns>
		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr OpenSCManager(string machineName, string databaseName, ScDesiredAccess access);

		/// <summary>
		/// Closes open service handle
		/// </summary>
		/// <param name="serviceHandle">Valid service handle</param>
		/// <returns></returns>
		[DllImport("advapi32.dll")]
		private static extern bool CloseServiceHandle(IntPtr serviceHandle);

		/// <summary>
		/// Opens a service
		/// </summary>
		/// <param name="managerHandle">Valid service manager handle</param>
		/// <param name="lpServiceName">Name of the service to open</param>
		/// <param name="access">Access desired</param>
		/// <returns></returns>
		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern IntPtr OpenService(IntPtr managerHandle, string lpServiceName,
												 ScDesiredAccess access);

		/// <summary>
		/// Fills the buffer with the config struct followed by its strings; if cbBufSize is too
		/// small it fails and sets bytesNeeded.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool QueryServiceConfig(IntPtr hService, IntPtr intPtrQueryConfig,
													  int cbBufSize, out int bytesNeeded);

		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern bool EnumServicesStatus(IntPtr hSCManager,
													  SERVICE_TYPES dwServiceType, SERVICE_STATES dwServiceState,
													  IntPtr lpServices,
													  int cbBufSize, ref int pcbBytesNeeded,
													  ref int lpServicesReturned,
													  ref int lpResumeHandle);

		#endregion

		/// <summary>
		/// Fields follow the native layout in order, since PtrToStructure maps them sequentially.
		/// </summary>
		public struct QUERY_SERVICE_CONFIG
		{
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dwServiceType;
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dwStartType;
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dwErrorControl;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpBinaryPathName;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpLoadOrderPath;
			[MarshalAs(UnmanagedType.U4)]
			public UInt32 dwTagID;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpDependencies;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpServiceStartName;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpDisplayName;
		}

		/// <summary>
		/// ServiceStatus is not read, but it makes Marshal.SizeOf match each native entry, and
		/// GetServices steps through the buffer by that size.
		/// </summary>
		public struct ENUM_SERVICE_STATUS
		{

			[MarshalAs(UnmanagedType.LPTStr)]
			public string ServiceName;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string DisplayName;
			[MarshalAs(UnmanagedType.Struct)]
			private SERVICE_STATUS ServiceStatus;

		}

		private struct SERVICE_STATUS
		{
			public SERVICE_TYPES dwServiceType;
			public int dwCurrentState;
			public int dwControlsAccepted;
			public int dwWin32ExitCode;
			public int dwServiceSpecificExitCode;
			public int dwCheckPoint;
			public int dwWaitHint;
		}

		/// <summary>
		/// Manager rights and service rights share this enum; SERVICE_QUERY_CONFIG reuses 0x0001
		/// because it applies to service handles, not the manager handle.
		/// </summary>
		private enum ScDesiredAccess
		{
			SC_MANAGER_CONNECT = 0x0001,
			SC_MANAGER_CREATE_SERVICE = 0x0002,
			SC_MANAGER_ENUMERATE_SERVICE = 0x0004,
			SC_MANAGER_LOCK = 0x0008,
			SC_MANAGER_QUERY_LOCK_STATUS = 0x0010,
			SC_MANAGER_MODIFY_BOOT_CONFIG = 0x0020,
			SERVICE_QUERY_CONFIG = 0x0001
		}

		private enum SERVICE_STATES
		{
			SERVICE_ACTIVE = 0x00000001,
			SERVICE_INACTIVE = 0x00000002,
			/// <summary>
			/// SERVICE_ACTIVE | SERVICE_INACTIVE = 0x1 | 0x2 = 0x3.
			/// </summary>
			SERVICE_STATE_ALL = 0x00000003
		}

		private enum SERVICE_TYPES
		{
			SERVICE_DRIVER = 0x00000008,
			SERVICE_FILESYSTEM_DRIVER = 0x00000002,
			SERVICE_KERNEL_DRIVER = 0x00000001,
			/// <summary>
			/// SERVICE_WIN32_OWN_PROCESS | SERVICE_WIN32_SHARE_PROCESS = 0x10 | 0x20 = 0x30, so
			/// drivers are left out of the enumeration.
			/// </summary>
			SERVICE_WIN32 = 0x00000030,
			SERVICE_WIN32_OWN_PROCESS = 0x00000010,
			SERVICE_WIN32_SHARE_PROCESS = 0x00000020
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Errors while closing handles are traced instead of thrown.
		/// </summary>
		public void Dispose()
		{
			try
			{
				// close open handles
				if (serviceManager != IntPtr.Zero)
				{
					CloseServiceHandle(serviceManager);
				}
				openedServices.ForEach(x => CloseServiceHandle(x));
			}
			catch (Exception ex)
			{
				TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
			}
		}

		#endregion
	}
}
