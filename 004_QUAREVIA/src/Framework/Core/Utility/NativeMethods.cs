using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text;
using System.Security.Permissions;
using QUAREVIA.Framework.Core.Utility.SafeHandles;

namespace QUAREVIA.Framework.Core.Utility
{
	#region NativeMethods class

	/// <summary>
	/// Tells a host that resources can leak if a thread is aborted during one of these calls.
	/// </summary>
	[HostProtection(SecurityAction.LinkDemand, MayLeakOnAbort = true)]
	internal static class NativeMethods
	{
		/// <summary>
		/// Win32 system error codes as returned by GetLastError. Only calls declared with
		/// SetLastError = true make the code available through Marshal.GetLastWin32Error.
		/// </summary>
		public const int ERROR_ACCESS_DENIED = 5;
		public const int ERROR_ALREADY_EXISTS = 183;
		public const int ERROR_BAD_EXE_FORMAT = 193;
		public const int ERROR_BROKEN_PIPE = 109;
		public const int ERROR_BUSY = 170;
		public const int ERROR_CANCELLED = 1223;
		public const int ERROR_CLASS_ALREADY_EXISTS = 1410;
		public const int ERROR_COUNTER_TIMEOUT = 1121;
		public const int ERROR_DDE_FAIL = 1156;
		public const int ERROR_DLL_NOT_FOUND = 1157;
		public const int ERROR_EVENTLOG_FILE_CHANGED = 1503;
		public const int ERROR_FILE_EXISTS = 80;
		public const int ERROR_FILE_NOT_FOUND = 2;
		public const int ERROR_FILENAME_EXCED_RANGE = 206;
		public const int ERROR_HANDLE_EOF = 38;
		public const int ERROR_INSUFFICIENT_BUFFER = 122;
		public const int ERROR_INVALID_HANDLE = 6;
		public const int ERROR_INVALID_NAME = 123;
		public const int ERROR_INVALID_PARAMETER = 87;
		public const int ERROR_IO_INCOMPLETE = 996;
		public const int ERROR_IO_PENDING = 997;
		public const int ERROR_LOCK_FAILED = 167;
		public const int ERROR_MORE_DATA = 234;
		public const int ERROR_NO_ASSOCIATION = 1155;
		public const int ERROR_NO_DATA = 232;
		public const int ERROR_NONE_MAPPED = 1332;
		public const int ERROR_NOT_ENOUGH_MEMORY = 0x00000008;
		public const int ERROR_NOT_READY = 21;
		public const int ERROR_OPERATION_ABORTED = 995;
		public const int ERROR_PARTIAL_COPY = 299;
		public const int ERROR_PATH_NOT_FOUND = 3;
		public const int ERROR_PROC_NOT_FOUND = 127;
		public const int ERROR_SHARING_VIOLATION = 32;
		public const int ERROR_SUCCESS = 0;
		/// <summary>
		/// Some handle-returning calls signal failure with this value, but OpenProcess and
		/// OpenEventLog return IntPtr.Zero instead.
		/// </summary>
		public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		/// <summary>
		/// Flags combine with bitwise OR. SetErrorMode returns the previous mode, which allows
		/// restoring it.
		/// </summary>
		[Flags]
		public enum SetErrorModes : uint
		{
			// The standard behavior
			SYSTEM_DEFAULT = 0,
			// Handles the critical errors that are not handled when 
			// the calling process runs in the background.
			SEM_FAILCRITICALERRORS = 1,
			// Causes the system not to display a message box when it cannot locate a file.
			// The open file-common dialog overrides this value to enable the user to browse the file system.
			SEM_NOOPENFILEERRORBOX = 0x8000,
			// The system automatically fixes memory alignment faults and makes them invisible to the application.
			SEM_NOALIGNMENTFAULTEXCEPT = 4,
			//Disables the Windows Error Reporting dialog box. Notifications are queued for delivery to the parent process.
			SEM_NOGPFAULTERRORBOX = 2,
		}

		/// <summary>
		/// The SetErrorMode function controls whether the system will handle the 
		/// specified types of serious errors, or whether the process will handle them.
		/// </summary>
		/// <param name="mode"></param>
		/// <returns>uint</returns>
		[DllImport("kernel32.dll")]
		public static extern SetErrorModes SetErrorMode(SetErrorModes mode);

		/// <summary>
		/// Required in the creation flags whenever lpEnvironment points to a Unicode block;
		/// otherwise the block is read as ANSI.
		/// </summary>
		public const int CREATE_UNICODE_ENVIRONMENT = 0x00000400;
		
