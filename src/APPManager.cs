/*
 * Moves a highlight across a row of app entries with the left and right arrow keys, wrapping at
 * both ends. Each press turns off the text gradient and hides the object at btnIndex, steps the
 * index, then turns both on at the new index, so appTexts and appObj must be at least as long as
 * appButtons.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class APPManager : MonoBehaviour
{
    [SerializeField] private InputEventProvider inputEventProvider;
    [SerializeField] private Button[] appButtons;
    [SerializeField] private TextMeshProUGUI[] appTexts;
    [SerializeField] private GameObject[] appObj;
    private int btnIndex;
    private void Start()
    {
        // default
        appButtons[btnIndex].Select();

        // 左矢印キーを押されたら
        inputEventProvider.OnLeftArrowKey.AsUnitObservable().Subscribe(_ =>
        {
            // Subscriptions stay live while the component is disabled, so this check is what mutes
            // key presses; AddTo disposes them when the object is destroyed.
            if (this.enabled)
            {
                appTexts[btnIndex].enableVertexGradient = false;
                appObj[btnIndex].SetActive(false);
                btnIndex = btnIndex - 1;
                // With three buttons, stepping left from 0 gives -1, which wraps to 2.
                if (btnIndex < 0)
                {
                    btnIndex = appButtons.Length - 1;
                }
                appTexts[btnIndex].enableVertexGradient = true;
                appObj[btnIndex].SetActive(true);
            }
        }).AddTo(this);

        //右矢印キーを押されたら
        inputEventProvider.OnRightArrowKey.AsUnitObservable().Subscribe(_ =>
        {
            if (this.enabled)
            {
                appTexts[btnIndex].enableVertexGradient = false;
                appObj[btnIndex].SetActive(false);
                btnIndex = btnIndex + 1;
                if (btnIndex >= appButtons.Length)
                {
                    btnIndex = 0;
                }
                appTexts[btnIndex].enableVertexGradient = true;
                appObj[btnIndex].SetActive(true);
            }
        }).AddTo(this);
    }
}
