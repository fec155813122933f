/*
 * Gates the controller firmware update behind a check for each paired controller. On enable it
 * reads pairing from SHARPManager, initializes the view, and starts a 30 ms poll. The poll detects
 * new presses of X for the left side and A for the right, and reads battery levels. A new press
 * refills that side's 45-second timer and fires the view's pulse effect. Each frame, Update counts
 * the timers down, recomputes readiness, and sets the update button and caption. A side is ready
 * when it is unpaired, or when its timer is running and its battery is above 29.
 */
using System;
using UniRx;
using UnityEngine;

/// <summary>
/// コントローラーアップデート確認プレゼンター
/// </summary>
public class CtrlUpdateConfirmPresenter : MonoBehaviour
{
    [SerializeField] CtrlUpdateConfirmView ctrlUpdateConfirmView;
    /// <summary>
    /// Holds the polling subscription so that OnDisable can dispose it.
    /// </summary>
    IDisposable intervalDisposable;

    //コントローラー状態管理
    float leftTimer = 0;
    float rightTimer = 0;
    int batValueLeft = 0;
    int batValueRight = 0;
    bool isPairedLeft = false;
    bool isPairedRight = false;

    bool isLeftReady = false;
    bool isRightReady = false;
    bool isLeftBatReady = false;
    bool isRightBatReady = false;
    bool isUpdateReady = false;

    /// <summary>
    /// Seconds that one press keeps a side ready; the view's gauge shows the remaining timer
    /// divided by this value.
    /// </summary>
    const float TIMER_MAX = 45;

    Action<bool> OnPressControllerButton;

    /// <summary>
    /// Last polled press state for each side, so only a change from released to pressed counts as a
    /// new press.
    /// </summary>
    bool preIsPressLeft = false;
    bool preIsPressRight = false;

    void OnEnable()
    {
        isPairedLeft = false;
        isPairedRight = false;
        leftTimer = 0;
        rightTimer = 0;

        // Routes new presses to the view's pulse effect, with true for left and false for right.
        OnPressControllerButton = ctrlUpdateConfirmView.TimerEffectHandler;

        // ペアリングの有無確認
        if (SHARPManager.Instance.TCCtrlGetStatus("is_pair_left") == 1)
        {
            isPairedLeft = true;
        }

        if (SHARPManager.Instance.TCCtrlGetStatus("is_pair_right") == 1)
        {
            isPairedRight = true;
        }


        // 画面初期化
        ctrlUpdateConfirmView.InitializeView(isPairedLeft, isPairedRight);

        // With no controller paired there is nothing to check, so the update is offered at once.
        if (!isPairedLeft && !isPairedRight)
        {
            isUpdateReady = true;
            ctrlUpdateConfirmView.UpdateCenterCaption(XrostellalinkCaption.UpdateCtrcCenterCommon);
        }
        else
        {
            ctrlUpdateConfirmView.UpdateCenterCaption(XrostellalinkCaption.ControllerOperate);
        }

        // Polls every 30 ms; TakeUntilDisable ends the poll when this component is disabled, and
        // AddTo disposes it when it is destroyed.
        intervalDisposable = Observable.Interval(TimeSpan.FromMilliseconds(30)).TakeUntilDisable(this).Subscribe(_ =>
        {
            // Observable.TakeUntilDisableは、generateがUnityEngine.Behaviourの派生オブジェクトかつenable状態の場合に処理が通知される拡張
            // Behaviour無しの場合はDisposeを明示的に呼ぶ
            if (isPairedLeft)
            {
                // トリガー
                if (SHARPManager.Instance.TCCtrlGetStatus("is_press_x") == 1)
                {
                    // Holding X fires only once, because the timer is refilled only on a
                    // released-to-pressed change; a button held for 2 s still empties the gauge 45
                    // s after the first press.
                    if (!preIsPressLeft) 
                    {
                        OnPressControllerButton(true);
                        leftTimer = TIMER_MAX;
                    }
                    preIsPressLeft = true;
                }
                else
                {
                    preIsPressLeft = false;
                }
                // バッテリー残量
                batValueLeft = SHARPManager.Instance.TCCtrlGetStatus("is_pair_left_battery");
            }
            // Same edge detection as the left side, using A.
            if (isPairedRight)
            {
                // トリガー
                if (SHARPManager.Instance.TCCtrlGetStatus("is_press_a") == 1)
                {
                    if (!preIsPressRight) 
                    { 
                        OnPressControllerButton(false);
                        rightTimer = TIMER_MAX; 
                    }
                    preIsPressRight = true;
                }
                else
                {
                    preIsPressRight = false;
                }
                // バッテリー残量
                batValueRight = SHARPManager.Instance.TCCtrlGetStatus("is_pair_right_battery");
            }
        }).AddTo(this);
    }

