/*
 * Polls the headset service and turns its state into UniRx streams that other screens subscribe
 * to. Every 100 ms CheckHMDStatus reads open state, tracking, upgrade, temperature and reset flags
 * through SHARPManager and publishes them; while the headset is open it also tracks the vrmonitor
 * process. Every second PollTargetProcess looks for the xrostellalinkserver process. It sets
 * IsXrostellalinkServerBoot three seconds after finding that process still running, and quits the
 * app once the process exits. The boot flag gates the per-frame ServiceStatus call and releases
 * WaitUntilDeficeInfoManager, which resumes a pending device update on the device info tab.
 */
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System;
using Cysharp.Threading.Tasks;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class SystemManager : MonoBehaviour
{
    /// <summary>
    /// The first instance to wake becomes Instance; later instances leave it unchanged.
    /// </summary>
    public static SystemManager Instance;

    ////イベントハンドラ一覧
    //これならEventActionで検索できる
    readonly Subject<bool> _openHmd = new Subject<bool>();
    /// <summary>
    /// HMDがOpenVRSDKを利用できるかイベント登録
    /// </summary>
    public IObservable<bool> OpenHMD => _openHmd;

    /// <summary>
    /// HMDが関連ランタイムを動作して良いか
    /// </summary>
    readonly BoolReactiveProperty _onChangehmdStatus = new BoolReactiveProperty();
    /// <summary>
    /// HMD機能ステータス変化イベント登録
    /// </summary>
    public IReactiveProperty<bool> OnChangeHmdStatus => _onChangehmdStatus;

    /// <summary>
    /// Subjects emit on every poll, even when the value repeats, unlike the BoolReactiveProperty
    /// fields, which notify only on a change.
    /// </summary>
    readonly Subject<bool> _hmdupgradeNotification = new Subject<bool>();
    /// <summary>
    /// ユニットの制御アップデートイベント登録
    /// </summary>
    public IObservable<bool> HMDUpgradeNotification => _hmdupgradeNotification;
    readonly Subject<bool> _ctrlupgradeNotification = new Subject<bool>();
    /// <summary>
    /// コントローラの制御アップデートイベント登録
    /// </summary>
    public IObservable<bool> CtrlUpgradeNotification => _ctrlupgradeNotification;
    readonly Subject<bool> _resetNotification = new Subject<bool>();
    /// <summary>
    /// ユニットのリセット変化イベント登録
    /// </summary>
    public IObservable<bool> ResetNotification => _resetNotification;
    /// <summary>
    /// Pushed only while an HMD or controller update is pending, and as false when the headset is
    /// closed; at other times subscribers get nothing new.
    /// </summary>
    readonly Subject<bool> _firmwareUpdateLimitNotification = new Subject<bool>();

    public IObservable<bool> FirmwareUpdateLimitNotification => _firmwareUpdateLimitNotification;

    //イベントハンドラ一覧
    /// <summary>
    /// トラッキング情報イベント
    /// </summary>
    readonly Subject<int> _trackingLevel = new Subject<int>();
    /// <summary>
    /// トラッキング情報イベント登録
    /// </summary>
    public IObservable<int> TrackingLevel => _trackingLevel;

    //イベントハンドラ一覧
    /// <summary>
    /// SteamVRが起動しているかどうか(2重起動検査用)
    /// </summary>
    readonly Subject<bool> _isSteamVRRunning = new Subject<bool>();
    /// <summary>
    /// SteamVRが起動しているかどうか(2重起動検査用)
    /// </summary>
    public IObservable<bool> IsSteamVRRunning => _isSteamVRRunning;

    /// <summary>
    /// Set from the luminance limitation bit on each poll, and false whenever the service is not
    /// open.
    /// </summary>
    readonly BoolReactiveProperty _onChangeTempStatus = new BoolReactiveProperty();
    /// <summary>
    /// 温度変化通知
    /// </summary>
    public IReactiveProperty<bool> OnChangeTempStatus => _onChangeTempStatus;

    /// <summary>
    /// Xrostellalink.exeが動作しているかどうか
    /// </summary>
    public bool IsXrostellalinkServerBoot { get; set; }

    /// <summary>
    /// SteamVRが動作しているかどうか
    /// </summary>
    public bool IsSteamVRBoot { get; set; }

    /// <summary>
    /// Xrostellalink.exeプロセス記録
    /// </summary>
    private int? trackedpid = null;

    /// <summary>
    /// Xrostellalink.exeプロセスのプロセス名
    /// </summary>
    private const string targetProcessName = "xrostellalinkserver";

    /// <summary>
    /// SteamVRプロセスのプロセス名
    /// </summary>
    private const string targetProcessNameSteamVR = "vrmonitor";

    /// <summary>
    /// 終了フラグ
    /// </summary>
    public bool isProcessFinish = false;

    /// <summary>
    /// プロセス管理
    /// </summary>
    private System.Diagnostics.Process process = null;

    /// <summary>
    /// SteamVRプロセス管理
    /// </summary>
    private System.Diagnostics.Process processSteamVR = null;

    private void Awake()
    {
        trackedpid = null;
        // The streams are tied to this object's lifetime in Awake, before any Start in the scene
        // can subscribe to them.
        InitializeSubjectDispose();
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void Start()
    {
        TabGroupManager.Instance.OnChangeTab(TabType.Home);

        this.UpdateAsObservable().Where(_ => IsXrostellalinkServerBoot).Subscribe(_ =>
        {
            // Runs every frame once the server boot flag is set; deltaTime is in seconds, so a
            // 0.016 s frame passes 16 ms.
            var servicestatus = SHARPManager.Instance.ServiceStatus(Time.deltaTime * 1000);

            //Xrostellalinkサンプル起動からリセットに飛ぶケース　もしくは、何かしら不具合が起きた時用
            if (servicestatus == -1)
            {
                // A -1 status reopens the service, and the call repeats every frame for as long as
                // -1 persists.
                SHARPManager.Instance.OpenHMD();
            }
        }).AddTo(this);

        // ObserveOnMainThread delivers each tick on Unity's main thread, where the device and
        // process calls are made.
        Observable.Interval(TimeSpan.FromMilliseconds(100))
            .ObserveOnMainThread()
            .Subscribe(_ =>
            {
                CheckHMDStatus();
            })
            .AddTo(this);

        Observable.Interval(TimeSpan.FromSeconds(1))
            .ObserveOnMainThread()
            .Subscribe(_ =>
            {
                PollTargetProcess();
            })
            .AddTo(this);

        // Started without awaiting; it waits for the boot flag on its own.
        WaitUntilDeficeInfoManager().Forget();
    }

    /// <summary>
    /// 指定のオブジェクトをアクティブかノンアクティブにする
    /// </summary>
    /// <param name="current"></param>
    /// <param name="next"></param>
    public static void ChangeActive(GameObject current, GameObject next)
    {
        // Deactivating first means that passing the same object twice leaves it active.
        current.SetActive(false);
        next.SetActive(true);
    }

    /// <summary>
    /// HMDの状態をチェックする
    /// </summary>
    private void CheckHMDStatus()
    {
        // Each poll takes one of two branches: open publishes live readings, and closed publishes
        // resting values and checks for a pending reset.
        if (SHARPManager.Instance.IsOpen())
        {
            //SDKの起動が正常
            _openHmd.OnNext(true);

            //トラッキング精度の更新
            _trackingLevel.OnNext(SHARPManager.Instance.GetTrackingLevel());

            //hmdのステータスを更新
            _onChangehmdStatus.Value = true;

            //ユニットのアップデートイベント
            bool tmpUpdateFlag = false;

            //本体アップデートがある時は通知する
            if (SHARPManager.Instance.UpgradeNotificationHMD())
            {
                tmpUpdateFlag |= true;
                _hmdupgradeNotification.OnNext(true);
            }
            else
            {
                _hmdupgradeNotification.OnNext(false);
            }

            //コントローラアップデートがある時は通知する
            if (SHARPManager.Instance.UpgradeNotificationTCCtrl())
            {
                tmpUpdateFlag |= true;
                _ctrlupgradeNotification.OnNext(true);
            }
            else
            {
                _ctrlupgradeNotification.OnNext(false);
            }

            // The reset notification is always false while the service is open; only the closed
            // branch can report true.
            _resetNotification.OnNext(false);

            //アップデート可能か温度上昇の有無か調べる
            if (tmpUpdateFlag == true)
            {
                // Read only while an HMD or controller update is pending.
                if (SHARPManager.Instance.IsFirmwareUpdateLimitation())
                {
                    _firmwareUpdateLimitNotification.OnNext(true);
                }
                else
                {
                    _firmwareUpdateLimitNotification.OnNext(false);
                }
            }

            //温度上昇リミッターcheck
            if (SHARPManager.Instance.IsLuminamceLimitation())
            {
                _onChangeTempStatus.Value = true;
            }
            else
            {
                _onChangeTempStatus.Value = false;
            }

            // vrmonitor is tracked only while the run status allows OpenVR: a held process is
            // checked for exit, a missing one is searched for, and any other case clears the
            // handle.
            bool isRun = SHARPManager.Instance.IsHmdRunStatusOpenVR();

            //0番目のプロセス名がSteamVRだったらIsSteamVRBootフラグを立てる
            if (isRun && processSteamVR != null)
            {
                // An exited process is dropped, so the next poll searches for it again by name.
                if (processSteamVR.HasExited)
                {
                    processSteamVR = null;
                    IsSteamVRBoot = false;
                }
                else
                {
                    IsSteamVRBoot = true;
                }
            }
            else if (isRun && processSteamVR == null)
            {
                // GetFirstProcessByName returns null when no such process is running, which leaves
                // IsSteamVRBoot false.
                processSteamVR = GetFirstProcessByName(targetProcessNameSteamVR);
                IsSteamVRBoot = processSteamVR != null;
            }
            else
            {
                processSteamVR = null;
                IsSteamVRBoot = false;
            }

            // Published on every poll, even when unchanged.
            _isSteamVRRunning.OnNext(IsSteamVRBoot);
            return;
        }

        // The service is not open, so every stream gets its resting value, with tracking level 0.
        _onChangehmdStatus.Value = false;
        _onChangeTempStatus.Value = false;
        _openHmd.OnNext(false);
        _trackingLevel.OnNext(0);
        _hmdupgradeNotification.OnNext(false);
        _ctrlupgradeNotification.OnNext(false);
        _firmwareUpdateLimitNotification.OnNext(false);

        // The reset bit is read only here, so a reset can be reported only while the service is
        // not open.
        if (SHARPManager.Instance.ResetNotificationHMD() == true)
        {
            _resetNotification.OnNext(true);
        }
        else
        {
            _resetNotification.OnNext(false);
        }

        //SteamVRのプロセスが残っていたらNULLを代入
        processSteamVR = null;
        // Any held vrmonitor handle is dropped; it is searched for again once the service opens.
        IsSteamVRBoot = false;

        _isSteamVRRunning.OnNext(IsSteamVRBoot);
    }

    /// <summary>
    /// Subjectのデータを破棄する
    /// </summary>
    private void InitializeSubjectDispose()
    {
        //イベント参照先の初期化
        _openHmd.AddTo(this);
        _onChangehmdStatus.AddTo(this);
        _hmdupgradeNotification.AddTo(this);
        _ctrlupgradeNotification.AddTo(this);
        _resetNotification.AddTo(this);
        _firmwareUpdateLimitNotification.AddTo(this);
        _trackingLevel.AddTo(this);
        _isSteamVRRunning.AddTo(this);
        _onChangeTempStatus.AddTo(this);
    }

    private async UniTask WaitUntilDeficeInfoManager()
    {
        // Waits frame by frame, with no timeout, until the delayed flag from PollTargetProcess
        // turns true.
        await UniTask.WaitUntil(() => { return IsXrostellalinkServerBoot; }, PlayerLoopTiming.Update);

        //本体とコントローラの状態を取得
        UpdateType mode;
        // Run modes 1 to 3 mean an update is in progress; any other mode ends the method without
        // changing tabs.
        if (SHARPManager.Instance.IsHmdRunModeAnyUpdate(out mode))
        {
            TabGroupManager.Instance.OnChangeTab(TabType.DeviceInfo);
            //アップデートモードであればデバイス情報を更新させる(2重起動時は実行されない)
            await UniTask.WaitUntil(() => DeviceInfoManager.Instance != null, PlayerLoopTiming.Update);
            // Waits until DeviceInfoManager.Instance is set, then hands it the mode read above.
            DeviceInfoManager.Instance.OnResumeUpdating(mode);
        }
    }

    /// <summary>
    /// アプリケーションプロセスの親子関係を管理するサーバーアプリケーションがKILLされていないかチェックする
    /// </summary>
    private void PollTargetProcess()
    {
        //子プロセス未登録
        if (trackedpid == null)
        {
            // Runs once a second until the server is found, taking the first process listed under
            // that name.
            process = GetFirstProcessByName(targetProcessName);

            //起動中のプロセスを検出したとき
            if (process != null)
            {
                //プロセスIDを記録
                trackedpid = process.Id;
                //プロセス起動中をフラグセット
                SetBootFlagAfterDelayAsync().Forget();
            }
        }
        //子プロセス追跡中
        else
        {
            // Once tracking has begun, an exited server, or any exception thrown by HasExited
            // itself, quits the application through the catch below.
            try
            {
                //子プロセスが動作中ではなくなっていたら
                if (process.HasExited)
                {
                    //例外処理へGo
                    throw new Exception("lost xrostellalinkserver");
                }
            }
            //親プロセスが致命的なエラーで終了したらアプリケーションを終了する
            catch (Exception)
            {
                QuitUnity();
            }
        }
    }

    /// <summary>
    /// Unity終了前処理
    /// </summary>
    private void QuitUnity()
    {
        // The service is closed before Application.Quit, and the close result is ignored.
        SHARPManager.Instance.CloseHMD();
        Application.Quit();
    }

    /// <summary>
    /// アプリケーションの封じ込め処理
    /// </summary>
    private void OnDestroy()
    {
        // Clearing trackedpid stops the tracked branch of PollTargetProcess; the interval
        // subscriptions are disposed with this object through AddTo.
        trackedpid = null;
    }

    /// <summary>
    /// プロセス名からプロセスを検索して返すユーティリティメソッド
    /// </summary>
    /// <param name="processName"></param>
    /// <returns></returns>
    private Process GetFirstProcessByName(string processName)
    {
        // FirstOrDefault returns null when no process has that name; when there are several, the
        // one GetProcessesByName lists first is used.
        return Process.GetProcessesByName(processName).FirstOrDefault();
    }

    //起動完全完了を3秒後に設定
    private async UniTaskVoid SetBootFlagAfterDelayAsync()
    {
        // A three-second grace period before the server counts as booted.
        await UniTask.Delay(3000);  // 3000ミリ秒 = 3秒

        // If the server exits during the delay, the flag stays false, and the next
        // PollTargetProcess tick sees the exit and quits.
        if (process.HasExited == false)
        {
            IsXrostellalinkServerBoot = true;
        }
    }
}
