/*
 * Controls the centre caption and bottom notes of an update progress screen. Enabling restores the
 * default caption, SetHmdPlugCaption switches to the plug prompt and back, and ShowBottomInfo
 * shows or hides every bottom note together.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class HmdUpdateView : MonoBehaviour, IUpdatingView
{
    [SerializeField] private TextMeshProUGUI centerTextMeshProUGUI;
    [SerializeField] private List<GameObject> bottomInfos;

    public void OnEnable()
    {
        // デフォルトのテキスト
        centerTextMeshProUGUI.text = XrostellalinkCaption.UpdateHmdCenterCommon;
    }

    public void SetHmdPlugCaption(bool value)
    {
        if (value)
        {
            centerTextMeshProUGUI.text = XrostellalinkCaption.UpdateCenterPlug;
        }
        else
        {
            // デフォルトのテキストに戻す
            centerTextMeshProUGUI.text = XrostellalinkCaption.UpdateHmdCenterCommon;
        }
    }

    public void ShowBottomInfo(bool value)
    {
        foreach (var bottomInfo in bottomInfos)
        {
            bottomInfo.gameObject.SetActive(value);
        }
    }
}
