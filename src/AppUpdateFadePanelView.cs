/*
 * Shows a dialog whose download button marks the update as taken, opens the download address, then
 * hides the dialog. OpenDialog only reactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppUpdateFadePanelView : MonoBehaviour
{
    [SerializeField]
    private Button m_buttonDownload;

    private void Start()
    {
        m_buttonDownload.onClick.AddListener(OnDownloadClicked);
    }

    private void OnDownloadClicked()
    {
        ApplicationUpdateChecker.Instance.SetUpdateBool(true);
        ApplicationOpenURL.Instance.Onclick(SHARP_URLS.SHARP_DOWNLOAD);
        CloseDialog();
    }

    public void OpenDialog()
    {
        gameObject.SetActive(true);
    }

    private void CloseDialog()
    {
        gameObject.SetActive(false);
    }
}
