/*
 * Sets the center caption and the bottom info objects of the controller update screen. Enabling
 * resets the caption to the common text; callers then switch it to the plug caption or show or
 * hide every bottom info object together.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class CtrlUpdateView : MonoBehaviour, IUpdatingView
{
    #region desplay device info
    [SerializeField] private TextMeshProUGUI centerTextMeshProUGUI;
    [SerializeField] private List<GameObject> bottomInfos;

    #endregion

    #region Lifecycle -------------------------------------------------------------

    public void OnEnable()
    {
        centerTextMeshProUGUI.text = XrostellalinkCaption.UpdateCtrcCenterCommon;
    }

    #endregion


    #region Method ----------------------------------------------------------------

    /// <summary>
    /// true shows the plug caption; false restores the same common caption that OnEnable sets.
    /// </summary>
    public void SetHmdPlugCaption(bool value)
    {
        if (value)
        {
            centerTextMeshProUGUI.text = XrostellalinkCaption.UpdateCenterPlug;
        }
        else
        {
            centerTextMeshProUGUI.text = XrostellalinkCaption.UpdateCtrcCenterCommon;
        }
    }

    /// <summary>
    /// Applies the same active state to each listed object; an empty list changes nothing.
    /// </summary>
    public void ShowBottomInfo(bool value)
    {
        foreach (GameObject bottomInfoGameObject in bottomInfos)
        {
            bottomInfoGameObject.gameObject.SetActive(value);
        }
    }

    #endregion
}
