/// <summary>
/// Holds the fixed Japanese captions shown for controller operation, update prompts, update button
/// states, update errors and app list load errors. Several contain line breaks and Unity rich-text
/// size tags, so they need text components that render both.
/// </summary>
public static class XrostellalinkCaption
{
    public static readonly string ControllerOperate = "コントローラを操作してください";
    public static readonly string UpdateHmdCenterCommon = "ケーブルを抜かないでください\nアプリを終了しないでください";
    public static readonly string UpdateCtrcCenterCommon = "コントローラをHMDの近くにおいてください\nケーブルを抜かないでください\nアプリを終了しないでください";
    public static readonly string UpdateCenterPlug = "操作を行ってください\n画面が変わらない場合、もう一度同じ操作をお試しください";
    public static readonly string UpdateConfirmCommon = "コントローラをアップデートしますか？";
    /// <summary>
    /// Both button labels end in a line break, so text joined after them starts on the next line.
    /// </summary>
    public static readonly string UpdateButtonLabelHmd = "<size=20>本体アップデート</size>\n";
    public static readonly string UpdateButtonLabelCtrl = "<size=20>コントローラーアップデート</size>\n";
    public static readonly string UpdateButtonUpdatable = "アップデートが利用できます";
    public static readonly string UpdateButtonSafe = "安全のため、端末温度が正常に戻るまでアップデートが利用できません";
    public static readonly string UpdateButtonNone = "アップデートはありません";
    public static readonly string UpdateErrorCommon = "再度接続し、アップデートを行ってください";
    public static readonly string UpdateErrorTermal = "端末温度が正常に戻ってからアップデートを行ってください";
    public static readonly string AppListLoadErrorStore = "Xrostella 動作検証済みSteamアプリはこちらから確認いただけます";
    public static readonly string AppListLoadErrorMyApp = "アプリ情報を取得できませんでした\nインストール済みのアプリは、Steamから起動できます";
}
