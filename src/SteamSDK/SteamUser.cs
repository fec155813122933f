/*
 * Plain serializable record of the Steam user's names, login state and avatar texture, filled in
 * by SteamApiManager.
 */
using UnityEngine;
using System;

namespace SteamSDK
{
    [Serializable]
    public class SteamUser
    {
        public string PersonalName {get; set;} = null;
        public string NickName {get; set;} = null;
        public bool IsLoggedOn {get; set;} = false;
        public Texture2D Avatar {get; set;} = null;
        
		public enum EAvatarSize
		{
			AvatarSizeSmall = 0,
			AvatarSizeMedium,
			AvatarSizeLarge
		};
    }
}
