/*
 * Base panel that OpenPanel activates and that hides itself when its close button is clicked.
 * Subclasses inherit this close wiring.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommonPanelView : MonoBehaviour
{
    [SerializeField]
    private Button m_buttonClose;

    protected void Start()
    {
        m_buttonClose.onClick.AddListener(ClosePanel);
    }

    public void OpenPanel()
    {
        gameObject.SetActive(true);
    }

    private void ClosePanel()
    {
        gameObject.SetActive(false);
    }
}
