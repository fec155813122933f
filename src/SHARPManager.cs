/*
 * Wraps the device object returned by XrostellalinkSDK in a scene-wide singleton. Most methods
 * pass volume, luminance, height, play area, version, tracking, run state and service calls
 * straight through. Where the device returns packed integers, the methods here decode them:
 * temperature limitation bits, upgrade notification bits, run mode codes and run status codes.
 * Controller requests take a command string, which is mapped to one of the numeric codes declared
 * at the top. Every method uses the device fetched in Awake without a null check, so calls must
 * come after Awake.
 */
using System.Collections.Generic;
using xrostellalink;
using UnityEngine;

public class SHARPManager : MonoBehaviour
{
    public static SHARPManager Instance;
    private XrostellalinkVR1 sharp_HMDS_System;
    /// <summary>
    /// Request codes 1 to 5 are meant for TCRequest; TCCtrlSetStatus sends only the first three.
    /// </summary>
    public const int APP_TC_REQ_PAIRING_START = 1;
    public const int APP_TC_REQ_PAIRING_STOP = 2;
    public const int APP_TC_REQ_PAIRING_CLEAR = 3;
    public const int APP_TC_REQ_CTRLSTART = 4;
    public const int APP_TC_REQ_CTRLSTOP = 5;

    /// <summary>
    /// Status codes passed to TCGetControllerState by TCCtrlGetStatus; ResetNotificationHMD also
    /// uses the value 16 as the bit mask 0x10.
    /// </summary>
    public const int APP_TC_REQ_STATUS_L_ISPAIR = 10;
    public const int APP_TC_REQ_STATUS_R_ISPAIR = 11;
    public const int APP_TC_REQ_STATUS_L_BATTERY = 12;
    public const int APP_TC_REQ_STATUS_R_BATTERY = 13;
    public const int APP_TC_REQ_STATUS_L_CHARGING = 14;
    public const int APP_TC_REQ_STATUS_R_CHARGING = 15;
    public const int APP_TC_REQ_STATUS_UPDATE_NOTIFICATION = 16;
    public const int APP_TC_REQ_STATUS_UPDATE_START = 17;
    public const int APP_TC_REQ_STATUS_L_ISCONNECT = 18;
    public const int APP_TC_REQ_STATUS_R_ISCONNECT = 19;

    /// <summary>
    /// Button press codes, also read through TCGetControllerState.
    /// </summary>
    public const int APP_TC_REQ_STATUS_L_X_PRESS = 30;
    public const int APP_TC_REQ_STATUS_R_A_PRESS = 31;

    private void Awake()
    {
        //Xrostellalinkのサーバーに接続
        sharp_HMDS_System = XrostellalinkSDK.Instance.GetDevice();

        // The device is fetched before the singleton check, so a second instance still holds its
        // own device reference but does not replace Instance.
        if (Instance == null)
        {
            Instance = this;
        }
    }

    // サウンド取得
    public float Sound_GetVolume()
    {
        return sharp_HMDS_System.AudioGetVolume();
    }
    // サウンド設定
    public void Sound_SetVolume(float value)
    {
        sharp_HMDS_System.AudioSetVolume(value);
    }

    // 輝度ステップ取得
    public float Light_GetValue()
    {
        return sharp_HMDS_System.LuminanceGetVolume();
    }
    // 輝度ステップ設定
    public void Light_SetValue(int value)
    {
        sharp_HMDS_System.LuminanceSetVolume(value);
    }

    //ユニットのバージョン取得
    public Dictionary<string, int> Version_GetHmd()
    {
        // Reads the whole version block once and copies each sub-unit version into the dictionary
        // under its VersionKey name.
        XrostellalinkVR1.sShmVersions verobj = sharp_HMDS_System.HmdGetVersion();
        // 値詰め
        var dic = new Dictionary<string, int>();
        // Dictionary.Add throws on a repeated key, so the VersionKey names must stay distinct.
        dic.Add(XrostellalinkVR1.VersionKey.ver_mcu, verobj.ver_mcu);
        dic.Add(XrostellalinkVR1.VersionKey.ver_ste, verobj.ver_ste);
        dic.Add(XrostellalinkVR1.VersionKey.ver_rgb, verobj.ver_rgb);
        dic.Add(XrostellalinkVR1.VersionKey.ver_dpcont, verobj.ver_dpcont);
        dic.Add(XrostellalinkVR1.VersionKey.ver_codecf, verobj.ver_codecf);
        dic.Add(XrostellalinkVR1.VersionKey.ver_codecr, verobj.ver_codecr);
        dic.Add(XrostellalinkVR1.VersionKey.ver_fpga1, verobj.ver_fpga1);
        dic.Add(XrostellalinkVR1.VersionKey.ver_fpga2, verobj.ver_fpga2);
        dic.Add(XrostellalinkVR1.VersionKey.ver_usbmux, verobj.ver_usbmux);
        return dic;
    }

