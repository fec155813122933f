/*
 * Writes the running version into its text once, in Awake. The close button comes from
 * CommonPanelView.
 */
using TMPro;
using UnityEngine;

public class AppVersionPanelView : CommonPanelView
{
    [SerializeField]
    private TextMeshProUGUI appversionText;

    private void Awake()
    {
        appversionText.text = ApplicationUpdateChecker.Instance.currentVersion.ToString();
    }
}
