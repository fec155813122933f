/*
 * Scene access point that holds references to the popup and panel views below and opens them on
 * request through Instance. Each open method forwards to the view's own open call, and the two
 * version setters forward strings to the HMD or controller panel's switch. Instance is assigned in
 * Awake, so callers must run after that.
 */
using UnityEngine;

public class PopupManager : MonoBehaviour
{
    public static PopupManager Instance;

    [SerializeField]
    private LauncherPlayGameConfirmPanelView launcherPlayGameConfirmPanelView;

    [SerializeField]
    private CtrlDisconnectFadePanelView ctrlDisconnectFadePanelView;

    [SerializeField]
    private CtrlConnectFailureFadePanelView ctrlConnectFailureFadePanelView;

    [SerializeField]
    private HmdVersionPanelView hmdVersionPanelView;

    [SerializeField]
    private CtrlVersionPanelView ctrlersionPanelView;

    [SerializeField]//オーバーレイこのマネジャーが管理する
    private GameObject oterTabPacklObj;

    [SerializeField]
    private CommonPanelView lisencePanelView;

    [SerializeField]
    private AppVersionPanelView appVesionPanelView;

    [SerializeField]
    private AppUpdateFadePanelView appUpdateFadePanelView;

    private void Awake()
    {
        // Only the first PopupManager to wake becomes Instance. A later one does not replace it.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    public void OnLauncherPlayGameConfirmPanelOpen(SteamAppBean steamAppBean)
    {
        launcherPlayGameConfirmPanelView.OnOpenDialog(steamAppBean);
    }

    public void OnCtrlDisconnectFadePanelOpen()
    {
        ctrlDisconnectFadePanelView.OnOpenDialog();
    }

    public void OnConnectFailureFadePanelOpen()
    {
        ctrlConnectFailureFadePanelView.OnOpenDialog();
    }

    public void OnHmdVersionPanelOpen()
    {
        hmdVersionPanelView.OpenPanel();
    }

    public void OnCtrlVersionPanelOpen()
    {
        ctrlersionPanelView.OpenPanel();
    }

    /// <summary>
    /// オーバーレイの制御をこのクラスで行う。
    /// </summary>
    public void OnOtherTabPackOpen()
    {
        // The overlay is handled as a plain GameObject. OtherTabPackView closes it by deactivating
        // itself.
        oterTabPacklObj.SetActive(true);
    }

    public void OnLisencePanelOpen()
    {
        lisencePanelView.OpenPanel();
    }
    public void OnAppVersionPanelOpen()
    {
        appVesionPanelView.OpenPanel();
    }

    public void OnDownloadPanelOpen()
    {
        appUpdateFadePanelView.OpenDialog();
    }

    /// <summary>
    /// Each call updates a single field. A VersionType the target panel does not handle is dropped
    /// by its switch.
    /// </summary>
    public void SetHmdVersion(VersionType type, string str)
    {
        hmdVersionPanelView.SetVersionByType(type, str);
    }

    public void SetCtrlVersion(VersionType type, string str)
    {
        ctrlersionPanelView.SetVersionByType(type, str);
    }
}
