/*
 * When it starts, removes the caption from the window returned by GetActiveWindow, using Windows
 * user32 calls, so that window shows without a title bar.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class TitleBarControl : MonoBehaviour
{
    [DllImport("user32.dll")]
    public static extern System.IntPtr GetActiveWindow();

    [DllImport("user32.dll")]
    public static extern int ShowWindow(System.IntPtr hwd, int cmdShow);

    [DllImport("user32.dll")]
    public static extern int GetWindowLong(System.IntPtr hwd, int nIndex);

    [DllImport("user32.dll")]
    public static extern void SetWindowLong(System.IntPtr hwd, int nIndex, long dwNewLong);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(System.IntPtr hWnd, System.IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    private const int GWL_STYLE = -16;
    private const int WS_CAPTION = 0x00C00000;
    private const int WS_THICKFRAME = 0x00040000;
    private const uint SWP_FRAMECHANGED = 0x0020;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOSIZE = 0x0001;

    private void Start() {
        var hwd = GetActiveWindow();
        var style = GetWindowLong(hwd, GWL_STYLE);
        // Clearing WS_CAPTION (0x00C00000) removes both the border and dialog-frame bits and keeps
        // every other style bit as it was read.
        SetWindowLong(hwd, GWL_STYLE, style & ~WS_CAPTION);
        // The new style takes effect only after SWP_FRAMECHANGED. SWP_NOSIZE and SWP_NOMOVE make
        // the call ignore the zero position and size arguments.
        SetWindowPos(hwd, System.IntPtr.Zero, 0, 0, 0, 0,
                    SWP_FRAMECHANGED | SWP_NOSIZE | SWP_NOMOVE);
    }
    private void Update() {

    }
}
