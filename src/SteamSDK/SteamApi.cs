/*
 * Declares the P/Invoke entry points of the native SteamApi64 library, all using the cdecl
 * convention, which SteamApiManager calls. The native side owns returned name pointers and avatar
 * buffers. SteamApiManager reads the name pointers as ANSI strings and hands avatar buffers back
 * through FreeData after copying them.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using BuildAdapter;

namespace SteamSDK
{
	public class SteamApi
    {
			// The name of your native library (without extension)
        private const string NativeLibraryName = "SteamApi64";

        // Import the C++ functions from the DLL
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int SteamApi_Init();

        /// <summary>
        /// Counterpart of SteamApi_Init; SteamApiManager calls it from OnShutDown.
        /// </summary>
        [DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SteamApi_Shutdown();
		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool BLoggedOn();
		
		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr GetPersonalName();

		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr GetUserNickname();
		
		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool BIsAppInstalled(int appId);
		
		/// <summary>
		/// As SteamApiManager reads it, a nonzero result means image points to width*height*4 bytes
		/// of RGBA data that must be released with FreeData. enumSize defaults to 1, and the
		/// manager never passes it.
		/// </summary>
		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int GetFriendAvatar(out IntPtr image, out int width, out int height, int enumSize = 1);
		
		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void FreeData(IntPtr image);
		
		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void ActivateGameOverlayToStore(int appId);
		
		/// <summary>
		/// Pumps pending native callbacks; messages reach the delegate registered through
		/// RegisterUnityCallback.
		/// </summary>
		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool RunSteamCallbacks();
		
		/// <summary>
		/// The delegate is turned into a native function pointer, so the caller must keep the
		/// delegate object alive for as long as the library may call it.
		/// </summary>
		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool RegisterUnityCallback(SteamCallback callback);
		
		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
		public static extern long GetEarliestPurchaseUnixTime(int appId);
		
		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
		public static extern bool BIsSteamRunning();

		/// <summary>
		/// Writes a line to the Steam library's log.
		/// </summary>
		[DllImport(NativeLibraryName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void PrintLog(string msg);
		
		 /// <summary>
		 /// Receives a message string from the native side, marshalled from a native char pointer.
		 /// </summary>
		 public delegate void SteamCallback(string message);
    }
}
