/*
 * Keeps the standalone Windows player at one fixed window size scaled to the monitor DPI. A single
 * instance survives scene loads. Start reads the active window handle and DPI and sets the
 * resolution to the base size times the DPI scale. A coroutine then edits the window style after
 * one second. Every second, PoolResolution recomputes the scale and the expected size; unless the
 * window is maximized or already at that size, it resets the resolution and edits the style again.
 */
using BuildAdapter;
using System;
using System.Runtime.InteropServices; // DllImportのため
using System.Collections;
using UnityEngine;

public class WindowsScaling : MonoBehaviour
{
    // Windows API定数
    private const int GWL_STYLE = -16;
    /// <summary>
    /// Style bits: the delayed style step clears the maximize box, minimize box and system menu,
    /// and sets the caption and the resizable frame.
    /// </summary>
    private const uint WS_MAXIMIZEBOX = 0x00010000;
    private const uint WS_MINIMIZEBOX = 0x00020000;
    private const uint WS_SYSMENU = 0x00080000;
    private const uint WS_CAPTION = 0x00C00000;
    private const uint WS_THICKFRAME = 0x00040000; //可変`ウィンドウ`を維持するために必要

    // 最小サイズの基本値（96DPI基準）
    private const int MIN_WIDTH_BASE = Common.SCREEN_MIN_WIDTH;
    private const int MIN_HEIGHT_BASE = Common.SCREEN_MIN_HEIGHT;

    private float STANDARD_DPI = 96f;  // STANDARD標準

