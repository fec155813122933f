/*
 * Drives the device info view from system state and from firmware operation progress. OnEnable
 * waits for the view to load, then subscribes to SystemManager streams that decide whether the
 * HMD, controller and reset buttons are enabled, limited or disabled, and only then marks itself
 * ready. UpdateStart prepares the view for the chosen operation and polls upgrade progress every
 * 0.2 seconds. The poll hands off to coroutines that wait for the HMD to reconnect, move to the
 * next and finish screens, or show the failure screen. The other public methods forward to the
 * view, and ResumeUpdating waits until the presenter is ready.
 */
using System;
using System.Collections;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UniRx;
using static xrostellalink.XrostellalinkVR1;
using BuildAdapter;

public class DeviceInfoPresenter : MonoBehaviour
{
    [SerializeField] private DeviceInfoView view;

    #region Variable --------------------------------------------------------------

    /// <summary>
    /// Progress is read as a percentage; only readings above this value count as completion.
    /// </summary>
    private int progressBarMaxValue = 100;
    int getProgressvalue;
    bool getReconnectCableRequest;
    /// <summary>
    /// Passed to the view's text animation on every poll tick; the next and fail coroutines set it
    /// to true.
    /// </summary>
    bool isFinishAnimation = false;
    /// <summary>
    /// Mirrors the latest OpenHMD value; OnPointerUp ignores clicks while it is false.
    /// </summary>
    bool isHmdOpend = false;
    /// <summary>
    /// The active progress poll; a tick that ends polling disposes it itself.
    /// </summary>
    private IDisposable interval;

    private IDisposable openHmdDisposable;
    private IDisposable hmdUpgradeNotificationDisposable;
    private IDisposable ctrlUpgradeNotificationDisposable;
    private IDisposable resetNotificationDisposable;

    /// <summary>
    /// Set only after every subscription exists, so ResumeUpdating never drives the view before the
    /// presenter is wired up; it is cleared first thing in OnDisable.
    /// </summary>
    private bool isReadyPresenter;

    #endregion

    #region Life cycle ------------------------------------------------------------

    /// <summary>
    /// If the view hasn't loaded yet, the rest of this method runs on a later Update once
    /// ViewLoaded becomes true, so the screen may be enabled before its view is ready.
    /// </summary>
    async void OnEnable()
    {
        // Viewの初期化完了まで待つ
        await UniTask.WaitUntil(() => view.ViewLoaded, PlayerLoopTiming.Update);
        view.ReStructureGameOcject();

        // Presenterの初期化
        
        // 論理値：HMDが起動しているか
        openHmdDisposable = SystemManager.Instance.OpenHMD
            .DistinctUntilChanged()
            .TakeUntilDisable(this)
            .Subscribe(isOpneHMD =>
            {
                isHmdOpend = isOpneHMD;
                view.SetColor(isOpneHMD);
            })
            .AddTo(this);
        
        // HMDのファームウェアアップデートが可能なのかの通知
        hmdUpgradeNotificationDisposable = Observable
            .CombineLatest(
                SystemManager.Instance.OpenHMD.StartWith(false),
                SystemManager.Instance.HMDUpgradeNotification.StartWith(false),
                SystemManager.Instance.FirmwareUpdateLimitNotification.StartWith(false),
                (isOpen, isUpdate, isLimited) =>
                {
                    // StartWith(false) gives each source a first value, so CombineLatest emits
                    // Disable at once instead of waiting for all three sources. Limited is
                    // returned only when the update could otherwise run, so the button can still
                    // lead to the thermal limit screen.
                    if (isOpen && isUpdate)
                    {
                        // アップデート実行可能＋熱制限なし
                        if (!isLimited)
                        {
                            return DeviceButtonInteractable.Enable;
                        }
                        // アップデート実行可能＋熱制限あり（熱制限画面に遷移させるため）
                        else
                        {
                            return DeviceButtonInteractable.Limited;
                        }
                    }
                    else
                    {
                        return DeviceButtonInteractable.Disable;
                    }
                })
            .DistinctUntilChanged()
            .TakeUntilDisable(this)
            .Subscribe(state => { view.SetInteractableHmdObj(state); })
            .AddTo(this);
        
        // コントローラのファームウェアアップデートが可能なのかの通知
        ctrlUpgradeNotificationDisposable = Observable
            .CombineLatest(
                SystemManager.Instance.OpenHMD.StartWith(false),
                SystemManager.Instance.CtrlUpgradeNotification.StartWith(false),
                SystemManager.Instance.FirmwareUpdateLimitNotification.StartWith(false),
                SystemManager.Instance.IsSteamVRRunning.StartWith(false),
                (isOpen, isUpdate, isLimited, isSteamVRRunning) =>
                {
                    // The controller button also needs the fourth stream to be true; if any of the
                    // three conditions is false, the result is Disable whatever the limit flag
                    // says.
                    if (isOpen && isUpdate && isSteamVRRunning)
                    {
                        // アップデート実行可能＋熱制限なし
                        if (!isLimited)
                        {
                            return DeviceButtonInteractable.Enable;
                        }
                        // アップデート実行可能＋熱制限あり（熱制限画面に遷移させるため）
                        else
                        {
                            return DeviceButtonInteractable.Limited;
                        }
                    }
                    else
                    {
                        return DeviceButtonInteractable.Disable;
                    }
                })
            .DistinctUntilChanged()
            .TakeUntilDisable(this)
            .Subscribe(state => { view.SetInteractableCtrlObj(state); })
            .AddTo(this);
        
        // ResetのNotificationを取得する
        resetNotificationDisposable = SystemManager.Instance.ResetNotification
            .DistinctUntilChanged()
            .TakeUntilDisable(this)
            .Subscribe(isReset => { view.SetInteractableResetObj(isReset); })
            .AddTo(this);
        
        isReadyPresenter = true;
    }

