/*
 * Tracks the left and right controller pair, connect, battery and charging status and publishes it
 * to the settings view as observable streams. After SteamVR reports running, it polls the device
 * about once a second. Each poll takes a snapshot of eight status queries, derives a pair state
 * and a connect state from it, and publishes them as a CtrlState. The snapshot is skipped when
 * SteamVR is not booted. When SteamVR stops, the HMD closes or a connection is cancelled, the
 * state is reset to None/Out. Button handlers send pairing, stop and dispair commands to
 * SHARPManager and toggle IsPairing. A presenter reads the getters below when a CtrlState arrives.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BuildAdapter;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;

/// <summary>
/// 設定画面にメインの処理を担っています
/// </summary>
public class HomeManager : MonoBehaviour
{
    /// <summary>
    /// Each field holds the raw integer returned by TCCtrlGetStatus. The bool getters treat exactly
    /// 1 as true, so any other value reads as not paired or not connected.
    /// </summary>
    private int l_pair_battery;                                     // 左コントローラのバッテリー残量
    private int r_pair_battery;                                     // 右コントローラのバッテリー残量
    private int l_pair;                                             // 左コントローラのペア状態
    private int r_pair;                                             // 右コントローラのペア状態
    private int l_connect;                                          // 左コントローラの繋がり状態
    private int r_connect;                                          // 右コントローラの繋がり状態
    private int l_charging;                                         // 左コントローラの充電状態
    private int r_charging;                                         // 右コントローラの充電状態
    /// <summary>
    /// Set true only when both sides report paired after a snapshot. It is cleared when SteamVR
    /// stops or the controller service is turned off.
    /// </summary>
    private bool isCtrpair = false;                                 // コントローラのペア状態

    /// <summary>
    /// The last derived states. They are published at enable when SteamVR is booted, and after
    /// every snapshot except the first one following a SteamVR start.
    /// </summary>
    [SerializeField]
    private CtrlStateType ctrlPairStateType = CtrlStateType.None;   // コントローラの状態
    [SerializeField]
    private CtrlStateType ctrlConnectStateType = CtrlStateType.Out; // コントローラの状態

    private readonly Subject<int> _onMainObjShowRequest = new();
    private readonly Subject<int> _onClosePairringRequest = new();
    private readonly Subject<bool> _onControllerExplanetionRequest = new();
    private readonly Subject<CtrlState> _onControllerConnectRequest = new();

    private object lockObj = new object();
    /// <summary>
    /// Admits one status query at a time. The eight queries of a snapshot are started together but
    /// reach TCCtrlGetStatus one after another.
    /// </summary>
    private readonly SemaphoreSlim _ctrlGate = new SemaphoreSlim(1, 1);

    public IObservable<int> OnMainObjShowRequest => _onMainObjShowRequest;
    public IObservable<int> OnClosePairringRequest => _onClosePairringRequest;
    public IObservable<bool> OnControllerExplanetionRequest => _onControllerExplanetionRequest;
    public IObservable<CtrlState> OnControllerConnectRequest => _onControllerConnectRequest;

    public int L_battery => l_pair_battery;
    public int R_battery => r_pair_battery;
    public bool L_pair => l_pair == 1;
    public bool R_pair => r_pair == 1;
    public bool L_connect => l_connect == 1;
    public bool R_connect => r_connect == 1;
    public bool IsCtrPair => isCtrpair;

    public bool reconnect { get; set; }             // 接続リトライ
    public bool IsPairing { get; set; }             // ペアリングか

    private IDisposable steamvrRunningDisposable;

    private IDisposable openHmdDisposable;

    private CancellationTokenSource pairCts;

    private CancellationTokenSource connectCts;

    public static HomeManager Instance;
    private void Awake()
    {
        // The first instance to wake keeps the static slot, and later instances do not replace it.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private async void OnEnable()
    {
        // Waits, checking at the end of each frame, until SystemManager exists, because every
        // subscription below reads from it.
        await UniTask.WaitUntil(() => SystemManager.Instance != null, PlayerLoopTiming.LastUpdate);
        // New token sources are created on each enable, and OnDisable cancels and disposes them.
        pairCts = new CancellationTokenSource();
        connectCts = new CancellationTokenSource();

        openHmdDisposable = SystemManager.Instance.OpenHMD
                                .DistinctUntilChanged()
                                .TakeUntilDisable(this)
                                .Subscribe((isOpen) =>
                                {
                                    if (isOpen == false)
                                    {
                                        // Closing the HMD re-enables the Home tabs and publishes
                                        // None/Out.
                                        OutOfControllerService();
                                    }
                                })
                                .AddTo(this);

        // STEAMVRが起動していればコントローラの状態を更新
        // 起動していない場合接続なしで更新
        if (SystemManager.Instance.IsSteamVRBoot)
        {
            CtrlStateActiveObj(ctrlPairStateType, ctrlConnectStateType);
        }
        else
        {
            CtrlStateActiveObj(CtrlStateType.None, CtrlStateType.Out);
        }

        // Switch disposes the previous inner stream on each change. When SteamVR stops, the Empty
        // stream replaces the interval and polling ends. When it starts, the first tick comes
        // about 3 seconds later: a 2 second delayed subscription plus the 1 second interval.
        steamvrRunningDisposable = SystemManager.Instance.IsSteamVRRunning
        .DistinctUntilChanged()
        .Select(isRunning =>
        {
            if (isRunning)
            {
                _onControllerExplanetionRequest.OnNext(false);
                return Observable
                    .Interval(TimeSpan.FromMilliseconds(1000))
                    .DelaySubscription(TimeSpan.FromSeconds(2));   // STEAMVR 起動後にコントロール状態など接続要求を送る
            }
            else
            {
                // Marks the next snapshot as the first again, so the first poll after a restart
                // only refreshes the fields and does not publish a state.
                FetchControllerSnapshotAsyncFirstTime = true;
                isCtrpair = false;
                IsPairing = false;
                if (SHARPManager.Instance.IsOpen())
                {
                    _onControllerExplanetionRequest.OnNext(true);
                }
                CtrlStateActiveObj(CtrlStateType.None, CtrlStateType.Out);
                return Observable.Empty<long>();
            }
        })
        .Switch()
        .ObserveOnMainThread()
        .TakeUntilDisable(this)
        .Subscribe(async _ =>
        {
            // A destroyed Unity object compares equal to null, so ticks that arrive after
            // destruction are ignored.
            if (this == null) return;
            if (SystemManager.Instance.IsSteamVRBoot)
            {
                await FetchControllerSnapshotAsync(connectCts.Token);
                isCtrpair = (l_pair == 1 && r_pair == 1);
                // The first snapshot is not published. From the second tick on, each snapshot is
                // pushed to the view.
                if(FetchControllerSnapshotAsyncFirstTime == false)
                {
                    CtrlStateActiveObj(ctrlPairStateType, ctrlConnectStateType);
                }
                FetchControllerSnapshotAsyncFirstTime = false;
            }
        }, ex =>
        {
            Log.Error(ex.ToString());
        })
        .AddTo(this);
    }

    private void OnDisable()
    {
        steamvrRunningDisposable?.Dispose();
        steamvrRunningDisposable = null;
        openHmdDisposable?.Dispose();
        openHmdDisposable = null;
        // Cancelling makes any snapshot in flight stop at its next token check. The resulting
        // OperationCanceledException is caught and logged in FetchControllerSnapshotAsync.
        if (pairCts != null)
        {
            pairCts.Cancel();
            pairCts.Dispose();
            pairCts = null;
        }

        if (connectCts != null)
        {
            connectCts.Cancel();
            connectCts.Dispose();
            connectCts = null;
        }
    }

    private async Task<int> QueryAsync(string key, CancellationToken token)
    {
        // Throws if the token is cancelled while waiting. The finally block releases the gate on
        // success, failure or cancellation, so a failing query never blocks later ones.
        await _ctrlGate.WaitAsync(token).ConfigureAwait(false);
        try
        {
            token.ThrowIfCancellationRequested();
            // Runs the blocking status call on the thread pool. ConfigureAwait(false) lets the
            // continuation resume off the main thread.
            return await Task.Run(() => SHARPManager.Instance.TCCtrlGetStatus(key)).ConfigureAwait(false);
        }
        finally
        {
            _ctrlGate.Release();
        }
    }

    private bool FetchControllerSnapshotAsyncFirstTime = true;

    /// <summary>
    /// コントローラの情報を取得する
    /// </summary>
    private async Task FetchControllerSnapshotAsync(CancellationToken token)
    {
        // Returns at once if already cancelled, and the fields keep their previous values.
        if (token.IsCancellationRequested){ return; }
        try
        {
            var lpb = QueryAsync("is_pair_left_battery", token);
            var rpb = QueryAsync("is_pair_right_battery", token);
            var lc = QueryAsync("is_pair_left_charging", token);
            var rc = QueryAsync("is_pair_right_charging", token);
            var lcn = QueryAsync("is_connect_left", token);
            var rcn = QueryAsync("is_connect_right", token);

            var lp = QueryAsync("is_pair_left", token);
            var rp = QueryAsync("is_pair_right", token);

            // If any query fails, WhenAll throws before the assignments below. None of the eight
            // fields is then updated, and the old snapshot stays whole.
            await Task.WhenAll(lpb, rpb, lc, rc, lcn, rcn, lp, rp);

            lock (lockObj)
            {
                l_pair_battery = lpb.Result;
                r_pair_battery = rpb.Result;
                l_charging = lc.Result;
                r_charging = rc.Result;
                l_connect = lcn.Result;
                r_connect = rcn.Result;
                l_pair = lp.Result;
                r_pair = rp.Result;
            }

            // Example: l_pair 1 and r_pair 0 gives Left, both 1 gives Both, and neither equal to 1
            // gives None. The connect state follows the same rule.
            ctrlPairStateType =
                (l_pair == 1 && r_pair == 1) ? CtrlStateType.Both :
                (l_pair == 1 && r_pair != 1) ? CtrlStateType.Left :
                (l_pair != 1 && r_pair == 1) ? CtrlStateType.Right : CtrlStateType.None;

            ctrlConnectStateType =
                (l_connect == 1 && r_connect == 1) ? CtrlStateType.Both :
                (l_connect == 1 && r_connect != 1) ? CtrlStateType.Left :
                (l_connect != 1 && r_connect == 1) ? CtrlStateType.Right : CtrlStateType.None;
        }
        catch (OperationCanceledException e)
        {
            Log.Error(e + "キャンセルされました");
            return;
        }
        catch (Exception e)
        {
            Log.Error(e + "例外が発生しました。");
            return;
        }
    }

    /// <summary>
    /// コントローラの状態を反映する
    /// </summary>
    private void CtrlStateActiveObj(CtrlStateType _pairType, CtrlStateType _connectType)
    {
        _onControllerConnectRequest.OnNext(new CtrlState(_pairType, _connectType));
    }

    /// <summary>
    /// 接続に失敗した時にコントローラの状態を変更する
    /// </summary>
    public void CtrConnectCancel()
    {
        // Asks the device to drop the pairing, then clears the local pair and connect state to
        // match. Battery and charging values are left as they were.
        SHARPManager.Instance.TCCtrlSetStatus("dispair");

        l_pair = r_pair = 0;
        l_connect = r_connect = 0;
        ctrlPairStateType = ctrlConnectStateType = CtrlStateType.None;

        OutOfControllerService();
    }

    /// <summary>
    /// Retryをキャンセルする
    /// </summary>
    public void OnClickedReturnButton()
    {
        IsPairing = false;
        SHARPManager.Instance.TCCtrlSetStatus("stop");

        // Replaces a missing or cancelled connect token so the polling subscription has a usable
        // token.
        if (connectCts == null || connectCts.IsCancellationRequested)
        {
            connectCts = new CancellationTokenSource();
        }
    }

    public void OnConnectCtrlButton()
    {
        IsPairing = true;

        // IsPairing is set before the call and reverted if the device does not return 1. This also
        // keeps the update banners hidden while a pairing request is active.
        var result = SHARPManager.Instance.TCCtrlSetStatus("pairing");
        if (result != 1)
        {
            IsPairing = false;
            return;
        }

        // CancellationTokenSource を作成
        if (pairCts == null || pairCts.IsCancellationRequested)
        {
            pairCts = new CancellationTokenSource();
        }
        // Clears both pair flags until the next snapshot overwrites them.
        l_pair = 0; r_pair = 0;
    }

    public void ShowMainObj() => _onMainObjShowRequest.OnNext(0);
    /// <summary>
    /// ペアリングViewを閉じる
    /// </summary>
    public void ClosePairingView() => _onClosePairringRequest.OnNext(0);

    /// <summary>
    /// メインタブに戻る
    /// </summary>
    public void OnReturnHomeMainTab()
    {
        // Sends stop and clears IsPairing, then unlocks the Home tabs and the window close button.
        OnClickedReturnButton();
        TabGroupManager.Instance.TabsButtonAllInteractableTrue(TabType.Home);
        WindowsTitleBar.Instance.SetCloseButtonEnabled(true);
    }

    // コントローラのサービスをオフにする
    private void OutOfControllerService()
    {
        // Shared reset path for a closed HMD and a cancelled connection. It publishes None/Out,
        // which makes the presenter reset both controller panels.
        TabGroupManager.Instance.TabsButtonAllInteractableTrue(TabType.Home);
        CtrlStateActiveObj(CtrlStateType.None, CtrlStateType.Out);
        isCtrpair = false;
    }
}
