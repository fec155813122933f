/*
 * Headset version panel holding one text field per HMD component. PopupManager.SetHmdVersion
 * passes each VersionType and string here, and the switch writes the string to the matching field.
 */
using TMPro;
using UnityEngine;

public class HmdVersionPanelView : CommonPanelView
{
    [SerializeField]
    private TextMeshProUGUI m_mcuVersionText;

    [SerializeField]
    private TextMeshProUGUI m_rgbVersionText;

    [SerializeField]
    private TextMeshProUGUI m_steVersionText;

    [SerializeField]
    private TextMeshProUGUI m_fpgab1VersionText;

    [SerializeField]
    private TextMeshProUGUI m_fpgab2VersionText;

    [SerializeField]
    private TextMeshProUGUI m_usbmuxVersionText;

    [SerializeField]
    private TextMeshProUGUI m_dispVersionText;

    [SerializeField]
    private TextMeshProUGUI m_codecVersionText;

    /// <summary>
    /// Each call replaces one field's text, so the panel fills up over several calls. For example,
    /// (MCU, "1.2") then (DISP, "3.0") leaves the other six fields unchanged.
    /// </summary>
    public void SetVersionByType(VersionType type, string str)
    {
        switch (type)
        {
            case VersionType.MCU:
                m_mcuVersionText.text = str;
                break;
            case VersionType.RGB:
                m_rgbVersionText.text = str;
                break;
            case VersionType.STEREOCAM:
                m_steVersionText.text = str;
                break;
            case VersionType.FPGAB1:
                m_fpgab1VersionText.text = str;
                break;
            case VersionType.FPGAB2:
                m_fpgab2VersionText.text = str;
                break;
            case VersionType.USBMUX:
                m_usbmuxVersionText.text = str;
                break;
            case VersionType.DISP:
                m_dispVersionText.text = str;
                break;
            case VersionType.CODEC:
                m_codecVersionText.text = str;
                break;
            // Values outside these eight cases, including the controller types RF, LCT and RCT,
            // fall through with no effect.
            default:
                break;
        }
    }
}