    void OnDisable()
    {
        isReadyPresenter = false;
        
        // Each subscription is also ended by TakeUntilDisable and by AddTo when the object is
        // destroyed; disposing and nulling here keeps the fields clear for the next OnEnable.
        openHmdDisposable?.Dispose();
        hmdUpgradeNotificationDisposable?.Dispose();
        ctrlUpgradeNotificationDisposable?.Dispose();
        resetNotificationDisposable?.Dispose();

        openHmdDisposable = null;
        hmdUpgradeNotificationDisposable = null;
        ctrlUpgradeNotificationDisposable = null;
        resetNotificationDisposable = null;
        
        view.SetPulloutConenctDefaultText();
    }

    #endregion

    #region  private method -------------------------------------------------------

    /// <summary>
    /// Resets the bar to 0, then polls every 0.2 s. Polling ends on the first tick that sees a
    /// timeout, a negative value or a value above 100.
    /// </summary>
    private void StartProgressBarAndNextActiveObj(xrostellalink.XrostellalinkVR1.UpdateType updateType)
    {
        Log.Info("StartProgressBarAndNextActiveObj Start");
        // 進捗の表示
        view.SetProgress(0);
        isFinishAnimation = false;

        // 120秒経っても進まないならタイムアウト
        float startTime = Time.time;
        // The timeout applies only while progress reads exactly 0. If polling starts at Time.time
        // 10, a tick at 130.2 still reading 0 fails, while a tick reading any non-zero value skips
        // the check.
        float timeoutThreashold_sec = 120.0f;

        interval = Observable.Interval(TimeSpan.FromSeconds(0.20f))
            .Subscribe(_ =>
            {
                // コントローラで固まったように見せたいときは、SetTextAnimation関数のisFinishAnimationが単一でいいはず
                // なのにこうなっているのは、飽きるぐらいぐるぐるアニメーションするように見せるため
                view.SetTextAnimation(isFinishAnimation, 0.5f);

                // 更新中かどうかのチェック
                getProgressvalue = SHARPManager.Instance.GetUpgeradeProgress();

                // ケーブル再要求のチェック
                getReconnectCableRequest = SHARPManager.Instance.GetReconnectCableRequest();
                Log.Info($"GetProgressValue-{getProgressvalue}");
                // The display is capped at 95 while polling, so a reading of 98 shows 95; only the
                // completion branch shows the full bar.
                view.SetProgress(Math.Min(getProgressvalue, 95));

                // アップデート中で更新がまだゼロの場合、タイムアウトをチェック
                if (getProgressvalue == 0 && Time.time - startTime > timeoutThreashold_sec)
                {
                    // uiapi-syncletでのファームウェアアップデートフローが残っていたら初期化する
                    SHARPManager.Instance.SetHmdDetachRequest(false);
                    // ソフトウェアレベルのタイムアウトと判定する
                    Log.Error("Server Timeout.");
                    // Disposing inside the tick stops further ticks, so the failure coroutine
                    // starts only once.
                    StartCoroutine(OnFailActivity(updateType));
                    interval.Dispose();
                }
                else if (getProgressvalue < 0)
                {
                    // A negative reading fails at once, without waiting for the timeout.
                    StartCoroutine(OnFailActivity(updateType));
                    interval.Dispose();
                }
                // 進捗が100に達した時
                else if (getProgressvalue > progressBarMaxValue) // 進捗が100になっても、相手方のシーン遷移が完了していない可能性もあるので、１以上に設定
                {
                    // 進捗が整数値のため、値を強制的にプログレスバーが100になるように調整している
                    view.SetProgress(Math.Min(getProgressvalue, progressBarMaxValue));
                    // Reached only for readings above 100, such as 101; a reading of exactly 100
                    // falls to the else branch instead. The bar is set to 100 before waiting for
                    // the HMD to reconnect.
                    StartCoroutine(OnWaitConnect(updateType));
                    interval.Dispose();
                }
                else
                {
                    // ケーブルの抜き差しを促す
                    if (getReconnectCableRequest)
                    {
                        // The plug prompt follows the cable request flag on every tick that
                        // reaches this branch.
                        view.ShowHmdPlugViewWithout(true);
                    }
                    else
                    {
                        view.ShowHmdPlugViewWithout(false);
                    }
                    
                    // コントローラーのRF/RC書き込みを促す
                    // RF/RC/LC初期化のため以下の土台修正
                    if (updateType == xrostellalink.XrostellalinkVR1.UpdateType.CtrlUpdate)
                    {
                        // Controller updates show a press banner at exactly 30 (left) and 60
                        // (right). Between stages the banner is hidden and bottom info returns
                        // unless a cable reconnect is requested. Readings of 0 and 100 match no
                        // branch, so the views keep their last state.
                        if (0 < getProgressvalue && getProgressvalue < 30)
                        {
                            view.ShowCtrlPressView(false, CtrlFirmwareUpdateBannerView.ControllerType.Left);
                            if (!getReconnectCableRequest)
                            {
                                view.ShowBottomInfo(true);
                            }
                        }
                        else if (getProgressvalue == 30)
                        {
                            view.ShowCtrlPressView(true, CtrlFirmwareUpdateBannerView.ControllerType.Left);
                            view.ShowBottomInfo(false);
                        }
                        else if (30 < getProgressvalue && getProgressvalue < 60)
                        {
                            view.ShowCtrlPressView(false, CtrlFirmwareUpdateBannerView.ControllerType.Left);
                            if (!getReconnectCableRequest)
                            {
                                view.ShowBottomInfo(true);
                            }
                        }
                        else if (getProgressvalue == 60)
                        {
                            view.ShowCtrlPressView(true, CtrlFirmwareUpdateBannerView.ControllerType.Right);
                            view.ShowBottomInfo(false);
                        }
                        else if (60 < getProgressvalue && getProgressvalue < progressBarMaxValue)
                        {
                            view.ShowCtrlPressView(false, CtrlFirmwareUpdateBannerView.ControllerType.Left);
                            if (!getReconnectCableRequest)
                            {
                                view.ShowBottomInfo(true);
                            }
                        }
                    }
                }
            })
            .AddTo(this);
    }

