using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;
using System;
using Steams;
using BuildAdapter;

namespace SteamPlugins
{
	/// <summary>
    /// 进程帮助类，操作进程相关的方法
    /// </summary>
    public static class ProcessHelper
	{
		/// <summary>
		/// Snapshot flag that includes every process in the system; with this flag the process id
		/// argument of CreateToolhelp32Snapshot is ignored, so callers pass 0.
		/// </summary>
		private const uint TH32CS_SNAPPROCESS = 0x00000002;

		[System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		public static extern bool Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		public static extern bool Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

		[System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr hObject);

		// 声明 QueryFullProcessImageName 函数
		[System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		private static extern bool QueryFullProcessImageName(IntPtr hProcess, int dwFlags, [System.Runtime.InteropServices.Out] System.Text.StringBuilder lpExeName, ref int lpdwSize);

		// 定义 PROCESSENTRY32 结构
		public struct PROCESSENTRY32
		{
			/// <summary>
			/// Must be set to the marshalled size of this struct before the first Process32First
			/// call, or the walk does not start.
			/// </summary>
			public uint dwSize;
			public uint cntUsage;
			public uint th32ProcessID;
			public IntPtr th32DefaultHeapID;
			public uint th32ModuleID;
			public uint cntThreads;
			public uint th32ParentProcessID;
			public int pcPriClassBase;
			public uint dwFlags;
			/// <summary>
			/// Fixed 260-character inline buffer holding the executable file name, so the fields
			/// keep the native struct's offsets.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szExeFile;
		}

		/// <summary>
		/// Returns the full image path of a process, or null when it cannot be read. A false return
		/// from QueryFullProcessImageName becomes a Win32Exception carrying the last error. Only
		/// error code 0x12B gets one retry, using a buffer of whatever value size holds after the
		/// first call. Any other Win32 error, including one raised by reading process.Handle
		/// itself, ends in null, as does an InvalidOperationException from the Process object.
		/// </summary>
		public static string GetMainModuleFilePath(this System.Diagnostics.Process process)
		{
			// 获取进程的可执行文件路径
			int capacity = 260; // 最大路径长度
			System.Text.StringBuilder exePath = new System.Text.StringBuilder(capacity);
			// size is both the capacity passed in and, on success, the number of characters
			// written.
			int size = capacity;

			try
			{
				// 调用 QueryFullProcessImageName 获取路径
				if (QueryFullProcessImageName(process.Handle, 0, exePath, ref size))
				{
					return exePath.ToString();
				}
				else
				{
					// 如果调用失败，抛出异常
					throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
				}
			}
			
			catch(System.ComponentModel.Win32Exception e)
			{
				Log.Info($"Win32Exception error when get the file path of the process {process.Id} :  erorr code {e.NativeErrorCode}, error message : {e.Message}");
				if (e.NativeErrorCode == 0x0000012B)
				{
					//ERROR_INSUFFICIENT_BUFFER = 122,
					//ERROR_PARTIAL_COPY = 299
					//使用和原来同样大小的缓冲区，再次调用，获取部分路径信息
					exePath = new System.Text.StringBuilder(size);
					// The second attempt's failure is only logged, and the method returns null.
					if (QueryFullProcessImageName(process.Handle, 0, exePath, ref size))
					{
						return exePath.ToString();
					}
					else
					{
						Log.Info($"error: {System.Runtime.InteropServices.Marshal.GetLastWin32Error()}");
						return null;
					}
				}
				return null;
			}
			catch(System.InvalidOperationException e)
			{
				Log.Info($"InvalidOperationException error when get the file path of the process {process.Id} :  error message : {e.Message}");
				// Security ：进程已经退出，路径已不可访问
				return null;
			}
		}

		/// <summary>
		/// 获取特定应用程序的 PID
		/// </summary>
		public static uint GetProcessIdByName(string processName)
		{
			// Returns the id of the first snapshot entry whose executable name equals processName
			// ignoring case, so the name includes the extension, e.g. "steam.exe". 0 means no
			// entry matched.
			IntPtr hSnapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0); // 创建进程快照
			if (hSnapshot == IntPtr.Zero)
			{
				Log.Error("Failed to create process snapshot for " + processName + ".");
				return 0;
			}

			try
			{
				PROCESSENTRY32 procEntry = new PROCESSENTRY32
				{
					dwSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(PROCESSENTRY32))
				};

				if (Process32First(hSnapshot, ref procEntry))
				{
					do
					{
						if (string.Equals(procEntry.szExeFile, processName, StringComparison.OrdinalIgnoreCase))
						{
							return procEntry.th32ProcessID;
						}
					}
					while (Process32Next(hSnapshot, ref procEntry));
				}
			}
			finally
			{
				// This also runs on the early return from inside the loop, so the handle is
				// released on every path once the snapshot exists.
				CloseHandle(hSnapshot); // 关闭快照句柄
			}
			return 0;
		}
		
