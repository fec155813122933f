/*
 * Connects the boundary settings screen to the chaperone values held by SHARPManager. Start
 * subscribes to SystemManager's HMD status stream and adds a handler to the view's apply delegate.
 * On each status change it reads the play-area size and polygon count and puts them into the
 * slider and dropdown. On apply it reads them back and writes them to SHARPManager. Dropdown index
 * 0 stands for 100 polygons and index 1 for 4 polygons in both directions.
 */
using UniRx;
using UnityEngine;

//==============================================================================
/// <summary>
/// 境界設定のプレゼンター
/// </summary>
public class BoarderSettingPresenter : MonoBehaviour
{
    [SerializeField] BoarderSettingView view;

    //==============================================================================
    /// <summary>
    /// 初回のみ実行される
    /// </summary>
    private void Start()
    {
        // AddTo(this) ties the subscription to this component, so it is disposed when the
        // GameObject is destroyed; every status change refreshes the controls whatever isOpen
        // holds.
        SystemManager.Instance.OnChangeHmdStatus.Subscribe(isOpen=> OnChangeHMDStatusCallback(isOpen)).AddTo(this);
        view.OnApplyButton += () => ApplyButtonCallback();
    }

    //==============================================================================
    /// <summary>
    /// HMDの状態が変わった時
    /// 映像表示/オフの制御
    /// </summary>
    /// <param name="isOpen">true=映像表示中、false=映像非表示</param>
    private void OnChangeHMDStatusCallback(bool isOpen)
    {
        // スライダーの値を最大最小値の範囲で更新
        int min = view.PlayAreaSizeMin;
        int max = view.PlayAreaSizeMax;
        int playAreaSizeCmValue = SHARPManager.Instance.Chaperone_GetPlayAreaSize();
        // The stored size is clamped to the slider's range before it is shown; for example, with a
        // range of 100 to 500 a stored 50 shows as 100 and 800 shows as 500.
        if (playAreaSizeCmValue < min)
        {
            view.SetSliderValue(min);
        }
        else if (playAreaSizeCmValue > max)
        {
            view.SetSliderValue(max);
        }
        else
        {
            view.SetSliderValue(playAreaSizeCmValue);
        }

        int numPolygonValue = SHARPManager.Instance.Chaperone_GetNumPolygon();
        // 100 polygons selects index 0 and 4 selects index 1; any other count falls back to index
        // 0.
        if (numPolygonValue == 100)
        {
             view.SetDropdownShape(0);
        }
        else if (numPolygonValue == 4)
        {
            view.SetDropdownShape(1);
        }
        else
        {
            // 値がおかしい
            view.SetDropdownShape(0);
        }

    }

    /// <summary>
    /// Runs through the view's OnApplyButton delegate; the size sent is the slider value truncated
    /// to int.
    /// </summary>
    public void ApplyButtonCallback()
    {
        // Cmにして渡す
        int playAreaSizeCm = view.PlayAreaSizeValue;

        int boundaryShape = view.BoundaryShapeValue;
        // Index 0 and any unknown index both send 100; only index 1 sends 4.
        int numPolygon = 100;
        if (boundaryShape == 0)
        {
            // 円柱
            numPolygon = 100;
        }
        else if (boundaryShape == 1)
        {
            // 直方体
            numPolygon = 4;
        }
        else
        {
            numPolygon = 100;
        }

        SHARPManager.Instance.Chaperone_SetPlayAreaSize(playAreaSizeCm);
        SHARPManager.Instance.Chaperone_SetNumPolygon(numPolygon);
    }
}