    //コントローラのバージョン取得
    public Dictionary<string, int[]> Version_GetController()
    {
        // Reads the same version block as Version_GetHmd; the three entries used here are int
        // arrays rather than single values.
        XrostellalinkVR1.sShmVersions verobj = sharp_HMDS_System.HmdGetVersion();
        // 値詰め
        Dictionary<string, int[]> dic = new Dictionary<string, int[]>();
        dic.Add(XrostellalinkVR1.VersionKey.ver_rf, verobj.ver_rf);
        dic.Add(XrostellalinkVR1.VersionKey.ver_lct, verobj.ver_lct);
        dic.Add(XrostellalinkVR1.VersionKey.ver_rct, verobj.ver_rct);
        return dic;
    }

    //トラッキング精度の参照
    public int GetTrackingLevel()
    {
        return sharp_HMDS_System.GetTrackingQualityLevel();
    }

    // ユーザー身長取得
    public int Height_GetValue()
    {
        return sharp_HMDS_System.UserHeightGetVolume();
    }
    // ユーザー身長設定
    public void Height_SetValue(int value)
    {
        sharp_HMDS_System.UserHeightSetVolume(value);
    }

    //音声プレビュー機能設定
    public void Audio_SetEnablePreview(bool enable)
    {
        sharp_HMDS_System.Audio_SetEnablePreview(enable);
    }
    // 音声プレビュー機能取得
    public bool Audio_GetEnablePreview()
    {
        return sharp_HMDS_System.Audio_GetEnablePreview();
    }

    //温度上昇リミッターかのステータス取得
    public bool IsLuminamceLimitation()
    {
        //リミッターかの値を取得
        int value = sharp_HMDS_System.TempLimitationGetVolume();

        // -1 is the error value and has every bit set, so it must be caught before the bit test;
        // otherwise -1 & 1 would report a limitation.
        if (value == -1)
        {
            //エラー値
            return false;
        }
        // Bit 0 is the luminance limitation flag; a reading of 5 (binary 101) gives true here.
        if ((value & 1) == 0)
        {
            //通常は制限値
            return false;
        }
        else
        {
            return true;
        }
    }

    //温度のファームウェアアップデートステータス取得
    public bool IsFirmwareUpdateLimitation()
    {
        //リミッターかの値を取得
        int value = sharp_HMDS_System.TempLimitationGetVolume();

        // The same error guard as in IsLuminamceLimitation is needed, because -1 & 4 is also
        // non-zero.
        if (value == -1)
        {
            //エラー値
            return false;
        }
        // Bit 2 (value 4) is the firmware update limitation; a reading of 5 sets both bit 0 and
        // bit 2, so both limitation methods return true for it.
        if ((value & 4) == 0)
        {
            //通常は制限値
            return false;
        }
        else
        {
            return true;
        }
    }

    //プレイエリアサイズ設定
    public void Chaperone_SetPlayAreaSize(int playAreaSize_cm)
    {
        sharp_HMDS_System.Chaperon_SetPlayAreaSize(playAreaSize_cm);
    }
    //プレイエリアサイズ取得
    public int Chaperone_GetPlayAreaSize()
    {
        return sharp_HMDS_System.Chaperon_GetPlayAreaSize();
    }

    //プレイエリアの多角形数設定
    public void Chaperone_SetNumPolygon(int numPolygon)
    {
        sharp_HMDS_System.Chaperone_SetNumPolygon(numPolygon);
    }
    //プレイエリアの線分数取得
    public int Chaperone_GetNumPolygon()
    {
        return sharp_HMDS_System.Chaperone_GetNumPolygon();
    }

    public int GetHmdRunStatus()
    {
        return sharp_HMDS_System.GetHMDRunStatus();
    }

    //アップデート(端末か端末とコントローラ)
    public bool IsHmdRunModeAnyUpdate(out UpdateType runMode)
    {
        // Codes 1 to 3 map to an update type and return true; any other code, 0 included, sets
        // None and returns false, so the out value is always assigned.
        int value = sharp_HMDS_System.GetHMDRunMode();
        switch (value)
        {
            case 1: runMode = UpdateType.HMD; return true;
            case 2: runMode = UpdateType.Ctrl; return true;
            case 3: runMode = UpdateType.Reset; return true;
            default: runMode = UpdateType.None; return false;
        }
    }

    //OpenVRを動作できるか
    public bool IsHmdRunStatusOpenVR()
    {
        int value = GetHmdRunStatus();
        // Only run statuses 1 and 3 count as able to run OpenVR.
        if ((value == 1) || value == 3)
        {
            return true;
        }

        return false;
    }

