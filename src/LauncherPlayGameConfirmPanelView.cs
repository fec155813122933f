/*
 * Confirmation dialog for launching a Steam app. OnOpenDialog stores the app and shows the dialog,
 * Play launches it and hides the dialog, and Return only hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using Steams;

public class LauncherPlayGameConfirmPanelView : MonoBehaviour
{
    [SerializeField]
    private Button m_buttonPlay;

    [SerializeField]
    private Button m_buttonReturn;

    private SteamAppBean targetSteamAppBean;

    private void Start()
    {
        m_buttonPlay.onClick.AddListener(OnPlay);
        m_buttonReturn.onClick.AddListener(OnReturn);
    }

    public void OnOpenDialog(SteamAppBean steamAppBean)
    {
        targetSteamAppBean = steamAppBean;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// With SteamVR booted, the whole bean goes to LaunchApp; otherwise only its appId goes to
    /// LaunchAppDetail. OnOpenDialog must have set targetSteamAppBean first.
    /// </summary>
    private void OnPlay()
    {
        if (SystemManager.Instance.IsSteamVRBoot)
        {
            SteamManager.Instance.LaunchApp(targetSteamAppBean);
        }
        else
        {
            SteamManager.Instance.LaunchAppDetail(targetSteamAppBean.appId);
        }
        gameObject.SetActive(false);
    }

    private void OnReturn()
    {
        gameObject.SetActive(false);
    }
}