		#region Console and current process

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int GetConsoleOutputCP();
		/// <summary>
		/// Returns a pseudo-handle that means "this process" only inside it and needs no closing.
		/// It can serve as source or target process for DuplicateHandle.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern IntPtr GetCurrentProcess();
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern int GetCurrentProcessId();
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int GetConsoleCP();

		#endregion

		/// <summary>
		/// STARTF_USESTDHANDLES makes the child use the three std handles in STARTUPINFO. Those
		/// handles must be inheritable and bInheritHandles true. STARTF_USESHOWWINDOW makes
		/// wShowWindow, such as SW_HIDE, take effect.
		/// </summary>
		public const int STARTF_USESTDHANDLES = 0x00000100;
		public const int STARTF_USESHOWWINDOW = 0x00000001;
		public const int SW_HIDE = 0x00000000;
		/// <summary>
		/// A console child started with this flag gets no console window.
		/// </summary>
		public const int CREATE_NO_WINDOW = 0x08000000;
		/// <summary>
		/// DUPLICATE_CLOSE_SOURCE closes the source handle even if duplication fails.
		/// DUPLICATE_SAME_ACCESS ignores dwDesiredAccess.
		/// </summary>
		public const int DUPLICATE_CLOSE_SOURCE = 1;
		public const int DUPLICATE_SAME_ACCESS = 2;

		/// <summary>
		/// A class, so it is passed as a pointer. Being blittable, it is pinned, and the fields
		/// CreateProcess writes are visible after the call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class PROCESS_INFORMATION
		{
			/// <summary>
			/// After a successful CreateProcess, both handles belong to the caller and must be
			/// closed.
			/// </summary>
			public IntPtr hProcess;
			public IntPtr hThread;
			public int dwProcessId;
			public int dwThreadId;

			public PROCESS_INFORMATION()
			{
				hProcess = IntPtr.Zero;
				hThread = IntPtr.Zero;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public class SECURITY_ATTRIBUTES
		{
			public int nLength;
			/// <summary>
			/// A zero, non-owned handle means no security descriptor, so default security applies.
			/// </summary>
			public SafeLocalMemHandle lpSecurityDescriptor;
			public bool bInheritHandle;

			public SECURITY_ATTRIBUTES()
			{
				nLength = 12;
				lpSecurityDescriptor = new SafeLocalMemHandle(IntPtr.Zero, false);
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public class STARTUPINFO
		{
			public int cb;
			public IntPtr lpReserved;
			public IntPtr lpDesktop;
			public IntPtr lpTitle;
			public int dwX;
			public int dwY;
			public int dwXSize;
			public int dwYSize;
			public int dwXCountChars;
			public int dwYCountChars;
			public int dwFillAttribute;
			public int dwFlags;
			public short wShowWindow;
			public short cbReserved2;
			public IntPtr lpReserved2;
			/// <summary>
			/// Start as non-owning zero handles so the structure marshals even when no redirection
			/// is used.
			/// </summary>
			public Microsoft.Win32.SafeHandles.SafeFileHandle hStdInput;
			public Microsoft.Win32.SafeHandles.SafeFileHandle hStdOutput;
			public Microsoft.Win32.SafeHandles.SafeFileHandle hStdError;

			public STARTUPINFO()
			{
				lpReserved = IntPtr.Zero;
				lpDesktop = IntPtr.Zero;
				lpTitle = IntPtr.Zero;
				lpReserved2 = IntPtr.Zero;
				hStdInput = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, false);
				hStdOutput = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, false);
				hStdError = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, false);
				// cb must equal the marshaled size of this layout before the call.
				cb = Marshal.SizeOf(this);
			}

			/// <summary>
			/// Zero and -1 handles count as invalid and are skipped. Each closed field is set to
			/// null, so a second call does nothing for it.
			/// </summary>
			public void Dispose()
			{
				// close the handles created for child process
				if (hStdInput != null && !hStdInput.IsInvalid)
				{
					hStdInput.Close();
					hStdInput = null;
				}
				if (hStdOutput != null && !hStdOutput.IsInvalid)
				{
					hStdOutput.Close();
					hStdOutput = null;
				}
				if (hStdError != null && !hStdError.IsInvalid)
				{
					hStdError.Close();
					hStdError = null;
				}
			}
		}

		#region Processes and pipes

		/// <summary>
		/// lpCommandLine is a StringBuilder because the wide version may modify that buffer in
		/// place. Returns false on failure, with the code available through
		/// Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool CreateProcess(
			[MarshalAs(UnmanagedType.LPTStr)] string lpApplicationName, 
			StringBuilder lpCommandLine,
			SECURITY_ATTRIBUTES lpProcessAttributes,
			SECURITY_ATTRIBUTES lpThreadAttributes,
			bool bInheritHandles,
			int dwCreationFlags,
			IntPtr lpEnvironment,
			[MarshalAs(UnmanagedType.LPTStr)] string lpCurrentDirectory,
			STARTUPINFO lpStartupInfo, 
			PROCESS_INFORMATION lpProcessInformation);