    //サービスステータス
    public int ServiceStatus(float deltatime)
    {
        // SystemManager calls this every frame with the frame time in milliseconds and calls
        // OpenHMD again whenever it returns -1.
        return sharp_HMDS_System.HMDStatus(deltatime);
    }

    //コネクションに再接続を求めるか取得
    public bool GetReconnectCableRequest()
    {
        return sharp_HMDS_System.GetReconnectCableRequest();
    }

    public bool SetHmdDetachRequest(bool value)
    {
        return sharp_HMDS_System.SetHmdDetachRequest(value);
    }
    //端末、コントローラのアップデート通知
    public bool UpgradeNotificationHMD()
    {
        int status = sharp_HMDS_System.UpgradeNotification();
        // Bit 0x01 is the main unit; UpgradeNotificationTCCtrl reads the controller bits 0x02 to
        // 0x08 with a separate call.
        if ((status & 0x01) != 0)
        {
            return true;
        }

        return false;
    }

    // TCコントローラのアップデート通知
    public bool UpgradeNotificationTCCtrl()
    {
        //TCコントローラ用のアップデート通知
        int status = sharp_HMDS_System.UpgradeNotification();

        //右手
        if ((status & 0x02) != 0)
        {
            // The three checks together mean status & 0x0E is non-zero; status 0x05 has 0x01 and
            // 0x04 set, so both this method and UpgradeNotificationHMD return true for it.
            return true;
        }

        //左手
        if ((status & 0x04) != 0)
        {
            return true;
        }

        //送信ドングル
        if ((status & 0x08) != 0)
        {
            return true;
        }

        return false;
    }

    public bool ResetNotificationHMD()
    {
        //リセット待機
        int status = sharp_HMDS_System.UpgradeNotification();
        // The status code 16 is used here as a bit mask, testing 0x10, a bit apart from the four
        // upgrade bits.
        if ((status & SHARPManager.APP_TC_REQ_STATUS_UPDATE_NOTIFICATION) != 0)
        {
            return true;
        }

        return false;
    }

    //サービスを開始
    public bool OpenHMD()
    {
        // SystemManager calls this again whenever ServiceStatus returns -1.
        return sharp_HMDS_System.Open();
    }
    //サービスを終了
    public bool CloseHMD()
    {
        // SystemManager calls this before quitting the application.
        return sharp_HMDS_System.Close();
    }

    //サービスの起動確認
    public bool IsOpen()
    {
        return sharp_HMDS_System.IsOpend();
    }

    //端末、コントローラアップデート開始
    public bool UpgradeStart(XrostellalinkVR1.UpdateType select)
    {
        return sharp_HMDS_System.UpgradeStart(select);
    }

    //アップデートの進捗度
    public int GetUpgeradeProgress()
    {
        return sharp_HMDS_System.UpgradeGetProgress();
    }

    public void WebAppDownLoad(bool download)
    {
    }

    //TCコントローラオペレーション
    public int TCCtrlSetStatus(string command)
    {
        int ret = 0;
        // Commands are matched exactly and case-sensitively; each recognised one sends its request
        // code with the value 100, and an unrecognised one sends nothing and returns 0.
        if (command == "pairing")
            ret = sharp_HMDS_System.TCRequest(APP_TC_REQ_PAIRING_START, 100);
        else if (command == "stop")
            ret = sharp_HMDS_System.TCRequest(APP_TC_REQ_PAIRING_STOP, 100);
        else if (command == "dispair")
            ret = sharp_HMDS_System.TCRequest(APP_TC_REQ_PAIRING_CLEAR, 100);

        return ret;
    }

    //TCコントローラステータス
    public int TCCtrlGetStatus(string command)
    {


        // Stays -1 when no command matches, so an unknown command returns -1 without querying the
        // device.
        int ret = -1;
        if (command == "is_pair_left")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_L_ISPAIR);
        else if (command == "is_pair_right")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_R_ISPAIR);
        else if (command == "is_connect_left")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_L_ISCONNECT);
        else if (command == "is_connect_right")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_R_ISCONNECT);
        else if (command == "is_pair_left_battery")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_L_BATTERY);
        else if (command == "is_pair_right_battery")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_R_BATTERY);
        else if (command == "is_pair_left_charging")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_L_CHARGING);
        else if (command == "is_pair_right_charging")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_R_CHARGING);
        else if (command == "is_update_left")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_UPDATE_NOTIFICATION);
        else if (command == "if_update_right")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_UPDATE_NOTIFICATION);
        else if (command == "is_press_x")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_L_X_PRESS);
        else if (command == "is_press_a")
            ret = sharp_HMDS_System.TCGetControllerState(APP_TC_REQ_STATUS_R_A_PRESS);

        return ret;
    }

}
