/*
 * Backs the Steam queries with the native SDK wrapper and keeps the signed-in user's details. Init
 * registers the message callback, creates the SteamUser and calls SteamApi_Init. It records
 * success in the static _EverInitialized flag, which gates the install, purchase and store-overlay
 * calls. SteamManager polls CheckLogin, which initialises again, compares BLoggedOn with the
 * stored state and runs UptateUser on a change or a failed init. UptateUser reloads the names when
 * logged in and reports to OnUploadUserView. LoadAvatar copies the native avatar buffer into a
 * texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using BuildAdapter;
using Steams;

namespace SteamSDK
{
    public class SteamApiManager : BaseSteamManager
    {
		/// <summary>
		/// Receives the new login state; SteamManager assigns it before its first CheckLogin.
		/// </summary>
		public delegate void UploadUserView(bool login);
		public UploadUserView OnUploadUserView = null;
        /// <summary>
        /// Static, so it is shared by every instance. Init sets it from the init result, and a
        /// successful CheckLogin sets it true.
        /// </summary>
        private static bool _EverInitialized = false;
        /// <summary>
        /// Held for the whole run, since the native side keeps only a function pointer to it.
        /// </summary>
        private static readonly SteamApi.SteamCallback _SteamCallback = OnSteamMessageReceived;
        private SteamUser _SteamUser = null;
        public SteamUser SteamUser => _SteamUser;
        
        public void RunSteamCallbacks()
        {
            SteamApi.RunSteamCallbacks();
        }
        
        public SteamApiManager()
        {
            Init();
        }
        public void Init()
        {
            base.Init();
            SteamApi.RegisterUnityCallback(_SteamCallback);
            // Created before the init result is known, so IsUserLoggedOn and CheckLogin find a
            // user object even when init fails.
            _SteamUser = new SteamUser();
            int status = SteamApi.SteamApi_Init();
            Log.Info($"Init SteamApi.SteamApi_Init() {status}!");
            // Status 0 is taken as success; any other value leaves the gated calls returning their
            // defaults.
            _EverInitialized = status == 0;
        }
		
        // check login status
        public IEnumerator CheckLogin()
        {
            // Initialises again on every poll. A nonzero status reports logged out each time, so
            // OnUploadUserView fires on every failed poll, not only on changes.
            int status = SteamApi.SteamApi_Init();
            if(status != 0)
            {
				UptateUser(false);
                yield break;
            }
            _EverInitialized = true;
            var loggedin = SteamApi.BLoggedOn();
            Log.Info("CheckLogin " + status + " " + loggedin + " " + _SteamUser.IsLoggedOn);
            // Only a change triggers an update. For example, stored false and BLoggedOn true loads
            // the names and notifies once, and later polls returning true do nothing.
            if (loggedin != _SteamUser.IsLoggedOn)
            {
                UptateUser(loggedin);
            }
            yield break;
        }
		
		// Method to get Steam persona name
		private void LoadSteamUser()
		{
			// A zero pointer reads as null, and the UI then falls back to the nickname or
			// "Unknown".
			IntPtr namePtr = SteamApi.GetPersonalName();
			_SteamUser.PersonalName = Marshal.PtrToStringAnsi(namePtr);
			Log.Info("Steam Personal Name: " + _SteamUser.PersonalName);

			IntPtr namePtr0 = SteamApi.GetUserNickname();
			_SteamUser.NickName = Marshal.PtrToStringAnsi(namePtr0);
			Log.Info("Steam User Nick Name: " + _SteamUser.NickName);
		}
		
		/// <summary>
		/// The stored state is set first, so the callback sees it. Names load only when logged in,
		/// so after a logout the old names stay in SteamUser.
		/// </summary>
		public void UptateUser(bool loggedin)
		{
			_SteamUser.IsLoggedOn = loggedin;
			if (loggedin)
			{
				LoadSteamUser();
			}
			
			OnUploadUserView?.Invoke(_SteamUser.IsLoggedOn);
		}
		
		public IEnumerator LoadAvatar(RawImage avatarImage)
		{
			IntPtr imagePtr;
			int width, height;
			int result = SteamApi.GetFriendAvatar(out imagePtr, out width, out height);
			Log.Info("GetFriendAvatar " + result + " " + width + " " + height);
			// A nonzero result means a buffer came back. For example, 64 by 64 gives 64*64*4 =
			// 16384 bytes, loaded as RGBA32. With 0, nothing is copied or freed and the RawImage
			// keeps its texture.
			if (result != 0)
			{
				byte[] imageData = new byte[width * height * 4];
				Marshal.Copy(imagePtr, imageData, 0, imageData.Length);
				
				// Create a Texture2D
				Texture2D avatarTexture = new Texture2D(width, height, TextureFormat.RGBA32, false);
				avatarTexture.LoadRawTextureData(imageData);
				avatarTexture.Apply();
				
				_SteamUser.Avatar = avatarTexture;
				avatarImage.texture = avatarTexture;
				// Freed only after Marshal.Copy has taken the pixels, since the texture is built
				// from the managed copy.
				SteamApi.FreeData(imagePtr);
				Log.Info("Avatar loaded");
			}
			yield return null;
		}

        public override bool IsAppInstalled(int appId)
        {
            if (!_EverInitialized)
                return false;
            return SteamApi.BIsAppInstalled(appId);
        }
		
		public override long GetEarliestPurchaseUnixTime(int appId)
        {
            if (!_EverInitialized)
                return 0;
			return  SteamApi.GetEarliestPurchaseUnixTime(appId);
        }
		
		/// <summary>
		/// Without a successful init, the coroutine ends without opening anything.
		/// </summary>
		public override IEnumerator LaunchAppDetail(int appId)
		{
			if (!_EverInitialized)
				yield break;
			SteamApi.ActivateGameOverlayToStore(appId);
		}
		

        static void OnSteamMessageReceived(string message)
        {
            Log.Info("Steam IPC Message: " + message);
        }
		
		public void OnShutDown()
		{
			SteamApi.SteamApi_Shutdown();
            Log.Info("SteamApi_Shutdown");
		}
		
        /// <summary>
        /// Asks the native side directly, without the _EverInitialized gate.
        /// </summary>
        public override bool IsSteamRunning()
        {
            return SteamApi.BIsSteamRunning();
        }

        
        public override bool IsUserLoggedOn()
        {
            return _SteamUser.IsLoggedOn;
        }
    }
}
