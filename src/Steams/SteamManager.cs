/*
 * Unity component that picks the Steam backend and drives the Steam panels of the UI. Init reads
 * the UseSteamApi preference. With 1, it builds a SteamApiManager, routes its login reports to
 * OnUpLoadUserView and starts a login check, which Update repeats every checkInterval seconds.
 * Otherwise it builds a SteamPluginManager and raises OnLoggedOn at once. The other public calls
 * forward to the chosen backend, so Init must run first. LaunchApp starts a game and, after a
 * delay, opens its store page if no matching process appeared under Steam.
 */
using UnityEngine;
using Microsoft.Win32;
using System;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;
using UnityEngine.UI;
using TMPro;
using Steams;
using SteamPlugins;
using BuildAdapter;
using SteamSDK;

namespace Steams
{
	[DisallowMultipleComponent]
	public class SteamManager : MonoBehaviour
	{
		public delegate void LoggedOn();
		[SerializeField] private Transform m_UserPanel;
		[SerializeField] private GameObject m_MyAppsPanel;
		[SerializeField] private GameObject m_LoginTipsPanel;
		/// <summary>
		/// Invoked without a null check, so it must be assigned before Init in file mode and before
		/// a login report in SDK mode.
		/// </summary>
		public LoggedOn OnLoggedOn = null;

		public bool IsRunningBySteamApi => _IsRunningBySteamApi;
		
		private bool _IsRunningBySteamApi = false;
		private BaseSteamManager _SteamManager = null;
		
		private static SteamManager _Instance;
		/// <summary>
		/// Found with FindObjectOfType on first access and cached; stays null while no such
		/// component is in the scene.
		/// </summary>
		public static SteamManager Instance
		{
			get
			{
				if(_Instance == null)
				{
					_Instance = FindObjectOfType<SteamManager>();
				}
				return _Instance;
			}
		}

		public void Init()
		{
			// The mode is read only here, which is why changing it asks for a restart.
			_IsRunningBySteamApi = PlayerPrefs.GetInt("UseSteamApi", 0) == 1;
			// Runs once the mode is known, since panel visibility depends on it: SDK mode shows
			// the user panel and login tips and hides the apps list until login.
			InitView();
			if (_IsRunningBySteamApi)
			{
				_SteamManager = new SteamApiManager();
				(_SteamManager as SteamSDK.SteamApiManager).OnUploadUserView = OnUpLoadUserView;
				StartCoroutine((_SteamManager as SteamSDK.SteamApiManager)?.CheckLogin());
			}
			else
			{
				_SteamManager = new SteamPluginManager();
				// load all info include userinfo faster
				OnLoggedOn();
			}
		}

		public void InitView()
		{
			if (m_UserPanel != null)
			{
				m_UserPanel.gameObject.SetActive(_IsRunningBySteamApi);
			}
			if (m_LoginTipsPanel != null)
			{
				m_LoginTipsPanel.SetActive(_IsRunningBySteamApi);
			}
			if (m_MyAppsPanel != null)
			{
				m_MyAppsPanel.SetActive(!_IsRunningBySteamApi);
			}
		}

		/// <summary>
		/// Confirming quits the application; cancelling only logs.
		/// </summary>
		private void OnSteamApiToggleClick()
		{
			DialogManager.Instance.ShowMessage("Please restart the game to apply the changes", "Restart", 
				()=>{ Application.Quit(); }, 
				()=>{ Log.Info("Cancel"); });
		}
		
        float checkInterval = Common.CHECK_INTERVAL_1S;
        float timeSinceLastCheck = 0f;
		void Start()
		{
			
		}
		/// <summary>
		/// The timer is reset to zero instead of reduced, so leftover time is dropped. With a
		/// 1-second interval and 0.6-second frames, checks run at 1.2 s, 2.4 s and so on.
		/// </summary>
		void Update()
		{
			if (_IsRunningBySteamApi)
			{
                timeSinceLastCheck += Time.deltaTime;
                if (timeSinceLastCheck >= checkInterval)
                {
                    timeSinceLastCheck = 0.0f;
                    StartCoroutine((_SteamManager as SteamSDK.SteamApiManager)?.CheckLogin());
                }
			}
		}

