/*
 * Asks the file system driver behind a path whether that path belongs to it, through one
 * DeviceIoControl round trip. isDalvaraPath opens the file or directory with no read or write
 * access and sends a one-field request struct. It reads back a fixed-size response and, when the
 * response's Response field holds the expected marker, pulls a version out of the BuildInfo text
 * with the regex. The unmanaged buffers and the handle are released in finally on every path.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.CodeDom;
using System.ComponentModel;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Serilog;

namespace ValroRel
{
	public class DalvaraIoctlDriver
	{
		[DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto, EntryPoint = "CreateFile")]
		private static extern SafeFileHandle CreateFile(string fileName,
			[MarshalAs(UnmanagedType.U4)] FileAccess fileAccess,
			[MarshalAs(UnmanagedType.U4)] FileShare fileShare,
			IntPtr securityAttributes,
			[MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
			[MarshalAs(UnmanagedType.U4)] UInt32 flagsAndAttributes,
			IntPtr template);

		[DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool DeviceIoControl(
			IntPtr hDevice,
			uint dwIoControlCode,
			IntPtr lpInBuffer,
			uint nInBufferSize,
			IntPtr lpOutBuffer,
			uint nOutBufferSize,
			out uint lpBytesReturned,
			IntPtr lpOverlapped);

		[DllImport("kernel32.dll")]
		static extern uint GetLastError();

		private struct HS_METADATA_IOCTL_CHECK_RESP {
			public uint Response;
			public uint ProtoVersion;
			
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=(512 * 4) - sizeof(uint) - sizeof(uint))]
			public string BuildInfo;
		};

		private struct HS_METADATA_IOCTL_REQ_CHECK
		{
			public uint Request;
		};

		enum IOCTL_CODES: uint
		{
			CHECK_IS_DALVARA = 0,
			GET_TAGS = 1,
			GET_LABELS = 2,
		}

		static UInt32 CTL_CODE(UInt32 deviceType, UInt32 function, UInt32 method, UInt32 access)
		{
			// Packs an I/O control code: device type from bit 16 up, access in bits 14 and 15,
			// function from bit 2 up, method in the low two bits, with 0x2000 always set. For
			// CTL_CODE(0x9, 209, 0, 0): 0x90000 | 0x2000 | (209 << 2 = 0x344) gives 0x92344.
			return ((deviceType << 16) | (access << 14) | 0x2000 | (function << 2) | method);
		}

		/// <summary>
		/// Captures the text between the word version and a trailing debug or release, ignoring
		/// case; "Version 1.2.3 release" yields ver = 1.2.3.
		/// </summary>
		Regex regex = new Regex("(version)\\s+(?<ver>.*)\\s+(debug|release)", RegexOptions.IgnoreCase);

		public bool isDalvaraPath(string path, out string version)
		{
			SafeFileHandle handle = null;
			version = null;

			int DATA_SIZE = 2056;
			UInt32 bytesReturned;
			UInt32 ioctlCode = CTL_CODE(0x9 /* FILE_DEVICE_FILE_SYSTEM */, 209, 0, 0);

			HS_METADATA_IOCTL_REQ_CHECK request = new HS_METADATA_IOCTL_REQ_CHECK()
			{
				Request = (uint)IOCTL_CODES.CHECK_IS_DALVARA
			};

			IntPtr ptrRequest = IntPtr.Zero;
			IntPtr ptrResponse = IntPtr.Zero;
			try
			{
				UInt32 flags = 128;
				// File.GetAttributes throws for a missing path before any handle exists, which is
				// why finally uses null-conditional calls on handle.
				if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory) {
					// OPEN for directories only
					flags = 0x02000000;
				}
				handle = CreateFile(path, (FileAccess)0, FileShare.Read | FileShare.Write | FileShare.Delete, IntPtr.Zero, FileMode.Open,
					flags, IntPtr.Zero);

				// A failed open becomes a Win32Exception carrying the last error code; the shell
				// handlers catch it and hide their menu or sheet.
				if (handle.IsClosed || handle.IsInvalid)
					throw new Win32Exception(Marshal.GetLastWin32Error());

				int nBytes = Marshal.SizeOf(request);
				ptrRequest = Marshal.AllocHGlobal(nBytes);
				Marshal.StructureToPtr(request, ptrRequest, false);

				ptrResponse = Marshal.AllocHGlobal(DATA_SIZE);

				if (!DeviceIoControl(handle.DangerousGetHandle(), ioctlCode, ptrRequest, (uint)nBytes, ptrResponse, (uint)DATA_SIZE, out bytesReturned, IntPtr.Zero))
					throw new Win32Exception(Marshal.GetLastWin32Error());

				HS_METADATA_IOCTL_CHECK_RESP response = (HS_METADATA_IOCTL_CHECK_RESP)Marshal.PtrToStructure(ptrResponse, typeof(HS_METADATA_IOCTL_CHECK_RESP));
				// version is set only when the marker matches and otherwise stays null, while the
				// method still returns true because the control call itself succeeded. Without a
				// regex match, the whole BuildInfo text is kept.
				if (response.Response == 0x48534D44)
				{
					version = response.BuildInfo;
					var match = regex.Match(version); // Look for version string
					if (match.Success)
					{
						version = match.Groups["ver"].Value;
					}
				}

				return true;
			} finally
			{
				Marshal.FreeHGlobal(ptrRequest);
				Marshal.FreeHGlobal(ptrResponse);
				handle?.Close();
				handle?.Dispose();
			}
        }
    }
}
