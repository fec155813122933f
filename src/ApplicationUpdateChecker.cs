/*
 * Decides at startup whether a newer app version exists and, if so, opens the download panel.
 * Start parses the running version and requires the user data folder. It then reads xlink_ver.dat,
 * a two-line record of the last check time and the version found then. When there is no valid
 * record or twelve hours have passed, and a DNS lookup succeeds, it fetches the version through an
 * AppUpdateAnnouncer and saves the result; otherwise it reuses the cached version. SetUpdateBool
 * and GetVersion share the announcer that Start builds, and they do nothing while it is null.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BuildAdapter;
using UnityEngine;

public class ApplicationUpdateChecker : MonoBehaviour
{
    [SerializeField]
    private string webRequestURL = "http://127.0.0.1:3000/index.html"; //連携アプリの最新バージョンを取得するためのURL
    /// <summary>
    /// The first instance to wake becomes Instance; later instances leave it unchanged.
    /// </summary>
    public static ApplicationUpdateChecker Instance; //起動状態でのシーン跨ぎになるので、DDOLがある場合はオブジェクトに追加した

    AppUpdateAnnouncer announcer;

    private bool networkAvailable = false;

    /// <summary>
    /// Added to the saved check time to find when the next online check is due; a check at 08:00
    /// makes the next one due from 20:00.
    /// </summary>
    public const int CHECK_TIMER_HOUR = 12; //連携アプリの最新バージョンを取得する間隔（時間）

    public System.Version currentVersion;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Runs as a coroutine so it can wait for the online fetch; both yield break exits leave
    /// announcer null.
    /// </summary>
    private IEnumerator Start()
    {
        //Version取得
        VersionUtil.TryParseLinkVersion(Application.version, out currentVersion);

        // Without the user data folder the whole check is skipped, so no panel and no announcer;
        // SetUpdateBool and GetVersion then do nothing.
        if (CheckUserDataDir() == false) { yield break; }

        //debug mode
        webRequestURL = "https://www.vendor.example/support/xrostella/public/software/ver.json";
        Log.Info("replase URL debugmode " + webRequestURL);

        System.Version cachedTargetVersion = VersionUtil.ERROR_VERSION;
        DateTime lastChecked = DateTime.MinValue;
        // The DNS probe runs before the saved record is read, so it happens even when the cached
        // version ends up being used.
        networkAvailable = IsInternetAvailable();

        // Set only when no valid record could be read, which forces an online check whatever time
        // is stored.
        bool tryLoadFirst = false;

        //セーブデータ読みだし
        if (TryLoadVerData(out lastChecked, out cachedTargetVersion))
        {
            Log.Info("TryLoadVerData success");
        }
        //古い記録として現時刻を代入、errorVersionを代入して、初回起動時にネットが有る状態であると判定するようにする
        else
        {
            // lastChecked becomes now only so that nexttime has a value; tryLoadFirst already
            // forces the online branch.
            lastChecked = DateTime.Now;
            cachedTargetVersion = VersionUtil.ERROR_VERSION;
            tryLoadFirst = true;
        }

        //セーブデータ記録と現在の時刻の差分を取る
        DateTime nexttime = lastChecked.AddHours(CHECK_TIMER_HOUR);

        //時刻に達しているかいないか
        if (tryLoadFirst == true || DateTime.Compare(DateTime.Now, nexttime) >= 0)
        {
            // 実行
            Log.Info("try GetTargetVersion online");
            // With no network the coroutine ends with announcer still null, so SetUpdateBool and
            // GetVersion do nothing.
            if (networkAvailable == false) { yield break; }

            // If the announcer's target is null or ERROR_VERSION, TryApplyVersionResult returns
            // false and no record is written, so the next start tries online again.
            announcer = new AppUpdateAnnouncer(webRequestURL);

            //バージョン取得失敗時は値が未設定かつ除外対象はNullであるためスキップ
            yield return StartCoroutine(announcer.GetVersionData());

            //バージョン取得
            if (TryApplyVersionResult(announcer.GetTargetVersion()) == true)
            {
                //オンラインから取得できたときはオフライン時に利用できるように記録しておく
                SaveVerData(DateTime.Now, announcer.GetTargetVersion());
            }
        }
        //未経過無いなら
        else
        {
            //現状のやつで継続
            Log.Info("try GetTargetVersion offline");
            // Built with the cached version so that SetUpdateBool and GetVersion have an announcer
            // when no fetch happens; nothing is saved on this path, so the apply result is not
            // needed.
            announcer = new AppUpdateAnnouncer(webRequestURL, cachedTargetVersion);
            TryApplyVersionResult(cachedTargetVersion);
        }
    }

    /// <summary>
    /// VERSIONデータ適用
    /// </summary>
    /// <param name="targetVersion">ターゲットバージョン</param>
    /// <returns>アップデート表示</returns>
    private bool TryApplyVersionResult(System.Version targetVersion)
    {
        // Null and ERROR_VERSION both mean there is no usable version, so the caller neither opens
        // the panel nor saves.
        if (targetVersion == null || targetVersion.CompareTo(VersionUtil.ERROR_VERSION) == 0) { return false; }

        //サーバーで得られたバージョンの方が現在の自身のバージョンより高かったら
        if (currentVersion.CompareTo(targetVersion) < 0)
        {
            //バージョンを表示する
            PopupManager.Instance.OnDownloadPanelOpen();
        }
        // True for any usable version, newer or not, so an equal or older server version is still
        // saved with the current time. Current 1.2.0 with target 1.3.0 gives CompareTo below zero
        // and opens the panel; target 1.2.0 gives zero, so only the save happens.
        return true;
    }

    private bool CheckUserDataDir()
    {
        //userDataDirの存在しないかどうか
        string userdatadir = XrostellaLink.Path.GetUserDataPath();
        // Without this folder Start skips the whole check, and the missing path is logged as an
        // error.
        if (!Directory.Exists(userdatadir))
        {
            Log.Error("CheckUserDataDir: " + userdatadir);
            return false;
        }

        return true;
    }

    //自作バージョンを保存
    private void SaveVerData(DateTime date, Version version)
    {

        // CreateDirectory makes the settings folder if it is absent and returns it either way, so
        // the write below has a folder to go into.
        DirectoryInfo info = Directory.CreateDirectory(XrostellaLink.Path.SettingPath());
        string saveDataPath = Path.Combine(info.FullName, "xlink_ver.dat");

        // Line one holds the time in the current culture's default format and line two the
        // version; TryLoadVerData reads them back in that order with DateTime.TryParse.
        string log = date.ToString();
        log += "\n" + version.ToString();

        // WriteAllText replaces any earlier record.
        File.WriteAllText(saveDataPath, log);
    }

    private bool TryLoadVerData(out DateTime lastChecked, out System.Version cachedTargetVersion)
    {
        lastChecked = DateTime.MinValue;
        cachedTargetVersion = VersionUtil.ERROR_VERSION;

        // Any exception while reading counts as no record, so Start falls back to a forced online
        // check.
        try
        {
            string saveDataPath = Path.Combine(XrostellaLink.Path.SettingPath(), "xlink_ver.dat");

            if (!System.IO.File.Exists(saveDataPath))
            {
                Log.Info("TryLoadVerData: file not found.");
                return false;
            }

            string[] data = File.ReadAllLines(saveDataPath);
            // Lines past the second are ignored.
            if (data.Length < 2)
            {
                Log.Error("TryLoadVerData: invalid file format (lines < 2).");
                return false;
            }

            // 日時解析
            if (!DateTime.TryParse(data[0], out lastChecked))
            {
                Log.Error($"TryLoadVerData: failed to parse DateTime '{data[0]}'");
                return false;
            }

            // バージョン解析
            if (!VersionUtil.TryParseLinkVersion(data[1], out cachedTargetVersion))
            {
                Log.Error($"TryLoadVerData: failed to parse Version '{data[1]}'");
                return false;
            }

            //成功
            Log.Info($"TryLoadVerData OK {lastChecked} {cachedTargetVersion}");

            return true;
        }
        catch (Exception ex)
        {
            Log.Error($"TryLoadVerData: exception {ex}");
            return false;
        }
    }

    /// <summary>
    /// ネットが利用できるかのコード
    /// </summary>
    /// <returns>ネットが利用できるかどうか</returns>
    private bool IsInternetAvailable()
    {
        // Only a DNS lookup of the support host is made; the web server itself is not contacted.
        // The call is synchronous, and only SocketException is treated as offline.
        try
        {
            Dns.GetHostEntry("www.vendor.example");
            return true;
        }
        //GetHostEntryでURLのドメイン問い合わせに失敗したとき
        catch(SocketException)
        {
            return false;
        }
    }

    /// <summary>
    /// バージョンアップが完了したことを利用する
    /// </summary>
    public void SetUpdateBool(bool isupdate)
    {
        // Records the current time with the announcer's version, so a start within the next twelve
        // hours takes the offline path with that version. Does nothing for false, or before Start
        // has built an announcer.
        if (isupdate == true && announcer != null)
        {
            SaveVerData(DateTime.Now, announcer.GetTargetVersion());
        }
    }

    public void GetVersion()
    {
        // Forwards to the announcer; does nothing while announcer is null.
        announcer?.GetVersion();
    }
}
