/*
 * Wraps the sharphmd native library with DllImport declarations plus instance methods that forward
 * to them. Open starts the native reader and audio, and HMDStatus must then be polled to set
 * isOpened. Until that succeeds, most getters return sentinel values and setters do nothing.
 * Camera textures reach native code as pointers registered with SetUpdateImagePtr, and UpdateImage
 * has Unity run the native copy on its render thread. Close shuts audio and the reader and clears
 * both flags so Open can run again.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using System;
using System.Threading;

namespace xrostellalink
{
    public class XrostellalinkVR1
	{

		#region enum/struct 定義
		/// <summary>
		/// UpgradeStart passes these values to the native upgrade call as an int; None is -1.
		/// </summary>
		public enum UpdateType
		{
			None = -1,
			HMDUpdate = 0,
			CtrlUpdate = 1,
			Reset = 2,
		};

		/// <summary>
		/// Each string equals its own member name, which also matches the sShmVersions field of the
		/// same name.
		/// </summary>
		public static class VersionKey
		{
			public static string ver_mcu = "ver_mcu";
			public static string ver_rgb = "ver_rgb";
			public static string ver_ste = "ver_ste";
			public static string ver_fpga1 = "ver_fpga1";
			public static string ver_fpga2 = "ver_fpga2";
			public static string ver_dpcont = "ver_dpcont";
			public static string ver_codecf = "ver_codecf";
			public static string ver_codecr = "ver_codecr";
			public static string ver_usbmux = "ver_usbmux";
			public static string ver_rf = "ver_rf";
			public static string ver_lct = "ver_lct";
			public static string ver_rct = "ver_rct";
		}

		/// <summary>
		/// Returned by value from the native version call. Nine ints are followed by three inline
		/// arrays of 3 ints each, so this layout must match the native struct exactly.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct sShmVersions
		{
			public int ver_mcu;
			public int ver_rgb;
			public int ver_ste;
			public int ver_fpga1;
			public int ver_fpga2;
			public int ver_dpcont;
			public int ver_codecf;
			public int ver_codecr;
			public int ver_usbmux;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public int[] ver_rf;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public int[] ver_lct;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			public int[] ver_rct;
		}

		/// <summary>
		/// Pack = 1 removes padding. The 1-byte prox, two Vector3 of three floats at 12 bytes each,
		/// and three button bytes add up to 28, the buffer size GetHMDData allocates.
		/// </summary>
		[Serializable]
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct HMDData
		{
			public byte prox;
			[MarshalAs(UnmanagedType.Struct)]
			public Vector3 accel;
			[MarshalAs(UnmanagedType.Struct)]
			public Vector3 gyro;
			public byte ButtonVolUp;
			public byte ButtonVolDown;
			public byte ButtonPassThrough;
		}

		#endregion

		#region NativeDll

		/// <summary>
		/// Returns a native function pointer, which UpdateImage hands to GL.IssuePluginEvent
		/// instead of doing the copy itself.
		/// </summary>
		[DllImport("sharphmd", CharSet = CharSet.Ansi)] static extern System.IntPtr shSHMCamImageForUnityNativeGLCall(System.IntPtr pTexPtr_Left, System.IntPtr pTexPtr_Right, System.IntPtr pTexPtr_RGB);
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shSHMReaderOpen();
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shSHMReaderClose();
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern void shSHMGetImuData28byte(System.IntPtr pRefData);		
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shSHMGetHMDRunStatus();
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shSHMCheckHMDStatus(float deltatime);
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shSHMGetHMDRunMode();

		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shAudioOpen();
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern void shAudioSetMute(int mute);
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shAudioGetMute();
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern void shAudioSetVolume(float vol);
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern float shAudioGetVolume();
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shAudioClose();

		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern void shLuminanceSetVolume(int vol);
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shLuminanceGetVolume();

		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern sShmVersions shHmdGetVersion();

		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shGetTrackingQLevel();

		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern void shUserHeightSetVolume(int vol);
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shUserHeightGetVolume();

		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shTempLimitationGetVolume();

		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern void shSetChapPlayAreaSize(int playAreaSize_cm);
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shGetChapPlayAreaSize();
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern void shSetChapNumPolygon(int numPolygon);
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shGetChapNumPolygon();

		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern void shSetAudioPreview(bool enable);
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern bool shGetAudioPreview();

		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern void shTCSystemRequest(int req);
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shTCSystemResult();
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shTCGetControllerState(int req);
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern int shGetUpgradeNotification();

		[DllImport("sharphmd")] static extern int shSetUpgradeMode(int select);
		[DllImport("sharphmd")] static extern int shGetUpgradeProgress();

		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern bool shGetReconnectCableRequest();
		[DllImport("sharphmd", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)] static extern bool shSetHmdDetachRequest(bool value);


		#endregion

		/// <summary>
		/// Set only by HMDStatus when the native check returns 1, and cleared by Close; it gates
		/// most wrappers below.
		/// </summary>
		bool isOpened = false;
        /// <summary>
        /// Becomes true once both the reader and audio open; it blocks a second Open until Close.
        /// </summary>
        bool isMemoryOpened = false;

		/// <summary>
		/// Zero means not registered; UpdateImage skips the copy until all three pointers are set.
		/// </summary>
		IntPtr CameraTexLeftPtr = System.IntPtr.Zero;
		IntPtr CameraTexRightPtr = System.IntPtr.Zero;
		IntPtr CameraTexRGBPtr = System.IntPtr.Zero;

		public XrostellalinkVR1()
		{
			isOpened = false;
		}

		// デバイスとアプリケーションでやり取りする共有メモリを開く
		public bool Open()
        {
            // If the memory is already open, this returns false without touching native state.
            if (isMemoryOpened) return false;

			if ( shSHMReaderOpen() != 0 )
			{
				// If the reader opens but audio does not, the flag stays false, so a later Open
				// calls the reader open again. The pointers are reset so UpdateImage waits for a
				// fresh SetUpdateImagePtr.
				if( shAudioOpen() != 0 ) isMemoryOpened = true;
				CameraTexLeftPtr = System.IntPtr.Zero;
				CameraTexRightPtr = System.IntPtr.Zero;
				CameraTexRGBPtr = System.IntPtr.Zero;

			}

			// The result is isOpened, which only HMDStatus sets, so on a fresh instance it is
			// false whatever the native calls returned.
			return isOpened;
		}

		// デバイスとアプリケーションでやり取りする共有メモリを閉じる
		public bool Close()
        {
			// Does nothing and returns false unless the last HMDStatus call returned 1 or the shared
			// memory is open.
			if (isOpened == false && isMemoryOpened == false)
			{
				return false;
			}

			// Audio closes before the reader, the reverse of Open, and both flags clear so the
			// next Open starts fresh.
			shAudioClose();
			shSHMReaderClose();
            isMemoryOpened = false;
            isOpened = false;

			return true;
		}

		/// <summary>
		/// Accepts the pointers without checking them; any zero pointer keeps UpdateImage from
		/// issuing the copy.
		/// </summary>
		public void SetUpdateImagePtr(IntPtr camtex_leftPtr, IntPtr camtex_rightPtr, IntPtr camtex_rgbPtr)
		{
			CameraTexLeftPtr = camtex_leftPtr;
			CameraTexRightPtr = camtex_rightPtr;
			CameraTexRGBPtr = camtex_rgbPtr;
		}

		// カメラテクスチャを共有メモリから更新する、ポインタが有効である必要がある
		public void UpdateImage()
		{
			if (isOpened == false)
			{
				return;
			}

			if (CameraTexLeftPtr == System.IntPtr.Zero || CameraTexRightPtr == System.IntPtr.Zero)
			{
				return;
			}

			if (CameraTexRGBPtr == System.IntPtr.Zero)
			{
				return;
			}

			// Unity runs the returned callback on its render thread with event id 1, so the copy
			// is queued rather than done inside this call.
			GL.IssuePluginEvent(shSHMCamImageForUnityNativeGLCall(CameraTexLeftPtr, CameraTexRightPtr, CameraTexRGBPtr), 1);
		}

		// ＨＭＤの描画に必要な情報を返す
		public HMDData GetHMDData()
		{
			// Not gated by isOpened. The buffer is pinned so the GC cannot move it while native
			// code writes its 28 bytes, and finally frees the handle even if the call or the
			// marshaling throws.
			GCHandle gch = GCHandle.Alloc(new byte[28], GCHandleType.Pinned);
			try
			{
				IntPtr pt = gch.AddrOfPinnedObject();
				shSHMGetImuData28byte(pt);
				// PtrToStructure copies the bytes into a new HMDData, so the buffer can be freed
				// right after.
				return (HMDData)Marshal.PtrToStructure(pt, typeof(HMDData));
			}
			finally
			{
				gch.Free();
			}
		}

		// デバイスチェックが通ったら、true
		public bool IsOpend()
		{
			return isOpened;
		}

		public int GetHMDRunStatus()
		{
			return shSHMGetHMDRunStatus();
		}

		public int GetHMDRunMode()
		{
			return shSHMGetHMDRunMode();
		}

		// ドライバDLLが、デバイスチェックを行う
		public int HMDStatus(float deltatime)
		{
			// Only an exact 1 marks the device open. A result of 0, 2 or any negative value clears
			// isOpened, and every gated wrapper then returns its sentinel.
			int bret = shSHMCheckHMDStatus(deltatime);
			if (bret == 1) isOpened = true;
			else isOpened = false;

			return bret;
		}

		/// <summary>
		/// These sizes are fixed and returned without a native call or an isOpened check: 640x480
		/// here and 1632x1224 for the RGB pair below.
		/// </summary>
		public int ImageSizeW()
		{
			return 640;
		}

		public int ImageSizeH()
		{
			return 480;
		}

		public int ImageSizeW_RGB()
		{
			return 1632;
		}

		public int ImageSizeH_RGB()
		{
			return 1224;
		}

		public void AudioSetMute(int mute)
		{
			if (isOpened == false) return;

			shAudioSetMute(mute);
		}

		public int AudioGetMute()
		{
			// When the device is not open, this returns 0, the preview getter returns false and
			// the other int and float getters return -1, so callers must know which sentinel each
			// one uses.
			if (isOpened == false) return 0;

			return shAudioGetMute();
		}

		public void AudioSetVolume(float vol)
		{
			if (isOpened == false) return;

			shAudioSetVolume(vol);
		}

		public float AudioGetVolume()
		{
			if (isOpened == false) return -1;

			return shAudioGetVolume();
		}

		public void LuminanceSetVolume(int vol)
		{
			if (isOpened == false) return;

			shLuminanceSetVolume(vol);
		}

		public int LuminanceGetVolume()
		{
			if (isOpened == false) return -1;

			return shLuminanceGetVolume();
		}

		public sShmVersions HmdGetVersion()
		{
			// The arrays are allocated so callers can index ver_rf, ver_lct and ver_rct even when
			// the device is not open; all versions then read 0.
			if (isOpened == false) return new sShmVersions() { ver_rf = new int[3], ver_lct = new int[3], ver_rct = new int[3] };

			return shHmdGetVersion();
		}

		public int GetTrackingQualityLevel()
		{
			if (isOpened == false) return -1;

			return shGetTrackingQLevel();
		}

		public void UserHeightSetVolume(int vol)
		{
			if (isOpened == false) return;

			shUserHeightSetVolume(vol);
		}

		public int UserHeightGetVolume()
		{
			if (isOpened == false) return -1;

			return shUserHeightGetVolume();
		}

		public int TempLimitationGetVolume()
		{
			if (isOpened == false) return -1;

			return shTempLimitationGetVolume();
		}

		public void Chaperon_SetPlayAreaSize(int playAreaSize_cm)
		{
			if (isOpened == false) return;

			shSetChapPlayAreaSize(playAreaSize_cm);
		}

		public int Chaperon_GetPlayAreaSize()
		{
			if (isOpened == false) return -1;

			return shGetChapPlayAreaSize();
		}
		public void Chaperone_SetNumPolygon(int numPolygon)
		{
			if (isOpened == false) return;

			shSetChapNumPolygon(numPolygon);
		}
		public int Chaperone_GetNumPolygon()
		{
			if (isOpened == false) return -1;

			return shGetChapNumPolygon();
		}
		public void Audio_SetEnablePreview(bool enable)
		{
			if (isOpened == false) return;

			shSetAudioPreview(enable);
		}
		public bool Audio_GetEnablePreview()
		{
			if (isOpened == false) return false;

			return shGetAudioPreview();
		}

		/// <summary>
		/// This method, the upgrade, reconnect and detach wrappers below, and the run status and
		/// mode getters above all skip isOpened and always call into native code.
		/// </summary>
		public int UpgradeNotification()
		{
			return shGetUpgradeNotification();
		}

		public bool UpgradeStart(UpdateType type)
		{
			// Returns true when native code returns nonzero; None is passed through as -1.
			return shSetUpgradeMode((int)type) != 0;
		}

		public int UpgradeGetProgress()
		{
			return shGetUpgradeProgress();
		}

		public bool GetReconnectCableRequest()
		{
			return shGetReconnectCableRequest();
		}

		public bool SetHmdDetachRequest(bool value)
		{
			return shSetHmdDetachRequest(value);
		}

		public int TCRequest(int req_value, int timeout = 100)
		{
			// With the default of 100, the loop polls while the result is 0 and runs for tt from
			// 100 down to 0. That is at most 101 sleeps of 10 ms, about 1 s, blocking the calling
			// thread.
			int tt = timeout;
			if (isOpened == false) return -1;

			shTCSystemRequest(req_value);
			while ((shTCSystemResult() == 0) && (tt >= 0))
			{
				tt--;
				Thread.Sleep(10);
			}

			// The result is read again after the loop, so on a timeout this returns whatever the
			// native result is then, possibly 0.
			return shTCSystemResult();
		}

		public int TCGetControllerState(int req)
		{
			// Unlike TCRequest, this reads the state directly without waiting.
			if (isOpened == false) return -1;

			return shTCGetControllerState(req);
		}
	}
}