    // Windows API imports
    [DllImport("user32.dll")] private static extern IntPtr GetActiveWindow();
    [DllImport("user32.dll")] private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);
    [DllImport("user32.dll")] private static extern uint SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);
    [DllImport("user32.dll")] private static extern int GetDpiForWindow(IntPtr hWnd);
    [DllImport("user32.dll")] private static extern bool IsZoomed(IntPtr hWnd);   // 最大化チェック用API

    private static HandleRef m_hMainWindow;  // GCに回収されないようにハンドルを永続化

    private float m_fDpiScale = 1f;
    private int m_nCurrentWidth;
    private int m_nCurrentHeight;
    private int m_nMinWidth;
    private int m_nMinHeight;
    /// <summary>
    /// Base sizes are in 96-DPI units and are rescaled each time the DPI is read again.
    /// </summary>
    private int m_nMinWidthBase = MIN_WIDTH_BASE;
    private int m_nMinHeightBase = MIN_HEIGHT_BASE;
    private static WindowsScaling m_instance;

    private bool m_bIsInitialized = false;

    private void Awake()
    {
        // シングルトンパターンの実装
        if (m_instance != null && m_instance != this)
        {
            // A later copy, such as one from a reloaded scene, destroys its whole GameObject and
            // keeps the first.
            Destroy(this.gameObject);
            return;
        }
        m_instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    private void Start()
    {
        Initialize();

        // ウィンドウスタイルを遅れて適用するコルーチンを開始
        StartCoroutine(ApplyWindowStyleDelayed());
        // ウィンドウサイズのポーリングの方がいい気がする（動的に判定するとバグの沼になる）
        InvokeRepeating("PoolResolution", 1.0f, 1.0f); // 1秒ごとにポーリングする
    }

    private void OnDestroy()
    {
        if (m_instance == this)
        {
            Cleanup();
            m_instance = null;
        }
    }

    private void OnApplicationQuit()
    {
        Cleanup();
    }

    // 初期化処理
    private void Initialize()
    {
        // A second call returns at once; a failed call leaves the flag false, so Cleanup then does
        // nothing.
        if (m_bIsInitialized)
        {
            return;
        }

        try
        {
            var hWnd = GetActiveWindow();

            // Zero means no active window on this thread, and initialization stops here.
            if (hWnd == IntPtr.Zero)
            {
                Log.Error("ウィンドウハンドルの取得に失敗しました");
                return;
            }
            m_hMainWindow = new HandleRef(null, hWnd);

            // DPIスケールの計算
            CalculateDpiScale();

            // 最小サイズの計算
            m_nMinWidth = Mathf.RoundToInt(MIN_WIDTH_BASE * m_fDpiScale);
            // At 144 DPI the base 1000x800 becomes 1500x1200.
            m_nMinHeight = Mathf.RoundToInt(MIN_HEIGHT_BASE * m_fDpiScale);

            // 初期解像度の設定
            Screen.SetResolution(m_nMinWidth, m_nMinHeight, false);

            m_bIsInitialized = true;
            Log.Info($"WindowsScaling初期化完了: 最小サイズ {m_nMinWidth}x{m_nMinHeight}, DPIスケール: {m_fDpiScale}");
        }
        catch (Exception e)
        {
            Log.Error("WindowsScaling初期化エラー: " + e.Message);
        }
    }

    // DPIスケールの計算
    private void CalculateDpiScale()
    {
        try
        {
            // Windows APIを使用してDPI取得
            int dpi = GetDpiForWindow(m_hMainWindow.Handle);
            // GetDpiForWindow gives 0 for a bad handle; Screen.dpi is then used, and it can itself
            // be 0 when unknown before the clamp lifts it.
            if (dpi > 0)
            {
                // For example, 120 DPI gives a scale of 1.25.
                m_fDpiScale = dpi / STANDARD_DPI;
            }
            else
            {
                // GetDpiForWindowが失敗した場合のデフォルト処理
                m_fDpiScale = Screen.dpi / STANDARD_DPI;
            }
        }
        catch
        {
            // 例外処理
            m_fDpiScale = Mathf.Max(1.0f, Screen.dpi / STANDARD_DPI);
        }

        // The result always stays in 1.0 to 4.0, so the window never drops below 1000x800 and never
        // grows past four times that.
        m_fDpiScale = Mathf.Clamp(m_fDpiScale, 1.0f, 4.0f);
    }

    // デバイス立ち上げ後にウィンドウスタイルを適用する
    private IEnumerator ApplyWindowStyleDelayed()
    {
        // ウィンドウが初期化されるまで少し待つ
        yield return new WaitForSeconds(1.0f);

        // Runs after the one-second wait on startup and again after every size reset.
        try
        {
            Log.Error("ApplyWindowStyleDelayed: ");
            var nStyle = GetWindowLong(m_hMainWindow.Handle, GWL_STYLE);
            // Clearing the system menu also removes the title bar's close button; the caption and
            // sizing frame are forced on whatever the style held before.
            nStyle &= ~(WS_MAXIMIZEBOX | WS_MINIMIZEBOX | WS_SYSMENU);
            nStyle |= (WS_CAPTION | WS_THICKFRAME);
            SetWindowLong(m_hMainWindow.Handle, GWL_STYLE, nStyle);
        }
        catch (Exception e)
        {
            Log.Error("ウィンドウスタイル設定エラー: " + e.Message);
        }
    }

    private bool IsZoomed()
    {
        // Calls the imported user32 IsZoomed, which is true while the window is maximized.
        return IsZoomed(m_hMainWindow.Handle);
    }

    private void Cleanup()
    {
        // OnDestroy and OnApplicationQuit can both call this, and the second call returns here.
        if (!m_bIsInitialized)
        {
            return;
        }
        try
        {
            // ハンドルを無効化
            m_hMainWindow = new HandleRef(null, IntPtr.Zero);

            m_bIsInitialized = false;

            Log.Info("WindowsScalingクリーンアップ完了");
        }
        catch (Exception e)
        {
            Log.Error("クリーンアップエラー: " + e.Message);
        }
    }

    // 最小サイズ変更用の関数
    public void SetMinimumSize(int nWidth, int nHeight)
    {
        // The size is kept at 96 DPI, so each poll scales it again for the current DPI.
        m_nMinWidthBase = nWidth;
        // Values round to the nearest pixel; a base of 1000 at scale 1.25 gives 1250.
        m_nMinHeightBase = nHeight;
        m_nMinWidth = Mathf.RoundToInt(nWidth * m_fDpiScale);
        m_nMinHeight = Mathf.RoundToInt(nHeight * m_fDpiScale);
        Log.Info($"最小サイズ変更: {m_nMinWidth}x{m_nMinHeight}");
    }

    // 最大化または最小化している像な場合はfalse。
    // 自身でWindowsのサイズを固定し、特定のサイズのみサポートするため、
    // ユーザーによるリサイズを検出，または解像度が予期しないものになっていないかを見る
    private bool IsExpectResolution()
    {
        int width = Screen.width;
        int height = Screen.height;
        CalculateDpiScale();
        // Rescaling here means a move to a monitor with another DPI changes the expected size on
        // the next poll.
        SetMinimumSize(m_nMinWidthBase, m_nMinHeightBase);
        // 最大化でもAlt+Enterでも記録とは異なるサイズでフルスクリーンになるはず
        if (width != m_nMinWidth || height != m_nMinHeight)
        {
            // A mismatch on either axis counts as unexpected; a window dragged 10 pixels wider
            // returns false and triggers a reset.
            return false;
        }
        return true;
    }
    /// <summary>
    /// Invoked by name through InvokeRepeating every second, after a one-second delay.
    /// </summary>
    private void PoolResolution()
    {
        // 最大化している場合は必ずスキップ
        // aero snapからのリサイズで最大化が最大化解除しか受け付けない
        if (IsZoomed() || IsExpectResolution()) { return; }
        // Resets to the expected size in windowed mode, then runs the style edit again after its
        // one-second wait.
        Screen.SetResolution(m_nMinWidth, m_nMinHeight, false);
        StartCoroutine(ApplyWindowStyleDelayed());
    }
    // 現在のウィンドウサイズを取得
    public Vector2Int GetCurrentWindowSize()
    {
        return new Vector2Int(m_nCurrentWidth, m_nCurrentHeight);
    }
}
