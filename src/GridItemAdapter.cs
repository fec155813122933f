/*
 * Binds one app bean to a grid cell. SetData stores the bean. SetView copies the name, image and
 * status into the UI, passes the status to GridItemStatusControl, hooks the click, and places the
 * cell at the given sibling index before activating it. ResetView only reorders and activates a
 * cell whose view is already filled. A click acts on the app's status: PLAY launches the app,
 * INSTALLED opens a confirmation popup, and INSTALL, BUY or NOT_INSTALL open the app's detail
 * page.
 */
using BuildAdapter;
using UnityEngine;
using UnityEngine.UI;

public class GridItemAdapter : MonoBehaviour
{

    [SerializeField]
    private Image _appImage;
    [SerializeField]
    private TMPro.TMP_Text _appTitle;
    [SerializeField]
    private TMPro.TMP_Text _appStatus;

    private SteamAppBean steamAppBean;

    public bool IsDataNull()
    {
        return steamAppBean == null;
    }

    public void SetData(SteamAppBean steamAppBean)
    {
        this.steamAppBean = steamAppBean;
    }

    public void SetView(int index)
    {
        if (steamAppBean == null) { return; }
        // Naming the GameObject after its appId makes each cell identify its app in the hierarchy.
        this.gameObject.name = steamAppBean.appId.ToString();
        if (_appImage != null && steamAppBean.imageUrl != null)
        {
            // Loading is asynchronous, so the image may appear after the cell is already shown.
            LoadImage.Instance.SetAsyncImage(steamAppBean.imageUrl, _appImage);
        }
        _appTitle.text = string.IsNullOrEmpty(steamAppBean.name) ? "" : steamAppBean.name;

        _appStatus.gameObject.SetActive(true);
        _appStatus.text = steamAppBean.status.Title;
        _appStatus.color = steamAppBean.status.Color;
        // Requires a GridItemStatusControl on the same object; setting this property also restyles
        // the status text at once.
        this.GetComponent<GridItemStatusControl>().CurrentAppStatus = steamAppBean.status.Status;

        Button btn = this.GetComponent<Button>();
        // Clearing first keeps repeated SetView calls from adding OnItemClick more than once.
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(OnItemClick);

        // The index sets the cell's order among its siblings; for example, 0 moves it to the
        // front.
        this.transform.SetSiblingIndex(index);
        this.gameObject.SetActive(true);
    }

    public void ResetView(int index)
    {
        this.transform.SetSiblingIndex(index);
        this.gameObject.SetActive(true);
    }
    private void OnItemButtonClick()
    {
        if (steamAppBean == null || steamAppBean.appId == 0)
        {
            Log.Error("OnItemButtonClick app is null");
            return;
        }
        Log.Info("OnItemButtonClick app is " + steamAppBean.appId + " " + steamAppBean.name);
        switch (steamAppBean.status.Status)
        {
            case AppStatus.APP_STATUS.PLAY:
            case AppStatus.APP_STATUS.INSTALLED:
                Steams.SteamManager.Instance.LaunchApp(steamAppBean);
                break;
            case AppStatus.APP_STATUS.INSTALL:
            case AppStatus.APP_STATUS.BUY:
            case AppStatus.APP_STATUS.NOT_INSTALL:
                Steams.SteamManager.Instance.LaunchAppDetail(steamAppBean.appId);
                break;
            default:
                break;
        }
    }

    private void OnItemClick()
    {
        // An appId of 0 is handled the same as a missing bean.
        if (steamAppBean == null || steamAppBean.appId == 0)
        {
            Log.Error("OnItemClick app is null");
            return;
        }
        Log.Info("OnItemClick app is " + steamAppBean.appId + " " + steamAppBean.name);
        switch (steamAppBean.status.Status)
        {
            case AppStatus.APP_STATUS.PLAY:
                Steams.SteamManager.Instance.LaunchApp(steamAppBean);
                break;
            case AppStatus.APP_STATUS.INSTALL:
            case AppStatus.APP_STATUS.BUY:
            case AppStatus.APP_STATUS.NOT_INSTALL:
                Steams.SteamManager.Instance.LaunchAppDetail(steamAppBean.appId);
                break;
            case AppStatus.APP_STATUS.INSTALLED:
                // INSTALLED goes through the confirmation popup rather than launching directly as
                // PLAY does; any other status is ignored.
                PopupManager.Instance.OnLauncherPlayGameConfirmPanelOpen(steamAppBean);
                break;
            default:
                break;
        }
    }
}
