/*
 * Coordinates the device info screen and the firmware operations behind it. While enabled, it
 * polls the SHARPManager singleton once a second for HMD and controller version data and passes
 * formatted strings to PopupManager. The update, reset and resume handlers lock input, the tabs
 * and the window close button, send the request where one is needed, and hand the operation to
 * DeviceInfoPresenter, which tracks progress. The two update handlers check the firmware update
 * limitation before any of this. OnReturnTop releases the lock.
 */
using System;
using UniRx;
using UnityEngine;
using static xrostellalink.XrostellalinkVR1;
using BuildAdapter; // ビルド差異を吸収する名前空間

public class DeviceInfoManager : MonoBehaviour
{
    #region general setting -------------------------------------------------------

    /// <summary>
    /// Set by the first instance to run Awake; later instances leave it unchanged.
    /// </summary>
    public static DeviceInfoManager Instance;

    /// <summary>
    /// Holds the polling subscription so OnDisable can end it; TakeUntilDisable also ends it.
    /// </summary>
    private IDisposable intervalDisposable;

    #endregion

    #region plugin -----------------------------------------------------------------

    [SerializeField] private DeviceInfoPresenter deviceInfoPresenter;

    #endregion

    #region Lifecycle -------------------------------------------------------------

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void OnEnable()
    {
        // Interval first emits after one second, not at once, so version text appears a second
        // after enabling and then refreshes every second.
        intervalDisposable = Observable
            .Interval(TimeSpan.FromMilliseconds(1000))
            .TakeUntilDisable(this)
            .Subscribe(_ =>
            {
                
                // === HMD Version ===
                var hmdDict = SHARPManager.Instance.Version_GetHmd();
            
                // Reused as the out target for each lookup; a key missing from the dictionary just
                // skips that SetHmdVersion call.
                int val;

                // "X" gives uppercase hex without padding, so 255 becomes "FF"; RGB and STEREOCAM
                // use plain decimal instead.
                if (hmdDict.TryGetValue(VersionKey.ver_mcu, out val))
                    PopupManager.Instance.SetHmdVersion(VersionType.MCU, val.ToString("X"));

                if (hmdDict.TryGetValue(VersionKey.ver_rgb, out val))
                    PopupManager.Instance.SetHmdVersion(VersionType.RGB, val.ToString());

                if (hmdDict.TryGetValue(VersionKey.ver_ste, out val))
                    PopupManager.Instance.SetHmdVersion(VersionType.STEREOCAM, val.ToString());

                if (hmdDict.TryGetValue(VersionKey.ver_dpcont, out val))
                    PopupManager.Instance.SetHmdVersion(VersionType.DISP, val.ToString("X"));

                // The codec entry is set only when both keys exist; each half is padded to eight
                // hex digits, so 255 and 16 give "000000FF+00000010".
                if (hmdDict.TryGetValue(VersionKey.ver_codecf, out val)
                    && hmdDict.TryGetValue(VersionKey.ver_codecr, out int val2))
                {
                    string codec = val.ToString("X8") + "+" + val2.ToString("X8");
                    PopupManager.Instance.SetHmdVersion(VersionType.CODEC, codec);
                }

                if (hmdDict.TryGetValue(VersionKey.ver_fpga1, out val))
                    PopupManager.Instance.SetHmdVersion(VersionType.FPGAB1, val.ToString("X"));

                if (hmdDict.TryGetValue(VersionKey.ver_fpga2, out val))
                    PopupManager.Instance.SetHmdVersion(VersionType.FPGAB2, val.ToString("X"));

                // "0000" pads to four decimal digits, so 7 becomes "0007"; longer numbers print in
                // full.
                if (hmdDict.TryGetValue(VersionKey.ver_usbmux, out val))
                    PopupManager.Instance.SetHmdVersion(VersionType.USBMUX, val.ToString("0000"));


                // === Controller Version ===
                var ctrlDict = SHARPManager.Instance.Version_GetController();
            
                // Controller versions are int arrays read as three parts; an array with fewer than
                // three elements throws inside the subscription.
                int[] arr;

                if (ctrlDict.TryGetValue(VersionKey.ver_rf, out arr))
                {
                    // For example, {1, 2, 3} becomes "V1.2.3"; any elements after the third are
                    // ignored.
                    string rf = "V" + arr[0] + "." + arr[1] + "." + arr[2];
                    PopupManager.Instance.SetCtrlVersion(VersionType.RF, rf);
                }

                if (ctrlDict.TryGetValue(VersionKey.ver_lct, out arr))
                {
                    string lc = "V" + arr[0] + "." + arr[1] + "." + arr[2];
                    PopupManager.Instance.SetCtrlVersion(VersionType.LCT, lc);
                }

                if (ctrlDict.TryGetValue(VersionKey.ver_rct, out arr))
                {
                    string rc = "V" + arr[0] + "." + arr[1] + "." + arr[2];
                    PopupManager.Instance.SetCtrlVersion(VersionType.RCT, rc);
                }
            });
    }

    private void OnDisable()
    {
        intervalDisposable?.Dispose();
        intervalDisposable = null;
    }

    #endregion

    #region Method ----------------------------------------------------------------

    /// <summary>
    /// Undoes the lock applied by the update, reset and resume handlers, after the presenter
    /// rebuilds its objects.
    /// </summary>
    public void OnReturnTop()
    {
        deviceInfoPresenter.OnReturnTop();
        InputEventProvider.Instance.gameObject.SetActive(true);
        TabGroupManager.Instance.TabsButtonAllInteractableTrue(TabType.DeviceInfo);
        WindowsTitleBar.Instance.SetCloseButtonEnabled(true);
    }

