/*
 * Drives the device information screen and its three flows, HMD update, controller update and
 * reset, which sit at indexes 0, 1 and 2 in the panel, slider and home-button lists. Start wires
 * the home buttons to open confirm panels and routes pointer-up events on three triggers to the
 * presenter. The presenter then steps the flow through the public methods, each returning true.
 * PresetTargetDeviceProgressObj selects the current, next, failure and finish panels, the slider,
 * the updating view and the animated text root, and the later progress, banner, text and
 * transition calls act on that selection, so it has to run first.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using xrostellalink;

public class DeviceInfoView : MonoBehaviour
{
    /// <summary>
    /// Receives the pointer-up names "HMDVersion", "CTRLVersion" and "Help" from the triggers
    /// registered in Start.
    /// </summary>
    [SerializeField] DeviceInfoPresenter presenter = default;

    // ボタン
    [SerializeField] Button m_hmdUpdateButton = default;
    [SerializeField] Button m_ctrlUpdateButton = default;
    [SerializeField] Button m_resetButton = default;
    [SerializeField] EventTrigger m_hmdEventTrigger;  // イベントトリガー
    [SerializeField] EventTrigger m_ctrlEventTrigger; // イベントトリガー
    [SerializeField] EventTrigger m_resetEventTrigger; // イベントトリガー
    [SerializeField] GameObject mainPanel;
    /// <summary>
    /// Index 0 is the HMD button, 1 the controller button and 2 the reset button; an alpha of 0.38
    /// marks a disabled button.
    /// </summary>
    [SerializeField] CanvasGroup[] deviceInfoHomeButtons;
    /// <summary>
    /// Labels for the HMD and controller buttons only, at indexes 0 and 1.
    /// </summary>
    [SerializeField] TextMeshProUGUI[] updateButtonText;
    /// <summary>
    /// The colour of entry 0 is captured in Start, and SetColor rewrites both entries from it, so
    /// both end up with the same RGB.
    /// </summary>
    [SerializeField] TextMeshProUGUI[] checkTexts;
    [SerializeField] GameObject helpObj;

    // 表示系
    [SerializeField] HmdUpdateView hmdUpdateView = default;
    [SerializeField] CtrlUpdateView ctrlUpdateView;
    [SerializeField] HmdUpdateView resetUpdateView;

    [SerializeField] UpdateErrorView hmdUpdateFailureView;
    [SerializeField] UpdateErrorView ctrlUpdateFailureView;
    [SerializeField] CtrlFirmwareUpdateBannerView ctrlFirmwareUpdateBannerView;
    [SerializeField] HmdPlugBannerView hmdPlugBannerView;

    /// <summary>
    /// These four lists follow the HMD, controller, reset order; failure and finish are indexed by
    /// the cast DeviceHomeButtonType, so its numeric values have to match this order.
    /// </summary>
    [SerializeField] List<GameObject> panelUpdateConfirm;
    [SerializeField] List<GameObject> panelUpdateNow;
    [SerializeField] List<GameObject> panelUpdateFinish;
    [SerializeField] List<GameObject> panelUpdateFailure;
    /// <summary>
    /// The pull-out screen that HMD update and reset both reach before their finish panel; its
    /// ConnectPullOutText child switches between update and reset wording.
    /// </summary>
    [SerializeField] GameObject hmdConnectPullOut;
    [SerializeField] List<Slider> sliderUpdateNow;
    [SerializeField] GameObject ctrlNoBatteryObj;
    /// <summary>
    /// Every panel that ReStructureGameOcject hides when the screen returns to the main panel.
    /// </summary>
    [SerializeField] List<GameObject> nonMainPanels;
    private TextMeshProUGUI pullOutConnectOriginText;
    /// <summary>
    /// Default pull-out wording, captured on each enable and restored by
    /// SetPulloutConenctDefaultText and by the HMD branch of PresetTargetDeviceProgressObj.
    /// </summary>
    private string pullOutConnectDefualtText;
    private Color checkTextColor;

    /// <summary>
    /// 初期化処理の呼び出し確認
    /// </summary>
    [HideInInspector] public bool ViewLoaded = false;

    /// <summary>
    /// failureObj through textRoot are set by PresetTargetDeviceProgressObj and keep their values
    /// until its next call.
    /// </summary>
    private GameObject failureObj;
    private GameObject updateFinish;
    private IUpdatingView updatingView;
    private GameObject current;
    /// <summary>
    /// The screen after current: the pull-out screen for HMD update and reset, and the controller
    /// finish panel otherwise.
    /// </summary>
    private GameObject next;
    private Slider slider;
    private Transform textRoot;

    private void Start()
    {
        // Read before any SetColor call, so later alpha changes keep the original RGB.
        checkTextColor = checkTexts[0].color;
        // Repeats the lookup already done in OnEnable, which runs before Start.
        pullOutConnectOriginText = hmdConnectPullOut.transform.Find("ConnectPullOutText").GetComponent<TextMeshProUGUI>();
        pullOutConnectDefualtText = pullOutConnectOriginText.text;

        // Each home button hides the main panel and shows its own confirm panel; the confirm
        // panels then call the manager to go on or return.
        m_hmdUpdateButton.onClick.AddListener(() =>
        {
            mainPanel.SetActive(false);
            panelUpdateConfirm[0].SetActive(true);
        }
        );

        m_ctrlUpdateButton.onClick.AddListener(() =>
        {
            mainPanel.SetActive(false);
            panelUpdateConfirm[1].SetActive(true);

        }
        );

        m_resetButton.onClick.AddListener(() =>
        {
            mainPanel.SetActive(false);
            panelUpdateConfirm[2].SetActive(true);
        }
        );

        // HMDバージョン確認メッセージ表示
        AddOrGetEntry(m_hmdEventTrigger, EventTriggerType.PointerUp).callback
            .AddListener((data) =>
            {
                presenter.OnPointerUp("HMDVersion");
            }
            );

        // CTRLバージョン確認メッセージ表示
        AddOrGetEntry(m_ctrlEventTrigger, EventTriggerType.PointerUp).callback
            .AddListener((data) =>
            {
                presenter.OnPointerUp("CTRLVersion");
            }
            );

        // ヘルプページ表示
        AddOrGetEntry(m_resetEventTrigger, EventTriggerType.PointerUp).callback
            .AddListener((data) =>
            {
                var pd = data as PointerEventData;
                BuildAdapter.Log.Info($"PointerUp! pointerId={pd?.pointerId}");
                presenter.OnPointerUp("Help");
                // Besides notifying the presenter, the help trigger opens the help page directly.
                ApplicationOpenURL.Instance.Onclick(SHARP_URLS.SHARP_HELP);
            }
            );
        // Set last, so a true value means every listener above is registered.
        ViewLoaded = true;
    }

    // ボタンイベントトリガーの登録
    EventTrigger.Entry AddOrGetEntry(EventTrigger trigger, EventTriggerType type)
    {
        // Reuses an existing entry for the event type, so listeners join it rather than a second
        // entry firing on the same event; when none exists, a new entry is appended.
        foreach (var e in trigger.triggers)
        {
            if (e.eventID == type)
            {
                return e;
            }
        }

        // 指定されたタイプがなければ追加
        var entry = new EventTrigger.Entry() { eventID = type };
        trigger.triggers.Add(entry);
        return entry;
    }

    /// <summary>
    /// 有効化時の初期化処理
    /// </summary>
    private void OnEnable()
    {
        pullOutConnectOriginText = hmdConnectPullOut.transform.Find("ConnectPullOutText").GetComponent<TextMeshProUGUI>();
        pullOutConnectDefualtText = pullOutConnectOriginText.text;
        // Each enable starts from the main panel with every update-step panel hidden.
        ReStructureGameOcject();
    }

    /// <summary>
    /// メイン画面に戻った時にアップデートシーケンスのステップになっている情報を開放する
    /// </summary>
    public void ReStructureGameOcject()
    {
        mainPanel?.SetActive(true);
        foreach (GameObject hpanel in nonMainPanels)
        {
            hpanel?.SetActive(false);
        }
    }

    /// <summary>
    /// HMD情報ボタンを有効/不可にする
    /// </summary>
    /// <param name="type">enable/limited/disable</param>
    /// <returns></returns>
    public bool SetInteractableHmdObj(DeviceButtonInteractable type)
    {
        switch (type)
        {
            case DeviceButtonInteractable.Enable:
                // Enable shows the updatable label on a live button; Limited keeps full alpha but
                // blocks clicks and raycasts under the safe label; Disable blocks them too, dims
                // to 0.38 and shows the none label.
                updateButtonText[0].text = XrostellalinkCaption.UpdateButtonLabelHmd + XrostellalinkCaption.UpdateButtonUpdatable;
                deviceInfoHomeButtons[0].alpha = 1f;
                deviceInfoHomeButtons[0].interactable = true;
                deviceInfoHomeButtons[0].blocksRaycasts = true;
                break;
            case DeviceButtonInteractable.Limited:
                updateButtonText[0].text = XrostellalinkCaption.UpdateButtonLabelHmd + XrostellalinkCaption.UpdateButtonSafe;
                deviceInfoHomeButtons[0].alpha = 1f;
                deviceInfoHomeButtons[0].interactable = false;
                deviceInfoHomeButtons[0].blocksRaycasts = false;
                break;
            case DeviceButtonInteractable.Disable:
                updateButtonText[0].text = XrostellalinkCaption.UpdateButtonLabelHmd + XrostellalinkCaption.UpdateButtonNone;
                deviceInfoHomeButtons[0].alpha = 0.38f;
                deviceInfoHomeButtons[0].interactable = false;
                deviceInfoHomeButtons[0].blocksRaycasts = false;
                break;
        }
        return true;
    }

    /// <summary>
    /// CTRL情報ボタンを有効/不可にする
    /// </summary>
    /// <param name="type">enable/limited/disable</param>
    /// <returns></returns>
    public bool SetInteractableCtrlObj(DeviceButtonInteractable type)
    {
        // Same three states as SetInteractableHmdObj, applied to index 1.
        switch (type)
        {
            case DeviceButtonInteractable.Enable:
                updateButtonText[1].text = XrostellalinkCaption.UpdateButtonLabelCtrl + XrostellalinkCaption.UpdateButtonUpdatable;
                deviceInfoHomeButtons[1].alpha = 1f;
                deviceInfoHomeButtons[1].interactable = true;
                deviceInfoHomeButtons[1].blocksRaycasts = true;
                break;
            case DeviceButtonInteractable.Limited:
                updateButtonText[1].text = XrostellalinkCaption.UpdateButtonLabelCtrl + XrostellalinkCaption.UpdateButtonSafe;
                deviceInfoHomeButtons[1].alpha = 1f;
                deviceInfoHomeButtons[1].interactable = false;
                deviceInfoHomeButtons[1].blocksRaycasts = false;
                break;
            case DeviceButtonInteractable.Disable:
                updateButtonText[1].text = XrostellalinkCaption.UpdateButtonLabelCtrl + XrostellalinkCaption.UpdateButtonNone;
                deviceInfoHomeButtons[1].alpha = 0.38f;
                deviceInfoHomeButtons[1].interactable = false;
                deviceInfoHomeButtons[1].blocksRaycasts = false;
                break;
        }
        return true;
    }

    /// <summary>
    /// リセットボタンを有効/不可にする
    /// </summary>
    /// <param name="isReset">True：有効、False：不可</param>
    /// <returns></returns>
    public bool SetInteractableResetObj(bool isReset)
    {
        // The reset button has no label to change, only its alpha and interactivity.
        if (isReset)
        {
            deviceInfoHomeButtons[2].alpha = 1f;
            deviceInfoHomeButtons[2].interactable = true;
            deviceInfoHomeButtons[2].blocksRaycasts = true;
        }
        else
        {
            deviceInfoHomeButtons[2].alpha = 0.38f;
            deviceInfoHomeButtons[2].interactable = false;
            deviceInfoHomeButtons[2].blocksRaycasts = false;
        }
        return true;
    }

    /// <summary>
    /// ボタン内テキストの色変更
    /// </summary>
    /// <param name="isOpen">True:アクティブ、False:非アクティブ</param>
    /// <returns></returns>
    public bool SetColor(bool isOpen)
    {
        if (isOpen)
        {
            // Both texts keep the captured RGB; only alpha changes, 1 when open and 0.38 when not.
            checkTexts[0].color = new Color(checkTextColor.r, checkTextColor.g, checkTextColor.b, 1f);
            checkTexts[1].color = new Color(checkTextColor.r, checkTextColor.g, checkTextColor.b, 1f);

        }
        else
        {
            checkTexts[0].color = new Color(checkTextColor.r, checkTextColor.g, checkTextColor.b, 0.38f);
            checkTexts[1].color = new Color(checkTextColor.r, checkTextColor.g, checkTextColor.b, 0.38f);
        }
        return true;
    }

    /// <summary>
    /// HMDバージョン確認ダイアログ表示
    /// </summary>
    /// <returns></returns>
    public bool OpenHmDVersionDialog()
    {
        PopupManager.Instance.OnHmdVersionPanelOpen();
        return true;
    }

    /// <summary>
    /// CTRLバージョン確認ダイアログ表示
    /// </summary>
    /// <returns></returns>
    public bool OpenCtrlVersionDialog()
    {
        PopupManager.Instance.OnCtrlVersionPanelOpen();
        return true;
    }

    /// <summary>
    /// HMD更新確認画面からHMD更新画面の移行
    /// </summary>
    /// <returns></returns>
    public bool EnterHmdProgress()
    {
        panelUpdateConfirm[0].SetActive(false);
        panelUpdateNow[0].SetActive(true);
        return true;
    }

    /// <summary>
    /// CTRL更新確認画面からCTRL更新画面の移行
    /// </summary>
    /// <returns></returns>
    public bool EnterCtrlProgress(bool onNext)
    {
        // When onNext is false, the progress panel stays hidden and the no-battery notice is shown
        // instead.
        if (onNext)
        {
            ctrlNoBatteryObj.SetActive(false);
            panelUpdateConfirm[1].SetActive(false);
            panelUpdateNow[1].SetActive(true);
        }
        else
        {
            panelUpdateConfirm[1].SetActive(false);
            ctrlNoBatteryObj.SetActive(true);
            panelUpdateNow[1].SetActive(false);
        }
        return true;
    }

    /// <summary>
    /// リセット確認画面からリセット画面の移行
    /// </summary>
    /// <returns></returns>
    public bool EnterResetProgress()
    {
        panelUpdateConfirm[2].SetActive(false);
        panelUpdateNow[2].SetActive(true);
        return true;
    }


    /// <summary>
    /// HMD更新エラー画面にメッセージ文字を表示する
    /// </summary>
    /// <returns>処理可:True、処理不可:False</returns>
    public bool SetMessageHmdFailureview()
    {
        hmdUpdateFailureView.SetMessage(XrostellalinkCaption.UpdateErrorCommon);
        return true;
    }

    /// <summary>
    /// CTRL更新エラー画面にメッセージ文字を表示する
    /// </summary>
    /// <returns>処理可:True、処理不可:False</returns>
    public bool SetMessageCtrlFailureview()
    {
        ctrlUpdateFailureView.SetMessage(XrostellalinkCaption.UpdateErrorCommon);
        return true;
    }

    /// <summary>
    /// 更新ステップごとに表示部を切り替えられるようにする
    /// </summary>
    /// <param name="buttonType">ボタンの種類</param>
    /// <param name="updateType">更新ステップ</param>
    /// <returns></returns>
    public bool PresetTargetDeviceProgressObj(DeviceHomeButtonType buttonType,
    XrostellalinkVR1.UpdateType updateType)
    {
        failureObj = panelUpdateFailure[(int)buttonType];
        updateFinish = panelUpdateFinish[(int)buttonType];
        // updatingView is cleared first, so a type matching no case leaves it null while current,
        // next and slider keep their earlier values.
        updatingView = null;
        switch (updateType)
        {
            case XrostellalinkVR1.UpdateType.HMDUpdate:
                // Restores the update wording in case an earlier reset replaced it.
                pullOutConnectOriginText.text = pullOutConnectDefualtText;
                updatingView = hmdUpdateView;
                current = panelUpdateNow[0];
                next = hmdConnectPullOut;
                slider = sliderUpdateNow[0];
                break;
            case XrostellalinkVR1.UpdateType.CtrlUpdate:
                updatingView = ctrlUpdateView;
                current = panelUpdateNow[1];
                // The controller flow has no pull-out step, so next is its finish panel and
                // IsNotConnectPullOut returns true.
                next = panelUpdateFinish[1];
                slider = sliderUpdateNow[1];
                break;
            case XrostellalinkVR1.UpdateType.Reset:
                updatingView = resetUpdateView;
                current = panelUpdateNow[2];
                // Reset shares the pull-out screen; PresetResetProgressObj then swaps its wording.
                next = hmdConnectPullOut;
                slider = sliderUpdateNow[2];
                break;
            default:
                break;
        }
        // The first child of the progress panel is what SetTextAnimation passes on, and
        // TextAnimation pulses the text on that object's own first child.
        textRoot = current.transform.GetChild(0);
        return true;
    }

    /// <summary>
    /// リセット時にコネクトパネルのアップデートという文言をリセットに置き換える
    /// </summary>
    /// <returns></returns>
    public bool PresetResetProgressObj()
    {
        // Replaces every occurrence of the update word with the reset word; once replaced, further
        // calls leave the text as it is.
        string resetMessage = pullOutConnectOriginText.text.Replace("アップデート", "リセット");
        pullOutConnectOriginText.text = resetMessage;
        return true;
    }

    /// <summary>
    /// HMDプラグ誘導画面の表示/非表示(CTRLステップ中用)
    /// </summary>
    /// <param name="isOn">表示：True、非表示：False</param>
    /// <returns>成功:True、失敗:False</returns>
    public bool ShowHmdPlugView(bool isOn)
    {
        // Only toggles the banner and leaves the progress caption alone, for the controller step.
        if (isOn)
            hmdPlugBannerView.StartShow();
        else
            hmdPlugBannerView.EndShow();
        return true;
    }

    /// <summary>
    /// HMDプラグ誘導画面の表示/非表示(HMDステップ中用)
    /// </summary>
    /// <param name="isOn">表示：True、非表示：False</param>
    /// <returns>成功:True、失敗:False</returns>
    public bool ShowHmdPlugViewWithout(bool isOn)
    {
        // Unlike ShowHmdPlugView, this also swaps the progress caption and the bottom notes, so
        // updatingView has to be set by PresetTargetDeviceProgressObj first.
        if (isOn)
        {
            hmdPlugBannerView.StartShow();
            // 中央テキストにHMDプラグを促すメッセージを表示
            updatingView.SetHmdPlugCaption(true);
            // 下部に表示している注意点メッセージを非表示
            updatingView.ShowBottomInfo(false);
        }
        else
        {
            hmdPlugBannerView.EndShow();
            // 中央テキストの表示を戻す
            updatingView.SetHmdPlugCaption(false);
            // 下部に表示していた注意点メッセージを表示
            updatingView.ShowBottomInfo(true);
        }
        return true;
    }

    /// <summary>
    /// 左右の電源ボタン長押し誘導画面の表示/非表示
    /// </summary>
    /// <param name="isOn">表示：True、非表示：False</param>
    /// <returns>成功:True、失敗:False</returns>
    public bool ShowCtrlPressView(bool isOn,
        CtrlFirmwareUpdateBannerView.ControllerType type)
    {
        if (isOn)
        {
            ctrlFirmwareUpdateBannerView.StartShow(type);
        }
        else
        {
            ctrlFirmwareUpdateBannerView.EndShow();
        }
        return true;
    }

    /// <summary>
    /// 下部テキストの表示/非表示
    /// </summary>
    /// <param name="isOn">表示：True、非表示：False</param>
    /// <returns></returns>
    public bool ShowBottomInfo(bool isOn)
    {
        if (isOn)
        {
            // Forwards to the updating view chosen by PresetTargetDeviceProgressObj.
            updatingView.ShowBottomInfo(true);
        }
        else
        {
            updatingView.ShowBottomInfo(false);
        }
        return true;
    }

    /// <summary>
    /// 更新ステップの進捗をスライダーに反映させる
    /// </summary>
    /// <param name="value">更新ステップの進捗</param>
    /// <returns></returns>
    public bool SetProgress(int value)
    {
        // The int is assigned as it is, so it is read against the slider's own minimum and
        // maximum.
        slider.value = value;
        return true;
    }

    /// <summary>
    /// 更新ステップのステータスを更新中から完了画面へ移行する
    /// </summary>
    /// <returns></returns>
    public bool TransitCurrentToNextObject()
    {
        // Moves from the progress panel to the pull-out screen, or for the controller straight to
        // its finish panel.
        SystemManager.ChangeActive(current, next);
        return true;
    }

    /// <summary>
    /// 更新ステップ中のステータスを更新完了に移行する
    /// </summary>
    /// <returns></returns>
    public bool TransitNextToFinishObject()
    {
        // For the controller, next already is the finish panel, so both arguments are the same
        // object.
        SystemManager.ChangeActive(next, updateFinish);
        return true;
    }

    /// <summary>
    /// 更新ステップのステータスを失敗に移行する
    /// </summary>
    /// <returns></returns>
    public bool TransitCurrentToFailObject()
    {
        // Replaces the progress panel with the failure panel chosen by the preset's button type.
        SystemManager.ChangeActive(current, failureObj);
        return true;
    }

    /// <summary>
    /// HMD更新及びリセット完了画面から「PCから抜いてください」画面へ移行済みかを判定する
    /// </summary>
    /// <returns>未移行：True、移行済み：False</returns>
    public bool IsNotConnectPullOut()
    {
        // A GameObject's gameObject is the object itself, so this compares next with the pull-out
        // screen.
        return next.gameObject != hmdConnectPullOut;
    }

    /// <summary>
    /// 温度エラーがでた際の表示調整（HMDステップ中）
    /// </summary>
    /// <returns></returns>
    public bool SetHmdUpdateTermalError()
    {
        // A thermal error goes from the confirm panel straight to the failure panel and skips the
        // progress panel.
        hmdUpdateFailureView.SetMessage(XrostellalinkCaption.UpdateErrorTermal);
        panelUpdateConfirm[0].SetActive(false);
        panelUpdateFailure[0].SetActive(true);
        return true;
    }

    /// <summary>
    /// テキストアニメーション処理を呼び出す
    /// </summary>
    /// <param name="isFinishAnimation"></param>
    /// <param name="duration"></param>
    /// <returns></returns>
    public bool SetTextAnimation(bool isFinishAnimation, float duration)
    {
        // textRoot comes from PresetTargetDeviceProgressObj; with the None animation type the
        // manager starts nothing.
        AnimationUIManager.Instance.StartAnimation(
            textRoot.gameObject,
            isFinishAnimation,
            duration);
        return true;
    }

    /// <summary>
    /// 温度エラーがでた際の表示調整（CTRLステップ中）
    /// </summary>
    /// <returns></returns>
    public bool SetCtrlUpdateTermalError()
    {
        ctrlUpdateFailureView.SetMessage(XrostellalinkCaption.UpdateErrorTermal);
        panelUpdateConfirm[1].SetActive(false);
        panelUpdateFailure[1].SetActive(true);
        return true;
    }


    /// <summary>
    /// HMD更新が成功後、コネクトパネルの文言をデフォルトに戻す
    /// </summary>
    /// <returns></returns>
    public bool SetPulloutConenctDefaultText()
    {
        // Writes only when the text differs from the captured default.
        if (!pullOutConnectOriginText.text.Equals(pullOutConnectDefualtText))
        {
            pullOutConnectOriginText.text = pullOutConnectDefualtText;
        }
        return true;
    }

    /// <summary>
    /// Reopens a flow's progress panel directly from the main panel, without the confirm step and
    /// without calling PresetTargetDeviceProgressObj; this UpdateType has different members from
    /// the enum the preset method takes.
    /// </summary>
    public void ResumeUpdatingPresence(UpdateType updateType)
    {
        mainPanel.SetActive(false);
        switch (updateType)
        {
            case UpdateType.HMD:
                panelUpdateNow[0].SetActive(true);
                break;
            case UpdateType.Ctrl:
                panelUpdateNow[1].SetActive(true);
                break;
            case UpdateType.Reset:
                panelUpdateNow[2].SetActive(true);
                break;
            default:
                break;
        }
    }
}