    private void OnDisable()
    {
        // Stops the poll and drops the view handler, so no press reaches the view while it is
        // hidden.
        intervalDisposable?.Dispose();
        intervalDisposable = null;
        OnPressControllerButton = null;
    }

    /// <summary>
    /// Timers run on frame time; at 30 fps each frame takes off about 0.033, so a full 45 s timer
    /// empties after about 1350 frames.
    /// </summary>
    void Update()
    {
        // タイマーが動いてない場合、未入力状態
        if (leftTimer > 0)
        {
            leftTimer -= Time.deltaTime;
        }

        if (rightTimer > 0)
        {
            rightTimer -= Time.deltaTime;
        }

        // コントローラーの操作状態を確認する
        CheckPressReady();

        // バッテリー残量を確認する
        CheckBatteryReady();

        // アップデート準備完了を確認する
        CheckUpdateReady();

        // ボタン有効化状況を画面に反映させる
        ctrlUpdateConfirmView.EnableUpdateButton(isUpdateReady);

        // 確認文の表示を更新する
        if (isUpdateReady)
        {
            // Caption priority: when everything is ready the confirm text shows; when a press is
            // missing the operate prompt shows; when both presses are done but a battery is at 29
            // or below, OnCtrlUpdate(false) is called on every frame while that holds.
            ctrlUpdateConfirmView.UpdateCenterCaption(XrostellalinkCaption.UpdateConfirmCommon);
        }
        else if (!isLeftReady || !isRightReady)
        {
            ctrlUpdateConfirmView.UpdateCenterCaption(XrostellalinkCaption.ControllerOperate);
        }
        else if (!isLeftBatReady || !isRightBatReady)
        {
            DeviceInfoManager.Instance.OnCtrlUpdate(false);
        }

        // コントローラの表示状態（ペアリング状態、操作準備状態、操作ゲージ）を更新する
        ctrlUpdateConfirmView.UpdateTimerPresence(true, isPairedLeft, isLeftReady, leftTimer / TIMER_MAX);
        ctrlUpdateConfirmView.UpdateTimerPresence(false, isPairedRight, isRightReady, rightTimer / TIMER_MAX);

    }

    // コントローラーのトリガーが操作されているかの判定を行う
    void CheckPressReady()
    {
        // An unpaired side counts as ready so that it never blocks the update.
        isLeftReady = isPairedLeft ? leftTimer > 0 : true;
        isRightReady = isPairedRight ? rightTimer > 0 : true;
    }

    // コントローラーのバッテリー残量の確認を行う
    void CheckBatteryReady()
    {
        // A battery reading must be 30 or more, so 29 blocks the update; a reading stays 0 until
        // the first poll on a fresh component.
        isLeftBatReady = isPairedLeft ? batValueLeft > 29 : true;
        isRightBatReady = isPairedRight ? batValueRight > 29 : true;
    }

    // アップデートが可能かの判定を行う
    void CheckUpdateReady()
    {
        var leftComp = isLeftReady && isLeftBatReady;
        var rightComp = isRightReady && isRightBatReady;

        // Both sides must pass both checks.
        isUpdateReady = leftComp && rightComp;
    }
}