		/// <summary>
		/// While the process runs, exitCode is STILL_ACTIVE (259). A process that exits with 259
		/// cannot be told apart from a running one.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool GetExitCodeProcess(SafeProcessHandle processHandle, out int exitCode);   

		/// <summary>
		/// whichHandle takes -10, -11 or -12 for standard input, output or error.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern IntPtr GetStdHandle(int whichHandle);

		/// <summary>
		/// Fails with a null handle; read the cause through Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern SafeProcessHandle OpenProcess(int access, bool inherit, int processId);

		/// <summary>
		/// The two overloads differ only in the type of the returned handle: SafeFileHandle for
		/// files and pipes, SafeWaitHandle for waitable objects.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern bool DuplicateHandle(HandleRef hSourceProcessHandle, System.Runtime.InteropServices.SafeHandle hSourceHandle, System.Runtime.InteropServices.HandleRef hTargetProcess, out Microsoft.Win32.SafeHandles.SafeFileHandle targetHandle, int dwDesiredAccess, bool bInheritHandle, int dwOptions);

		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		public static extern bool DuplicateHandle(HandleRef hSourceProcessHandle, System.Runtime.InteropServices.SafeHandle hSourceHandle, System.Runtime.InteropServices.HandleRef hTargetProcess, out Microsoft.Win32.SafeHandles.SafeWaitHandle targetHandle, int dwDesiredAccess, bool bInheritHandle, int dwOptions);

		/// <summary>
		/// The CreateProcessWithLogonW function creates a new process and its primary thread. 
		/// The new process runs in the security context of the specified user credentials.
		/// </summary>
		/// <returns>If the function succeeds, the return value is nonzero.
		/// If the function fails, the return value is zero. </returns>
		[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
		internal static extern bool CreateProcessWithLogonW(
			string userName,
			string domain,
			IntPtr password,
			 LogonFlags logonFlags,
			[MarshalAs(UnmanagedType.LPTStr)] string appName,  //This parameter can be NULL.
			StringBuilder cmdLine,
			int creationFlags,
			IntPtr environmentBlock,
			[MarshalAs(UnmanagedType.LPTStr)] string lpCurrentDirectory,
			 STARTUPINFO lpStartupInfo,
			 PROCESS_INFORMATION lpProcessInformation);
		/// <summary>
		/// Flags for CreateProcessWithLogonW. LOGON_WITH_PROFILE loads the user's profile.
		/// LOGON_NETCREDENTIALS_ONLY uses the credentials for network access only, while the
		/// process runs locally as the caller.
		/// </summary>
		internal enum LogonFlags : int
		{
			LOGON_WITH_PROFILE = 0x00000001,
			LOGON_NETCREDENTIALS_ONLY = 0x00000002
		}

		/// <summary>
		/// nSize 0 selects the system default buffer size. The ends are inheritable only if
		/// lpPipeAttributes.bInheritHandle is true, and both ends must be closed by their owners.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool CreatePipe(
			out Microsoft.Win32.SafeHandles.SafeFileHandle hReadPipe, 
			out Microsoft.Win32.SafeHandles.SafeFileHandle hWritePipe,
			SECURITY_ATTRIBUTES lpPipeAttributes,
			int nSize);
		#endregion

		#region Event log

		/// <summary>
		/// Get the eventlogs-handle
		/// </summary>
		/// <param name="lpUncServerName">Computer on which the EventLog-module is available</param>
		/// <param name="lpSourceName">Name of the Eventlog e.g. "Application"</param>
		/// <returns>handle to the eventlog</returns>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr OpenEventLog(string lpUncServerName, string lpSourceName);

		/// <summary>
		/// The BackupEventLog function saves a backup copy of the specified event log. 
		/// </summary>
		/// <param name="hEventLog"> Handle to the event log. The OpenEventLog function returns this handle.</param>
		/// <param name="backupFile"> Specifies the full path and file name under which the function saves the log.</param>
		/// <returns> bool</returns>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool BackupEventLog(IntPtr hEventLog, string backupFile);

		/// <summary>
		/// CloseEventsLog is a simple wrapper for the API-call
		/// </summary>
		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool CloseEventLog(IntPtr hEventLog);
		#endregion
		
	}

	#endregion //END NativeMethods class
}
