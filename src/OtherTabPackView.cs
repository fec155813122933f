/*
 * Overlay menu whose license and app version buttons close the overlay before asking PopupManager
 * to open the matching panel. The background button just closes it, and
 * PopupManager.OnOtherTabPackOpen shows it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class OtherTabPackView : MonoBehaviour
{
    [SerializeField]
    private Button m_lisenceButton;

    [SerializeField]
    private Button m_appverButton;

    [SerializeField]
    private Button m_backGround;

    private void Start()
    {
        m_lisenceButton.onClick.AddListener(() =>
        {
            CloseThisView();
            PopupManager.Instance.OnLisencePanelOpen();
        });

        m_appverButton.onClick.AddListener(() =>
        {
            CloseThisView();
            PopupManager.Instance.OnAppVersionPanelOpen();
        });

        m_backGround.onClick.AddListener(() =>
        {
            CloseThisView();
        });
    }

    private void CloseThisView()
    {
        gameObject.SetActive(false);
    }
}
