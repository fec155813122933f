/*
 * Sets up the setup window on start. It recolors the title bar through DWM, caps the frame rate,
 * switches to on-demand rendering, and starts an HMD server executable when a path is set. Update
 * keeps every frame rendering for three seconds after a left-mouse hold or wheel scroll, then
 * renders only every third frame. Other code reaches the first instance through the static
 * Instance, and can grey out or re-enable the window's close item with SetCloseButtonEnabled.
 */
using BuildAdapter;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;

//------------------------------------------------------------------------------
/// <summary>
/// セットアップウィンドウの制御
/// その画面の制御部分はここでまとめて行う
/// </summary>
public class WindowsTitleBar : MonoBehaviour
{
    /// <summary> 
    /// ウィンドウを閉じるボタンの制御フラグ
    /// </summary>
    const int SC_CLOSE = 0xF060;
    const int MF_BYCOMMAND = 0x00000000;
    const int MF_GRAYED = 0x00000001;
    const int MF_ENABLED = 0x00000000;
    /// <summary>
    /// When the system does not support this attribute, the call returns a nonzero HRESULT, which
    /// SetTitleBarColor logs.
    /// </summary>
    const int DWMWA_CAPTION_COLOR = 35; // DwmSetWindowAttribute の属性

    /// <summary>
    /// シングルトンのインスタンス
    /// </summary>
    public static WindowsTitleBar Instance;

    /// <summary> 
    /// アクティブウィンドウの取得
    /// </summary>
    [DllImport("user32.dll")]
    private static extern System.IntPtr GetActiveWindow();

    [DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(System.IntPtr hwnd, int attr, ref uint attrValue, int attrSize);

    // 指定ウィンドウのシステムメニュー(タイトルバーのメニュー)の取得
    [DllImport("user32.dll")]
    private static extern System.IntPtr GetSystemMenu(System.IntPtr hWnd, bool bRevert);

    // 指定メニューの項目状態の変更
    // 戻り値  ： 前回の状態
    // hMenu   ： GetSystemMenuで取得したハンドル    
    // uIDEnableItem  ： 指定項目
    // uEnable   ： 指定項目の状態
    [DllImport("user32.dll")]
    static extern int EnableMenuItem(System.IntPtr hMenu, int uIDEnableItem, int uEnable);

    /// <summary>
    /// HMDサーバを起動するパス
    /// </summary>
    [SerializeField, Tooltip("HMDサーバを起動するために実行するEXEファイルへのパス")]
    string runServerPath ="";

    /// <summary>
    /// 描画頻度を上げたままにする残り時間（秒）
    /// </summary>
    float renderIntervalTime;

    void Awake()
    {
        // Only the first instance is stored; later ones still run but cannot be reached through
        // Instance.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // タイトルバーを白っぽく変更
        SetTitleBarColor(new Color32(247, 247, 247, 255));

        // vSync is turned off because Unity ignores targetFrameRate while vSyncCount is above 0.
        QualitySettings.vSyncCount = 0;

        Application.targetFrameRate = 30;
        // At 30 fps with interval 1 every frame renders; the later interval of 3 drops rendering
        // to about 10 fps while the loop still runs at 30.
        OnDemandRendering.renderFrameInterval = 1;
        renderIntervalTime = 3f;
        
        // HMDサーバの起動を試みる
        RunServer();
    }

    // Update is called once per frame
    void Update()
    {
        float wheel = Input.mouseScrollDelta.y;

        // Holding the left button or any wheel movement restores full rendering and refills the
        // 3-second window on each such frame.
        if (Input.GetMouseButton(0)||wheel!=0)
        {
            // 何かしらの操作である場合は3秒待ってから，必要に応じ更新
            OnDemandRendering.renderFrameInterval = 1;
            renderIntervalTime = 3f;
        }
        // While the interval is 1 the timer counts down; at 30 fps, 3 seconds is about 90 frames,
        // after which the interval becomes 3 and stays there until the next input.
        if(OnDemandRendering.renderFrameInterval == 1)
        {
            if(renderIntervalTime > 0)
            {
                renderIntervalTime -= Time.deltaTime;
                return;
            }
            OnDemandRendering.renderFrameInterval = 3;
        }
    }

    //==============================================================================
    /// <summary>
    /// タイトルバーの色変更
    /// </summary>
    /// <param name="color">背景色</param>
    public void SetTitleBarColor(Color32 color)
    {
        var window = GetActiveWindow();

        // COLORREFはBGRの順
        uint bgr = ((uint)color.b << 16) | ((uint)color.g << 8) | (uint)color.r;

        // Red sits in the low byte, so (247,247,247) packs to 0x00F7F7F7; the size passed is 4
        // bytes.
        int result = DwmSetWindowAttribute(window, DWMWA_CAPTION_COLOR, ref bgr, Marshal.SizeOf(typeof(uint)));

        // DwmSetWindowAttribute returns an HRESULT, and 0 means success.
        if (result != 0)
        {
            Log.Error(string.Format("タイトルバーの色変更失敗。エラーコード: {0}", result));
        }
    }

    //==============================================================================
    /// <summary>
    /// HMDサーバ起動処理
    /// </summary>
    public void RunServer()
    {
        // An empty path, which is the default, skips the launch.
        if(runServerPath == "")
        {
            return;
        }

        try
        {
            var processInfo = new ProcessStartInfo();
            // The working directory is a "bin" folder beside the current one, so from X\Setup it
            // becomes X\bin, and runServerPath is resolved inside it.
            processInfo.WorkingDirectory = Path.Combine(Directory.GetParent(Directory.GetCurrentDirectory()).FullName, "bin");
            processInfo.FileName = Path.Combine(processInfo.WorkingDirectory, runServerPath);
            processInfo.CreateNoWindow = true;
            processInfo.UseShellExecute = true;
            Process.Start(processInfo);
        }
        catch (System.Exception e)
        {
            // A failed launch, such as a missing file, is only logged, and the window keeps
            // running.
            Log.Error("デバッグの場合は無視してください：" + e);
        }
    }

    //==============================================================================
    /// <summary>
    /// セットアップウィンドウの "Close" ボタンの有効/無効の切り替え
    /// </summary>
    /// <param name="enable">有効/無効</param>
    public void SetCloseButtonEnabled(bool enable)
    {
        // システムメニューの取得
        var sysmenu = GetSystemMenu(GetActiveWindow(), false);
        // MF_ENABLED is 0, so enabling passes only MF_BYCOMMAND, while disabling adds MF_GRAYED;
        // the close item is matched by its SC_CLOSE command ID.
        EnableMenuItem(sysmenu, SC_CLOSE, MF_BYCOMMAND | (enable ? MF_ENABLED : MF_GRAYED));
    }
}
