/*
 * Keeps the button unclickable and dimmed to 38% for two seconds after each enable, then makes it
 * fully visible and clickable. Disabling dims it again and drops the pending switch.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class LateIntaractableButton : MonoBehaviour
{
    private Button button;

    [SerializeField]
    private CanvasGroup buttonGroup;

    [SerializeField]
    private Image outline;

    [SerializeField]
    private TMPro.TextMeshProUGUI text;

    private float colorDeactive = 0.38f; // 38%の通知カラー

    void Awake()
    {
        button = GetComponent<Button>();

        // A fully transparent disabled tint stops the Button from adding a color of its own while
        // disabled, so only the CanvasGroup alpha shows the state.
        ColorBlock cb = button.colors; // 新しい色を作るためにコピーを取る
        Color copyDisableColor = cb.disabledColor;
        copyDisableColor.g = 1f;
        copyDisableColor.b = 1f;
        copyDisableColor.r = 1f;
        copyDisableColor.a = 0f;
        cb.disabledColor = copyDisableColor;
        button.colors = cb;
    }

    private void OnEnable()
    {
        SetDeactiveParam();

        // Invoke finds the method by its name, so renaming SetLateActivateParam also means
        // changing this string.
        Invoke("SetLateActivateParam", 2f);
    }

    private void OnDisable()
    {
        SetDeactiveParam();
        // Cancels the pending call so the button is not re-enabled while hidden.
        CancelInvoke();
    }

    /// <summary>
    /// アクティブ化にしたボタンの有効化を遅らせる
    /// </summary>
    private void SetLateActivateParam()
    {
        button.interactable = true;
        buttonGroup.alpha = 1f;
    }

    private void SetDeactiveParam()
    {
        // 無効化
        button.interactable = false;
        // ボタンの形状描写しない
        buttonGroup.alpha = colorDeactive;
    }
}
