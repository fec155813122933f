/*
 * Controller-side version panel with one text field each for RF, LCT and RCT. SetVersionByType
 * writes the string to the field that matches its VersionType.
 */
using TMPro;
using UnityEngine;

public class CtrlVersionPanelView : CommonPanelView
{
    [SerializeField]
    private TextMeshProUGUI m_rfVersionText;

    [SerializeField]
    private TextMeshProUGUI m_lctVersionText;
    [SerializeField]
    private TextMeshProUGUI m_rctVersionText;

    public void SetVersionByType(VersionType type, string str)
    {
        switch (type)
        {
            case VersionType.RF:
                m_rfVersionText.text = str;
                break;
            case VersionType.LCT:
                m_lctVersionText.text = str;
                break;
            case VersionType.RCT:
                m_rctVersionText.text = str;
                break;
            // Any other VersionType, such as the HMD ones, is ignored, so the call changes
            // nothing.
            default:
                break;
        }
    }
}