		/// <summary>
		/// Collects the direct children of parentProcessId, meaning every entry whose recorded
		/// parent id equals it. Grandchildren are not included, and the list is empty when nothing
		/// matches or the snapshot fails. Each added entry is a copy taken at that step of the
		/// walk.
		/// </summary>
		public static List<PROCESSENTRY32> GetChildProcesses(uint parentProcessId)
		{
			List<PROCESSENTRY32> childProcesses = new List<PROCESSENTRY32>();
			IntPtr hSnapshot = CreateToolhelp32Snapshot(TH32CS_SNAPPROCESS, 0);
			if (hSnapshot == IntPtr.Zero)
			{
				// 处理错误
				Log.Error("Failed to create process snapshot.");
				return childProcesses;
			}
			try
			{
				PROCESSENTRY32 procEntry = new PROCESSENTRY32();
				procEntry.dwSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(PROCESSENTRY32));
				if (Process32First(hSnapshot, ref procEntry))
				{
					do
					{
						if (procEntry.th32ParentProcessID == parentProcessId)
						{
							// 该进程是指定进程的子进程
							childProcesses.Add(procEntry);
						}
					}
					while (Process32Next(hSnapshot, ref procEntry));
				}
			}
			finally
			{
				CloseHandle(hSnapshot);
			}
			return childProcesses;
		}
	}
	


	/// <summary>
	/// Steam manager for file mode; it needs no native library and relies on the install path and
	/// library list gathered by the base Init.
	/// </summary>
	public class SteamPluginManager : BaseSteamManager
	{
		public SteamPluginManager()
		{
			Init();
		}

		/// <summary>
		/// Hides the base Init instead of overriding it, and only forwards to it.
		/// </summary>
		public void Init()
		{
			base.Init();
		}

		/// <summary>
		/// When no library holds the manifest, GetManifestFilePath still returns a path under the
		/// main install folder, and that path fails this check too.
		/// </summary>
		public override bool IsAppInstalled(int appId)
		{
			string filePath = GetManifestFilePath(appId);
			return File.Exists(filePath);
		}

		/// <summary>
		/// Any process named steam counts, whatever its path.
		/// </summary>
		public override bool IsSteamRunning()
		{
			// 检查 steam 是否正在运行
			Process[] processes = Process.GetProcessesByName("steam");
			return processes.Length > 0;
		}

		/// <summary>
		/// File mode has no login state, so this is always false.
		/// </summary>
		public override bool IsUserLoggedOn()
		{
			return false;
		}

		/// <summary>
		/// File mode cannot read purchase data, so this is always 0.
		/// </summary>
		public override long GetEarliestPurchaseUnixTime(int appId)
		{
			return 0;
		}

		public override IEnumerator LaunchAppDetail(int appId)
		{
			yield return null;
			Steams.SteamShell.ShellExeW(string.Format("steam://advertise/{0}", appId));
		}
	}
}
