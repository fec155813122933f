/*
 * Binds HomeView to HomeManager, SystemManager and SHARPManager. Start subscribes once to HMD and
 * temperature status, to the controller requests from HomeManager, and to the slider and audio
 * preview settings. OnEnable rebuilds the HMD, update banner and tracking subscriptions, and
 * OnDisable disposes them. Slider changes made in the view go to HomeSliderModel or straight to
 * SHARPManager. Device values are read back into the view.
 */
using System;
using BuildAdapter;
using Cysharp.Threading.Tasks;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

/// <summary>
/// 設定画面にメインの処理を担っています
/// </summary>
public class HomePresenter : MonoBehaviour
{
    [SerializeField]
    private HomeView view;
    [SerializeField]
    private HomeSliderModel homeSliderModel;

    private IDisposable openHmdDisposable;

    private IDisposable hmdUpdateNotificationDisposable;

    private IDisposable ctrlUpdateNotificationDisposable;

    private IDisposable trackingLevelDisposable;

    /// <summary>
    /// Reading HomeManager.Instance here relies on its Awake having already assigned it.
    /// </summary>
    private void Start()
    {
        // 熱停止かそうでない状態か
        SystemManager.Instance.OnChangeHmdStatus
            .Subscribe((isOpen) =>
            {
                OnChangeHMDStatusCallback(isOpen);
            })
            .AddTo(this);
        SystemManager.Instance.OnChangeTempStatus
            .Subscribe((isLimited) =>
            {
                OnChangeTempStatusCallback(isLimited);
            })
            .AddTo(this);

        // コントローラ
        HomeManager.Instance.OnMainObjShowRequest
            .Subscribe(_ => view.ShowMainObj())
            .AddTo(this);
        HomeManager.Instance.OnClosePairringRequest
            .Subscribe(_ => view.ClosePairingView())
            .AddTo(this);

        HomeManager.Instance.OnControllerExplanetionRequest
            .Subscribe((isOn) => view.SetControllerExplanationPresence(isOn))
            .AddTo(this);
        // Maps a CtrlState to view calls. A pair state of None with connect Out passes (false,
        // 0.38f, true, false). A pair state of None with any other connect passes (true, 1.0f,
        // true, false). Any paired state passes (false, 0.38f, false, true).
        HomeManager.Instance.OnControllerConnectRequest
            .Subscribe((ctrlState) =>
            {
                var pairType = ctrlState.pairType;
                var connectType = ctrlState.connectType;
                if (pairType == CtrlStateType.None)
                {
                    if (connectType == CtrlStateType.Out) view.SetControllerConnectPresence(false, 0.38f, true, false);
                    else view.SetControllerConnectPresence(true, 1.0f, true, false);
                }
                else
                {
                    view.SetControllerConnectPresence(false, 0.38f, false, true);
                }

                // None/Out clears both panels. Every other state redraws each side from the
                // current battery, pair and connect getters.
                if (ctrlState.pairType == CtrlStateType.None && connectType == CtrlStateType.Out)
                {
                    view.SetControllerStateReset(Ctrl.Left);
                    view.SetControllerStateReset(Ctrl.Right);
                }
                else
                {
                    view.SetControllerStatePresence(
                        Ctrl.Left,
                        HomeManager.Instance.L_battery,
                        HomeManager.Instance.L_pair,
                        HomeManager.Instance.L_connect);
                    view.SetControllerStatePresence(
                        Ctrl.Right,
                        HomeManager.Instance.R_battery,
                        HomeManager.Instance.R_pair,
                        HomeManager.Instance.R_connect);
                }
            })
            .AddTo(this);

        // 音量と光量
        SetOnChangeSystemLightVolumeCallback();
        // The sound volume is polled every frame while the device is open. DistinctUntilChanged
        // passes on only changed values to the sound slider.
        SetOnChangeSystemSoundVolumeCallback();

        // 試聴音設定
        SetAudioPreviewSetting();
    }