    // HMD の再接続を待ち、120秒以内に接続されなければ失敗の画面に遷移する
    private IEnumerator OnWaitConnect(xrostellalink.XrostellalinkVR1.UpdateType updateType)
    {
        Log.Info("OnWaitConnect");
        // Adds Time.deltaTime each frame, so the 120 s limit counts game time while this coroutine
        // runs.
        float timer = 0;

        // Hide HMD and Ctrl UI.
        view.ShowHmdPlugView(false);
        if (updateType == xrostellalink.XrostellalinkVR1.UpdateType.CtrlUpdate)
        {
            view.ShowCtrlPressView(false, CtrlFirmwareUpdateBannerView.ControllerType.Left);
        }

        // If IsOpen is already true on entry, the wait is skipped and the next screen starts at
        // once.
        while (!SHARPManager.Instance.IsOpen())
        {
            // ケーブルの差し直しを待つ、120秒経っても差さらなかったら失敗とする
            if (timer > 120f)
            {
                StartCoroutine(OnFailActivity(updateType));
                yield break;
            }
            timer += Time.deltaTime;
            yield return null;
        }

        // ケーブルを再接続してくれたら
        StartCoroutine(OnNextActivity(updateType));
    }

    /// ケーブルの差し引きを待って次の画面へ移動する
    private IEnumerator OnNextActivity(xrostellalink.XrostellalinkVR1.UpdateType updateType)
    {
        Log.Info("OnNextActivity");
        yield return new WaitForSeconds(1.0f);

        // Marks the text animation finished before the view leaves the progress object.
        isFinishAnimation = true;

        // Hide HMD and Ctrl UI.
        view.ShowHmdPlugView(false);
        if (updateType == xrostellalink.XrostellalinkVR1.UpdateType.CtrlUpdate)
        {
            view.ShowCtrlPressView(false, CtrlFirmwareUpdateBannerView.ControllerType.Left);
        }

        view.TransitCurrentToNextObject();

        // ケーブルを外さなかった場合
        if (view.IsNotConnectPullOut())
        {
            // If the view reports no pull-out step, the flow ends at the next object and never
            // waits for the cable to be removed.
            yield break;
        }

        // Polls every frame with no time limit until IsOpen turns false, then waits one more
        // second before showing the finish object.
        while (SHARPManager.Instance.IsOpen())
        {
            Log.Info("ケーブルが抜かれるまで待機");
            yield return null;
        }

        yield return new WaitForSeconds(1.0f);
        view.TransitNextToFinishObject();
    }