		public bool IsAppInstalled(int appId)
		{
			return _SteamManager.IsAppInstalled(appId);
		}

		public long GetEarliestPurchaseUnixTime(int appId)
		{
			return _SteamManager.GetEarliestPurchaseUnixTime(appId);
		}

		public bool IsUserLoggedOn()
		{
			return _SteamManager.IsUserLoggedOn();
		}

		public void LaunchAppDetail(int appId)
		{
			StartCoroutine(_SteamManager.LaunchAppDetail(appId));
		}

		/// <summary>
		/// The process check is started without being awaited, so LaunchApp returns right after
		/// opening the launch link.
		/// </summary>
		public void LaunchApp(SteamAppBean app)
		{
			StartCoroutine(BaseSteamManager.LaunchApp(app.appId));

			CheckProcessRunning(Common.CHECK_PROCESS_RUNNING_AFTER, app);
		}
		
		/// <summary>
		/// Waits sec seconds, runs the process-tree walk on a worker thread, then opens the store
		/// page when no child path under Steam contains installDir.
		/// </summary>
		private async Task CheckProcessRunning(int sec, SteamAppBean app)
		{
			await Task.Delay(sec*1000);
			bool isAppRunning = await Task.Run(() => BaseSteamManager.IsSteamAppRunning(app.installDir));
		
			if (!isAppRunning)
			{
				// 如果应用未启动，则打开应用详情
				LaunchAppDetail(app.appId);
			}
		}

		/// <summary>
		/// Resolves the manifest through the current backend's library list, then reads key from
		/// it.
		/// </summary>
		public string ParseManifestFile(int appid, string key)
		{
			return BaseSteamManager.ParseManifestFile(_SteamManager.GetManifestFilePath(appid), key);
		}


        // Called from SteamApiManager
        public void OnUpLoadUserView(bool loggedin)
        {
			//user info
			m_UserPanel.Find("UserInfor").gameObject.SetActive(loggedin);
			// Expects UserInfor, Login, UserInfor/Name and UserInfor/Avatar under m_UserPanel;
			// Find returns null for a missing child, and the call on it then throws.
			m_UserPanel.Find("Login").gameObject.SetActive(!loggedin);
			// Logged in: shows the user info and the name, choosing the personal name, then the
			// nickname, then "Unknown". It then loads the avatar, shows the apps list and raises
			// OnLoggedOn. Logged out: shows the login tips and hides the apps list.
			if (loggedin)
			{
				// slow the check rate
				checkInterval = Common.CHECK_INTERVAL_5S;
				
				var personalText = m_UserPanel.Find("UserInfor/Name").GetComponent<TMP_Text>();
				if (personalText != null)
				{
					var PersonalName = (_SteamManager as SteamSDK.SteamApiManager)?.SteamUser?.PersonalName;
					var NickName = (_SteamManager as SteamSDK.SteamApiManager)?.SteamUser?.NickName;
					personalText.text = string.IsNullOrEmpty(PersonalName) ? (string.IsNullOrEmpty(NickName) ? "Unknown" : NickName) : PersonalName;
					// The layout is rebuilt right after the text changes, so the panel is sized
					// before the avatar loads.
					LayoutRebuilder.ForceRebuildLayoutImmediate(personalText.GetComponent<RectTransform>());
				}
				//if load avatar before ForceRebuildLayoutImmediate then change image type to Simple
				StartCoroutine((_SteamManager as SteamSDK.SteamApiManager)?.LoadAvatar(m_UserPanel.Find("UserInfor/Avatar").GetComponent<RawImage>()));
				
				m_MyAppsPanel.SetActive(true);
				m_LoginTipsPanel.SetActive(false);
				
				// load all info include userinfo faster
				OnLoggedOn();
			}
			else
			{
                // normal case
                checkInterval = Common.CHECK_INTERVAL_1S;
				//my apps
				m_MyAppsPanel.SetActive(false);
				
				m_LoginTipsPanel.SetActive(true);
			}  

        }
	}
}
