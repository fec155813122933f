/*
 * Failure dialog that, on close, hides itself and returns the home screen to its main content and
 * main tab through HomeManager.
 */
using UnityEngine;
using UnityEngine.UI;
using Steams;

public class CtrlConnectFailureFadePanelView : MonoBehaviour
{
    [SerializeField]
    private Button m_buttonClose;

    protected void Start()
    {
        m_buttonClose.onClick.AddListener(ClosePanel);
    }

    public void OnOpenDialog()
    {
        gameObject.SetActive(true);
    }

    private void ClosePanel()
    {
        gameObject.SetActive(false);
        HomeManager.Instance.ShowMainObj();
        HomeManager.Instance.OnReturnHomeMainTab();
    }
}
