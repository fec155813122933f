/*
 * Draws the controller update confirmation screen, with a model and a fill gauge for each side, a
 * center caption, an update button and a cancel button. The presenter calls InitializeView on
 * enable, calls EnableUpdateButton and UpdateTimerPresence every frame, and calls
 * TimerEffectHandler on each new press. A side shows the plain model when unpaired, the ready
 * model when paired but idle, and the plain model plus its gauge while its timer runs. The update
 * button sends OnCtrlUpdate(true) to DeviceInfoManager, and the cancel button sends OnReturnTop.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// コントローラーアップデート確認ビュー
public class CtrlUpdateConfirmView : MonoBehaviour
{
    [SerializeField] GameObject controllerReadyModelLeft;
    [SerializeField] GameObject controllerReadyModelRight;
    [SerializeField] GameObject controllerModelLeft;
    [SerializeField] GameObject controllerModelRight;
    [SerializeField] GameObject controllerTimerLeftObj;
    [SerializeField] GameObject controllerTimerRightObj;
    [SerializeField] GameObject controllerTimerLeftEffectObj;
    [SerializeField] GameObject controllerTimerRightEffectObj;
    [SerializeField] Image controllerTimerLeft;
    [SerializeField] Image controllerTimerRight;
    [SerializeField] TextMeshProUGUI centerTextMeshProUGUI;
    [SerializeField] CanvasGroup updateButtonGroup;
    [SerializeField] Button updateButton;
    [SerializeField] Button updateCancel;
    
    /// <summary>
    /// The pulse coroutine running on each side, kept so that a new press can stop the old one.
    /// </summary>
    IEnumerator timerEffectLeft;
    IEnumerator timerEffectRight;

    /// <summary>
    /// Called from the presenter's OnEnable; OnDisable removes the listeners added here, so each
    /// enable cycle leaves one listener per button.
    /// </summary>
    public void InitializeView(bool isPairedLeft, bool isPairedRight)
    {
        // ボタンの初期状態をカスタム
        var updateButtonColor = updateButton.colors;
        var disableColor = updateButtonColor.disabledColor;
        disableColor.g = 1.0f;
        disableColor.b = 1.0f;
        disableColor.r = 1.0f;
        // Zero alpha hides the button's own shape while it is disabled, as on the headset's confirm
        // button; the CanvasGroup alpha dims its label.
        disableColor.a = 0f;
        // ColorBlock is a struct, so the edited copy has to be assigned back to colors to take
        // effect.
        updateButtonColor.disabledColor = disableColor;
        updateButton.colors = updateButtonColor;
        EnableUpdateButton(false); // ボタンは最初は無効（フェードクリア）

        // 確認ボタンのクリック時処理
        updateButton.onClick.AddListener(() =>
        {
            // 確認完了
            DeviceInfoManager.Instance.OnCtrlUpdate(true);
        });

        // 戻るボタンのクリック時処理
        updateCancel.onClick.AddListener(() =>
        {
            // TOPに戻る
            DeviceInfoManager.Instance.OnReturnTop();
        });

        // コントローラー画像の見た目を初期化
        controllerReadyModelLeft.SetActive(true);
        controllerReadyModelRight.SetActive(true);
        controllerModelLeft.SetActive(false);
        controllerModelRight.SetActive(false);
        controllerTimerLeftObj.SetActive(false);
        controllerTimerRightObj.SetActive(false);
        controllerTimerLeft.fillAmount = 0f;
        controllerTimerRight.fillAmount = 0f;

        // センターのキャプション
        UpdateCenterCaption(XrostellalinkCaption.ControllerOperate);

        // 見た目をペアリング状況に応じて変更
        if (!isPairedLeft)
        {
            // Unpaired sides switch to the plain model at once, and paired sides keep the ready
            // model until pressed.
            controllerReadyModelLeft.SetActive(false);
            controllerModelLeft.SetActive(true);
        }
        if (!isPairedRight)
        {
            controllerReadyModelRight.SetActive(false);
            controllerModelRight.SetActive(true);
        }
    }

    // 画面が閉じられたら、念の為登録したリスナーを破棄
    public void OnDisable()
    {
        updateButton.onClick.RemoveAllListeners();
        updateCancel.onClick.RemoveAllListeners();
    }

    // センターテキストの表示を更新
    public void UpdateCenterCaption(string caption)
    {
        centerTextMeshProUGUI.text = caption;
    }

    // 確認ボタンの状態を変化させるメソッド
    public void EnableUpdateButton(bool value)
    {
        // CanvasGroup.interactable false blocks clicks on every child as well as dimming them.
        if (value)
        {
            updateButtonGroup.alpha = 1;
            updateButtonGroup.interactable = true;
        }
        else
        {
            updateButtonGroup.alpha = 0.38f;
            updateButtonGroup.interactable = false;
        }
    }


    // 左右のコントローラーの表示を管理する
    public void UpdateTimerPresence(bool direction, bool isPaired, bool isReady, float timerValue)
    {
        // direction true means the left controller and false the right, as in TimerEffectHandler.
        if (direction)
        {
            // 未ペアリング
            if (!isPaired)
            {
                controllerModelLeft.SetActive(true);
                controllerReadyModelLeft.SetActive(false);
                controllerTimerLeftObj.SetActive(false);
            }
            else if (!isReady)
            {
                // 未操作状態
                controllerModelLeft.SetActive(false);
                controllerReadyModelLeft.SetActive(true);
                controllerTimerLeftObj.SetActive(false);
            }
            else
            {
                // 操作状態
                controllerModelLeft.SetActive(true);
                controllerReadyModelLeft.SetActive(false);
                controllerTimerLeftObj.SetActive(true);
                // Fill is clamped to 0..1; a full 45-second timer gives 1, and 22.5 seconds left
                // gives 0.5.
                var value = Mathf.Clamp01(timerValue);
                controllerTimerLeft.fillAmount = value;
            }
        }
        else
        {
            // Mirrors the left branch for the right-side objects.
            if (!isPaired)
            {
                // 未ペアリング
                controllerModelRight.SetActive(true);
                controllerReadyModelRight.SetActive(false);
                controllerTimerRightObj.SetActive(false);
            }
            else if (!isReady)
            {
                // 未操作状態
                controllerModelRight.SetActive(false);
                controllerReadyModelRight.SetActive(true);
                controllerTimerRightObj.SetActive(false);
            }
            else
            {
                // 操作状態
                controllerModelRight.SetActive(true);
                controllerReadyModelRight.SetActive(false);
                controllerTimerRightObj.SetActive(true);
                var value = Mathf.Clamp01(timerValue);
                controllerTimerRight.fillAmount = value;
            }
        }
    }

    // 操作入力時のエフェクト制御
    public void TimerEffectHandler(bool direction)
    {
        // Stops any pulse still running on that side first, so rapid presses never run two
        // coroutines on the same object.
        if (direction)
        {
            if (timerEffectLeft != null)
            {
                StopCoroutine(timerEffectLeft);
            }
            timerEffectLeft = TimerEffect(controllerTimerLeftEffectObj);
            StartCoroutine(timerEffectLeft);
        }
        else
        {
            if (timerEffectRight != null)
            {
                StopCoroutine(timerEffectRight);
            }
            timerEffectRight = TimerEffect(controllerTimerRightEffectObj);
            StartCoroutine(timerEffectRight);
        }
    }

    // 操作入力時のエフェクト
    IEnumerator TimerEffect(GameObject targetObject)
    {
        // The pulse lasts 0.2 s of frame time.
        float animationTImer = 0.2f;
        targetObject.transform.localScale = Vector3.one * 1.1f;
        while (animationTImer > 0)
        {
            // Scale grows as the timer runs down: 1.04 at 0.2, 1.17 at 0.1, and close to 1.3 near
            // 0.
            float scale = 1.0f + (0.3f - animationTImer * 1.3f);
            targetObject.transform.localScale = Vector3.one * scale;
            animationTImer -= Time.deltaTime;
            yield return null;
        }
        // Snaps back to 1 once the loop ends; a pulse stopped early skips this, but the next pulse
        // rescales the same object.
        targetObject.transform.localScale = Vector3.one;
    }
}
