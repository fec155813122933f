/*
 * Holds the boundary settings controls: a play-area size slider, a shape dropdown and an apply
 * button. The presenter reads the slider's range and values as ints, writes them back through
 * SetSliderValue and SetDropdownShape, and hears about apply clicks through OnApplyButton.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//==============================================================================
/// <summary>
/// 境界設定のビュー
/// </summary>
public class BoarderSettingView : MonoBehaviour
{
    [SerializeField] Slider m_playAreaSizeCmSlider;
    [SerializeField] TMP_Dropdown m_boundaryShapeDropdown;
    [SerializeField] Button m_applyButton;

    /// <summary>
    /// Slider values are floats, and these properties truncate them, so 150.7 becomes 150.
    /// </summary>
    public int PlayAreaSizeMin { get { return (int)m_playAreaSizeCmSlider.minValue; } }
    public int PlayAreaSizeMax { get { return (int)m_playAreaSizeCmSlider.maxValue; } }
    public int PlayAreaSizeValue { get { return (int)m_playAreaSizeCmSlider.value; } }
    public int BoundaryShapeValue { get { return m_boundaryShapeDropdown.value; } }
    /// <summary>
    /// Invoked on each apply-button click by the listener added in Start; the presenter adds its
    /// handler with +=.
    /// </summary>
    public Action OnApplyButton;

    private void Start()
    {
        // 適用ボタンの押下を通知する
        m_applyButton.onClick.AddListener(() =>
        {
            OnApplyButton();
        });
    }

    //==============================================================================
    /// <summary>
    /// スライダーの値を設定
    /// </summary>
    /// <param name="value">値</param>
    public void SetSliderValue(int value)
    { 
        // Slider.value clamps to the slider's range and raises onValueChanged when the value
        // changes.
        m_playAreaSizeCmSlider.value = value;
    }

    //==============================================================================
    /// <summary>
    /// ドロップダウンの値を設定
    /// </summary>
    /// <param name="value">値</param>
    public void SetDropdownShape(int value)
    {
        // TMP_Dropdown clamps an index outside its options and refreshes the shown option.
        m_boundaryShapeDropdown.value = value;
    }
}