    /// <summary>
    /// When the limitation is on, only the thermal error view is shown; nothing is locked or
    /// requested.
    /// </summary>
    public void OnHmdUpdate()
    {
        // メソッドが true を返す場合、熱制限が有効と判断できます。
        bool isTermalRestricted = SHARPManager.Instance.IsFirmwareUpdateLimitation();
        if (isTermalRestricted == true)
        {
            // メソッドが true の場合はアップグレードのフローを中止し、熱制限画面へと遷移する。
            deviceInfoPresenter.OnHmdUpdateTermalError();

            return;
        }
        
        // Disable UI Control.
        InputEventProvider.Instance.gameObject.SetActive(false);
        // Together with the input switch above, this locks navigation before UpgradeStart is sent;
        // OnReturnTop is the call that unlocks it.
        TabGroupManager.Instance.TabButtonAnyInteractable(TabType.DeviceInfo);
        WindowsTitleBar.Instance.SetCloseButtonEnabled(false);
        
        // Firmwareアップデートの開始要求通知を上げる
        SHARPManager.Instance.UpgradeStart(xrostellalink.XrostellalinkVR1.UpdateType.HMDUpdate);

        // Start Update.
        deviceInfoPresenter.UpdateStart((int)xrostellalink.XrostellalinkVR1.UpdateType.HMDUpdate);
        
        // Pull-out and insertUIを表示させる
        deviceInfoPresenter.OnHmdUpdate();
        Debug.Log("[DeviceInfoManager] OnHmdUpdate() > finish");
    }

    /// <summary>
    /// With onNext false, the thermal check, the lock and the request are all skipped, and false is
    /// only forwarded to the presenter's controller progress view.
    /// </summary>
    public void OnCtrlUpdate(bool onNext)
    {
        if (onNext)
        {
            // メソッドが true を返す場合、熱制限が有効と判断できます。
            bool isTermalRestricted = SHARPManager.Instance.IsFirmwareUpdateLimitation();
            if (isTermalRestricted == true)
            {
                // メソッドが true の場合はアップグレードのフローを中止し、熱制限画面へと遷移する。
                deviceInfoPresenter.OnCtrlUpdateTermalError();
            
                return;
            }
            
            // Disable UI Control.
            InputEventProvider.Instance.gameObject.SetActive(false);
            TabGroupManager.Instance.TabButtonAnyInteractable(TabType.DeviceInfo);
            WindowsTitleBar.Instance.SetCloseButtonEnabled(false);
        
            // Firmwareアップデートの開始要求通知を上げる
            SHARPManager.Instance.UpgradeStart(xrostellalink.XrostellalinkVR1.UpdateType.CtrlUpdate);

            // Start Update.
            deviceInfoPresenter.UpdateStart((int)xrostellalink.XrostellalinkVR1.UpdateType.CtrlUpdate);

            // Pull-out and insert UIを表示させる
            deviceInfoPresenter.OnCtrlUpdate(true);
        }
        else
        {
            deviceInfoPresenter.OnCtrlUpdate(false);
        }
    }

    /// <summary>
    /// Unlike the two update handlers, reset runs without a limitation check and always locks the
    /// UI and sends the request.
    /// </summary>
    public void OnReset()
    {
        // Disable UI Control.
        InputEventProvider.Instance.gameObject.SetActive(false);
        TabGroupManager.Instance.TabButtonAnyInteractable(TabType.DeviceInfo);
        WindowsTitleBar.Instance.SetCloseButtonEnabled(false);

        // Firmwareアップデートの開始要求通知を上げる
        SHARPManager.Instance.UpgradeStart(xrostellalink.XrostellalinkVR1.UpdateType.Reset);

        // Start Update.
        deviceInfoPresenter.UpdateStart((int)xrostellalink.XrostellalinkVR1.UpdateType.Reset);

        // Pull-out and insert UIを表示させる
        deviceInfoPresenter.OnReset();
    }

    /// <summary>
    /// Resumes an operation already in progress, so no UpgradeStart is sent; it only relocks the
    /// UI, restarts progress polling with the matching type and shows the progress screen.
    /// </summary>
    public void OnResumeUpdating(UpdateType updateType)
    {
        // Disable UI Control.
        InputEventProvider.Instance.gameObject.SetActive(false);
        TabGroupManager.Instance.TabButtonAnyInteractable(TabType.DeviceInfo);
        WindowsTitleBar.Instance.SetCloseButtonEnabled(false);

        // Start Update.
        switch (updateType)
        {
            // Maps the three passed-in values onto the library's update types; any other value
            // starts no polling, but ResumeUpdating below still runs.
            case UpdateType.HMD:
                deviceInfoPresenter.UpdateStart((int)xrostellalink.XrostellalinkVR1.UpdateType.HMDUpdate);
                break;
            case UpdateType.Ctrl:
                deviceInfoPresenter.UpdateStart((int)xrostellalink.XrostellalinkVR1.UpdateType.CtrlUpdate);
                break;
            case UpdateType.Reset:
                deviceInfoPresenter.UpdateStart((int)xrostellalink.XrostellalinkVR1.UpdateType.Reset);
                break;
        }

        // アップグレード進捗画面を表示させる
        deviceInfoPresenter.ResumeUpdating(updateType);
    }

    #endregion
}