    /// FW更新に失敗した時の処理
    private IEnumerator OnFailActivity(xrostellalink.XrostellalinkVR1.UpdateType updateType)
    {
        Log.Info("OnNextActivity");
        yield return new WaitForSeconds(1.0f);

        isFinishAnimation = true;

        // Hide HMD and Ctrl UI.
        view.ShowHmdPlugView(false);
        if (updateType == xrostellalink.XrostellalinkVR1.UpdateType.CtrlUpdate)
        {
            view.ShowCtrlPressView(false, CtrlFirmwareUpdateBannerView.ControllerType.Left);
        }

        // Shared by the zero-progress timeout, negative progress and the 120 s reconnect timeout.
        view.TransitCurrentToFailObject();
    }

    #endregion

    #region Method ----------------------------------------------------------------

    public void UpdateStart(int type)
    {
        // Only -1 to 2 pass; a value of 3, for example, throws before any view change.
        if (type < -1 || type > 2)
            throw new ArgumentOutOfRangeException("値は -1 ～ 2 の範囲でなければなりません。");

        xrostellalink.XrostellalinkVR1.UpdateType updateType = (xrostellalink.XrostellalinkVR1.UpdateType)type;
        // None returns without polling; the calls in DeviceInfoManager pass HMDUpdate, CtrlUpdate
        // or Reset.
        if (updateType == xrostellalink.XrostellalinkVR1.UpdateType.None)
        {
            return;
        }
        
        Log.Info("UpdateStart Start");
        switch (updateType)
        {
            case xrostellalink.XrostellalinkVR1.UpdateType.HMDUpdate:
                Log.Info("UpdateStart Start HMD");
                // The failure text is set here, before polling starts, so the fail screen shows
                // the HMD message if this update fails.
                view.SetMessageHmdFailureview();
                view.PresetTargetDeviceProgressObj(DeviceHomeButtonType.HMD, updateType);
                StartProgressBarAndNextActiveObj(updateType);
                break;
            case xrostellalink.XrostellalinkVR1.UpdateType.CtrlUpdate:
                Log.Info("UpdateStart Start Ctrl");
                view.SetMessageCtrlFailureview();
                view.PresetTargetDeviceProgressObj(DeviceHomeButtonType.Ctrl, updateType);
                StartProgressBarAndNextActiveObj(updateType);
                break;
            case xrostellalink.XrostellalinkVR1.UpdateType.Reset:
                Log.Info("UpdateStart Start Reset");
                // Reset sets no failure message, only its own progress preset.
                view.PresetTargetDeviceProgressObj(DeviceHomeButtonType.Reset, updateType);
                view.PresetResetProgressObj();
                StartProgressBarAndNextActiveObj(updateType);
                break;
        }

        Log.Info("UpdateStart finish");
        return;
    }

    public void OnPointerUp(string type)
    {
        // Ignores clicks while the last OpenHMD value was false; type strings other than the two
        // below do nothing.
        if (isHmdOpend == false) return; // ここだけ見るよりdisposeされてるので、デタッチされてるかどうかを見るのもあり

        if (type == "HMDVersion")
        {
            view.OpenHmDVersionDialog();
        }
        else if (type == "CTRLVersion")
        {
            view.OpenCtrlVersionDialog();
        }
    }

    public void OnReturnTop()
    {
        view.ReStructureGameOcject();
    }

    public void OnHmdUpdate()
    {
        view.EnterHmdProgress();
    }

    public void OnCtrlUpdate(bool onNext)
    {
        view.EnterCtrlProgress(onNext);
    }

    public void OnReset()
    {
        view.EnterResetProgress();
    }

    public void OnHmdUpdateTermalError()
    {
        view.SetHmdUpdateTermalError();
    }

    public void OnCtrlUpdateTermalError()
    {
        view.SetCtrlUpdateTermalError();
    }

    /// <summary>
    /// If the presenter isn't ready, this returns to the caller at once and shows the resume screen
    /// on a later Update, after OnEnable has made its subscriptions.
    /// </summary>
    public async void ResumeUpdating(UpdateType updateType)
    {
        // Presenterの初期化完了まで待つ
        await UniTask.WaitUntil(() => isReadyPresenter, PlayerLoopTiming.Update);
        view.ResumeUpdatingPresence(updateType);
    }

    #endregion
}