    private async void OnEnable()
    {
        // Waits until the view is assigned, because every handler below calls into it.
        await UniTask.WaitUntil(() => view != null, PlayerLoopTiming.LastUpdate);

        openHmdDisposable = SystemManager.Instance.OpenHMD
                    .DistinctUntilChanged()
                    .TakeUntilDisable(this)
                    .Subscribe((isOpen) =>
                    {
                        view.SetHmdConnectionPresence(isOpen);
                    })
                    .AddTo(this);

        // StartWith(false) on each source lets CombineLatest emit at once instead of waiting for
        // all of them. IsPairing is not a stream, so it is read only when one of the combined
        // sources emits.
        hmdUpdateNotificationDisposable = SystemManager.Instance.OpenHMD
                    .StartWith(false)
                    .CombineLatest(
                        SystemManager.Instance.HMDUpgradeNotification.StartWith(false),
                        SystemManager.Instance.FirmwareUpdateLimitNotification.StartWith(false),
                        (isOpen, isUpdate, isLimited) =>
                            isOpen && isUpdate && !isLimited && !HomeManager.Instance.IsPairing
                    )
                    .DistinctUntilChanged()
                    .TakeUntilDisable(this)
                    .Subscribe((isVisible) =>
                    {
                        view.SetHmdUpdateBnnerPresence(isVisible);
                    })
                    .AddTo(this);

        // The controller banner also needs SteamVR running and both controllers paired. IsPairing
        // and IsCtrPair are re-read only when one of the four streams emits.
        ctrlUpdateNotificationDisposable = SystemManager.Instance.OpenHMD
                    .StartWith(false)
                    .CombineLatest(
                        SystemManager.Instance.CtrlUpgradeNotification.StartWith(false),
                        SystemManager.Instance.FirmwareUpdateLimitNotification.StartWith(false),
                        SystemManager.Instance.IsSteamVRRunning.StartWith(false),
                        (isOpen, isUpdate, isLimited, isSteamVRRunning) =>
                            isOpen && isUpdate && !isLimited && isSteamVRRunning && !HomeManager.Instance.IsPairing && HomeManager.Instance.IsCtrPair
                    )
                    .DistinctUntilChanged()
                    .TakeUntilDisable(this)
                    .Subscribe((isVisible) =>
                    {
                        view.SetCtrlUpdateBnnerPresence(isVisible);
                    })
                    .AddTo(this);

        trackingLevelDisposable = SystemManager.Instance.TrackingLevel
                    .DistinctUntilChanged()
                    .TakeUntilDisable(this)
                    .Subscribe((trackingLevel) =>
                    {
                        // Any nonzero tracking level counts as tracking.
                        var isTracking = trackingLevel != 0;
                        view.SetTrackingStateText(isTracking);
                    })
                    .AddTo(this);
    }

    private void OnDisable()
    {
        openHmdDisposable?.Dispose();
        openHmdDisposable = null;
        hmdUpdateNotificationDisposable?.Dispose();
        hmdUpdateNotificationDisposable = null;
        ctrlUpdateNotificationDisposable?.Dispose();
        ctrlUpdateNotificationDisposable = null;
        trackingLevelDisposable?.Dispose();
        trackingLevelDisposable = null;
    }

    /// <summary>
    /// PCの明るさの変更を反映する
    /// </summary>
    private void SetOnChangeSystemLightVolumeCallback()
    {
        // The current value is skipped on subscribe. Each later change redraws the slider from the
        // device value read back through Light_GetValue, not from the emitted count.
        homeSliderModel.LightSliderCount
            .SkipLatestValueOnSubscribe()
            .Subscribe(_ => view.SetLightSliderValue(SHARPManager.Instance.Light_GetValue()))
            .AddTo(this);

        // The model clamps the value before writing it to the device.
        view.OnLightSliderChanged += x => homeSliderModel.SetLightSliderCount(x);
    }

    /// <summary>
    /// 音量設定の切り替え通知に対し、通知をハンドリングするコールバックを登録する。
    /// </summary>
    private void SetOnChangeSystemSoundVolumeCallback()
    {
        // 毎フレーム監視
        this.UpdateAsObservable()
            .Where(_ => SHARPManager.Instance.IsOpen())
            .Select(_ => SHARPManager.Instance.Sound_GetVolume())
            .DistinctUntilChanged()
            .Subscribe(value => view.SetSoundSliderValue(value))
            .AddTo(this);

        // Slider moves go to the model, which clamps them to 0–1 and writes them to the device.
        // The per-frame poll then reflects the device value.
        view.OnSoundSliderChanged += x => homeSliderModel.SetSoundSliderCount(x);
    }

    /// <summary>
    /// 試聴音設定の初期値を反映し、パネルボタン操作を登録する。
    /// </summary>
    private void SetAudioPreviewSetting()
    {
        // HMDの開閉状態を監視し、試聴音設定の初期値を反映する
        SystemManager.Instance.OpenHMD
            .DistinctUntilChanged()
            .Subscribe(isOpen =>
            {
                // A closed HMD shows preview as disabled without querying the device.
                var enabled = isOpen ? SHARPManager.Instance.Audio_GetEnablePreview() : false;
                view.SetAudioPreviewSetting(enabled);
            }).AddTo(this);

        // View の操作イベントからモデルを更新する
        view.OnAudioPreviewSettingChanged += x =>
        {
            // Written straight to the device without going through the model.
            SHARPManager.Instance.Audio_SetEnablePreview(x);
        };
    }

    /// <summary>
    /// ステータスの再取得
    /// </summary>
    private void OnChangeHMDStatusCallback(bool open)
    {
        // Any HMD status change re-reads the light level, whatever the open flag says.
        view.SetLightSliderValue(SHARPManager.Instance.Light_GetValue());
    }

    private void OnChangeTempStatusCallback(bool isLimited)
    {
        // A limited temperature shows the light slider at 0 with 0.38f and false. Otherwise it
        // shows the device value with 1f and true.
        if (isLimited)
        {
            view.SetLightSliderPresence(0f, 0.38f, false);
        }
        else
        {
            view.SetLightSliderPresence(SHARPManager.Instance.Light_GetValue(), 1f, true);
        }
    }
}
