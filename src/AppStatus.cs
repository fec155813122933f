/*
 * Describes an app's state as one of a few fixed values, each with a display label and a tint
 * color; GetStatus picks the value from the install, purchase, Steam API and login flags.
 */
using UnityEngine;

/// <summary>
/// Status of the app.
/// </summary>
public struct AppStatus
{
    /// <summary>
    /// Half-transparent black, used for every state except Play and Installed, which use opaque
    /// white.
    /// </summary>
    private static readonly Color DEFAULT_COLOR = new Color(00, 00, 00, 0.5f);
    private static readonly Color INSTALLED_COLOR = Color.white;
    /// <summary>
    /// Unknown has no label, so its Title is null.
    /// </summary>
    public static readonly AppStatus Unknown = new AppStatus(APP_STATUS.UNKNOWN, null, DEFAULT_COLOR);
    public static readonly AppStatus Play = new AppStatus(APP_STATUS.PLAY, "プレイ", INSTALLED_COLOR);
    public static readonly AppStatus Install = new AppStatus(APP_STATUS.INSTALL, "インストール", DEFAULT_COLOR);
    public static readonly AppStatus Buy = new AppStatus(APP_STATUS.BUY, "購入", DEFAULT_COLOR);
    public static readonly AppStatus NotInstall = new AppStatus(APP_STATUS.NOT_INSTALL, "未インストール", DEFAULT_COLOR);
    public static readonly AppStatus Installed = new AppStatus(APP_STATUS.INSTALLED, "インストール済み", INSTALLED_COLOR);


    public APP_STATUS Status { get; private set; }
    public string Title { get; private set; }
    public Color Color { get; private set; }

    public AppStatus(APP_STATUS status, string title, Color color)
    {
        this.Status = status;
        this.Title = title;
        this.Color = color;
    }

    // Get status by installed, earliest purchase time, running with steam api and logged on.
    public static AppStatus GetStatus(bool installed, long earliestPurchaseUnixTime = 0, bool IsRunningWithSteamApi = false, bool isLoggedOn = false)
    {
        // Without the Steam API only the install flag counts, giving Installed or NotInstall;
        // login and purchase time are ignored.
        if (IsRunningWithSteamApi == false)
        {
            return installed ? Installed : NotInstall;
        }

        // With the API running but no login, nothing more can be told, so the result is Unknown.
        if (isLoggedOn == false)
        {
            return Unknown;
        }

        if (installed)
        {
            return Play;
        }
        else if (earliestPurchaseUnixTime > 0)
        {
            return Install;
        }
        else
        {
            return Buy;
        }
    }

    public override string ToString()
    {
        return $"Status: {Status}, Title: {Title}";
    }

    public enum APP_STATUS
    {
        UNKNOWN,
        PLAY,
        INSTALL,
        BUY,
        NOT_INSTALL,
        INSTALLED
    }
}
