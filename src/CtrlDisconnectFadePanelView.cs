/*
 * Confirms cancelling a controller pairing. Delete asks HomeManager to cancel the connection and
 * hides the dialog, while Return only hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using Steams;

public class CtrlDisconnectFadePanelView : MonoBehaviour
{
    [SerializeField]
    private Button m_buttonDelete;

    [SerializeField]
    private Button m_buttonReturn;

    private SteamAppBean targetSteamAppBean;

    /// <summary>
    /// Listeners are added in Start, so a dialog that starts inactive gets them the first time
    /// OnOpenDialog activates it.
    /// </summary>
    private void Start()
    {
        m_buttonDelete.onClick.AddListener(OnDeletePairring);
        m_buttonReturn.onClick.AddListener(OnReturn);
    }

    public void OnOpenDialog()
    {
        gameObject.SetActive(true);
    }

    private void OnDeletePairring()
    {
        HomeManager.Instance.CtrConnectCancel();
        gameObject.SetActive(false);
    }

    private void OnReturn()
    {
        gameObject.SetActive(false);
    }
}
