/*
 * Drives the home tab UI. It reports slider and toggle changes through three public Action fields
 * and receives state back through the Set methods, which update the headset, light, controller and
 * banner visuals. The sound slider plays a preview clip on pointer release, comparing the new
 * value with the one recorded at the last preview. The connect button hides the main content and
 * shows the pairing view until ClosePairingView or ShowMainObj restores it. The connect button's
 * CanvasGroup is only cached in Start, so SetControllerConnectPresence needs Start to have run.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

public class HomeView : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup hmdGroup;
    [SerializeField]
    private CanvasGroup lightGroup;
    [SerializeField]
    private Slider soundSlider;
    [SerializeField]
    private Slider lightSlider;
    [SerializeField]
    private Sprite[] soundSprites;
    [SerializeField]
    private Image sliderIconImage;
    [SerializeField]
    private EventTrigger soundSliderTrigger;
    [SerializeField]
    private AudioSource audioSource;
    [SerializeField]
    private AudioClip volup_audioClip;
    [SerializeField]
    private AudioClip voldown_audioClip;
    [SerializeField]
    private AudioClip volmax_audioClip;
    [SerializeField]
    private Toggle audiopreviewSetting;
    [SerializeField]
    private Button buttonHmdUpdateHeader;
    [SerializeField]
    private Button buttonCtrlUpdateHeader;
    [SerializeField]
    private Button m_buttonConnectCtrl;
    [SerializeField]
    private Button m_buttonCancelCtrl;
    [SerializeField]
    private GameObject homeTabRootObj;
    [SerializeField]
    private GameObject homeTabMainObj;
    [SerializeField]
    private GameObject hmdConnectText;
    [SerializeField]
    private GameObject hmdTrackingLevelText;
    [SerializeField]
    private GameObject ControllerExplanationObj;
    [SerializeField]
    private GameObject connectCtrlButtonObj;
    [SerializeField]
    private GameObject cancelCtrlButtonObj;
    [SerializeField]
    private GameObject hmdUpdateHeader;
    [SerializeField]
    private GameObject ctrlUpdateHeader;
    [SerializeField]
    private ControllerView leftControllerView;
    [SerializeField]
    private ControllerView rightControllerView;
    [SerializeField]
    private PairingView pairingView;
    /// <summary>
    /// Cached from connectCtrlButtonObj in Start. It sets the connect button's interactability and
    /// fade in SetControllerConnectPresence.
    /// </summary>
    private CanvasGroup connectCtrlCanvasGroup;

    /// <summary>
    /// Pointer-up entry, created once per view and added once to the sound slider's EventTrigger.
    /// </summary>
    private EventTrigger.Entry entry_up = new EventTrigger.Entry();

    /// <summary>
    /// Slider value at the last played preview, or at Start. PlayPreview uses it to pick the up,
    /// down or max clip, and it changes only when a clip plays.
    /// </summary>
    private float prev_volume;

    /// <summary>
    /// Assigned by an outside listener. Each is invoked with ?. so an unassigned callback is simply
    /// skipped.
    /// </summary>
    [HideInInspector]
    public System.Action<int> OnLightSliderChanged;
    [HideInInspector]
    public System.Action<float> OnSoundSliderChanged;
    [HideInInspector]
    public System.Action<bool> OnAudioPreviewSettingChanged;

    private void Start()
    {
        connectCtrlCanvasGroup = connectCtrlButtonObj.GetComponent<CanvasGroup>();
        SetOnChangeLightVolumeCallback();
        SetOnChangeSoundVolumeCallback();
        SetOnChangeAudioPreviewSettingCallback();
        SetOnReleaseSoundVolumeCallback();
        // Captured after the callbacks are wired, so the first release compares against the
        // slider's startup value.
        prev_volume = soundSlider.value;
        buttonHmdUpdateHeader.onClick.AddListener(() =>
        {
            TabGroupManager.Instance.OnChangeTab(TabType.DeviceInfo);
        });
        buttonCtrlUpdateHeader.onClick.AddListener(() =>
        {
            TabGroupManager.Instance.OnChangeTab(TabType.DeviceInfo);
        });

        // Notifies HomeManager, swaps the main content for the pairing view, calls TabGroupManager
        // with the Home tab and disables the title bar close button.
        m_buttonConnectCtrl.onClick.AddListener(() =>
        {
            HomeManager.Instance.OnConnectCtrlButton();
            homeTabMainObj.SetActive(false);
            pairingView.StartShow();
            TabGroupManager.Instance.TabButtonAnyInteractable(TabType.Home);
            WindowsTitleBar.Instance.SetCloseButtonEnabled(false);
        });

        // Cancel does not disconnect directly. It opens the disconnect confirmation, whose Delete
        // button calls HomeManager.CtrConnectCancel.
        m_buttonCancelCtrl.onClick.AddListener(() =>
        {
            PopupManager.Instance.OnCtrlDisconnectFadePanelOpen();
        });

    }

    /// <summary>
    /// UniRx emits the slider's current value on subscribe, and Skip(1) drops that first value.
    /// Later changes still fire, including ones made through SetLightSliderValue. The float is
    /// truncated to int, so 37.8 becomes 37.
    /// </summary>
    private void SetOnChangeLightVolumeCallback()
    {
        // Slider が値を変更したときに処理
        lightSlider.OnValueChangedAsObservable().Skip(1).Subscribe(x =>
        {
            OnLightSliderChanged?.Invoke((int)x);
        }).AddTo(this);
    }

    /// <summary>
    /// There is no Skip here, so the current value is sent once at subscribe time, which also sets
    /// the icon at startup. soundSprites[1] is used at exactly zero and [0] otherwise, so the array
    /// needs at least two entries.
    /// </summary>
    private void SetOnChangeSoundVolumeCallback()
    {
        // Slider が値を変更したときに処理
        soundSlider.OnValueChangedAsObservable().Subscribe(x =>
        {
            OnSoundSliderChanged?.Invoke(x);
            if (soundSlider.value == 0)
            {
                sliderIconImage.sprite = soundSprites[1];
            }
            else
            {
                sliderIconImage.sprite = soundSprites[0];
            }
        }).AddTo(this);
    }

    /// <summary>
    /// Preview runs on pointer release rather than on every value change, so one drag plays at most
    /// one clip.
    /// </summary>
    private void SetOnReleaseSoundVolumeCallback()
    {
        // マウス左離したときに処理
        entry_up.eventID = EventTriggerType.PointerUp;
        entry_up.callback.AddListener((eventData) =>
        {
            PlayPreview();
        });
        soundSliderTrigger.triggers.Add(entry_up);
    }
    /// <summary>
    /// The toggle's current state is emitted once at subscribe. SetAudioPreviewSetting's assignment
    /// fires it again.
    /// </summary>
    private void SetOnChangeAudioPreviewSettingCallback()
    {
        // トグルが値を変更したときに処理
        audiopreviewSetting.OnValueChangedAsObservable().Subscribe(x =>
        {
            OnAudioPreviewSettingChanged?.Invoke(x);
        }).AddTo(this);
    }
    /// <summary>
    /// Plays nothing when preview is off, the source or any clip is unassigned, or the value is
    /// unchanged. Otherwise, with maxValue 100 and prev_volume 40, releasing at 60 plays the up
    /// clip, at 100 the max clip and at 20 the down clip, and the new value becomes prev_volume.
    /// </summary>
    private void PlayPreview()
    {
        if (audiopreviewSetting.isOn == false) { return; }
        if (audioSource == null || volup_audioClip == null || voldown_audioClip == null || volmax_audioClip == null) { return; }
        if (soundSlider.value == prev_volume) { return; }
        if (soundSlider.value >= prev_volume)
        {
            if (soundSlider.value == soundSlider.maxValue)
            {
                audioSource.PlayOneShot(volmax_audioClip);
            }
            else
            {
                audioSource.PlayOneShot(volup_audioClip);
            }
        }
        else
        {
            audioSource.PlayOneShot(voldown_audioClip);
        }
        prev_volume = soundSlider.value;
    }

    public void ShowMainObj()
    {
        homeTabMainObj.SetActive(true);
    }

    /// <summary>
    /// Ends the pairing display and brings back the main content that the connect button hid.
    /// </summary>
    public void ClosePairingView()
    {
        pairingView.EndShow();
        homeTabMainObj.SetActive(true);
    }

    /// <summary>
    /// Does nothing while homeTabRootObj is inactive, so a change made then is lost until the next
    /// call. Closing dims the HMD group to 0.38 alpha, stops its input, and hides the tracking
    /// text, both banners and the controller explanation. Opening restores alpha, input and the
    /// explanation, but leaves tracking and banners to their own setters.
    /// </summary>
    public void SetHmdConnectionPresence(bool isOpen)
    {
        if (homeTabRootObj.activeSelf)
        {
            if (isOpen)
            {
                hmdGroup.alpha = 1;
                hmdGroup.blocksRaycasts = true;
                hmdConnectText.SetActive(false);
                ControllerExplanationObj.SetActive(true);
            }
            else
            {
                hmdGroup.alpha = 0.38f;
                hmdGroup.blocksRaycasts = false;
                hmdConnectText.SetActive(true);
                hmdTrackingLevelText.SetActive(false);
                hmdUpdateHeader.SetActive(false);
                ctrlUpdateHeader.SetActive(false);
                ControllerExplanationObj.SetActive(false);
            }
        }
    }

    public void SetTrackingStateText(bool isOn)
    {
        hmdTrackingLevelText.SetActive(isOn);
    }

    public void SetAudioPreviewSetting(bool isOn)
    {
        audiopreviewSetting.isOn = isOn;
    }

    /// <summary>
    /// Fires OnSoundSliderChanged and updates the icon but leaves prev_volume alone, so the next
    /// release compares against the last previewed value.
    /// </summary>
    public void SetSoundSliderValue(float value)
    {
        soundSlider.value = value;
    }

    public void SetLightSliderValue(float value)
    {
        lightSlider.value = value;
    }

    /// <summary>
    /// Sets value, fade and input together. Assigning the value also fires OnLightSliderChanged.
    /// </summary>
    public void SetLightSliderPresence(float value, float alpha, bool isBlockRaycasts)
    {
        lightSlider.value = value;
        lightGroup.alpha = alpha;
        lightGroup.blocksRaycasts = isBlockRaycasts;
    }

    public void SetControllerExplanationPresence(bool isOn)
    {
        ControllerExplanationObj.SetActive(isOn);
    }

    /// <summary>
    /// The banner shows only while the main content is active. A true call during pairing forces it
    /// off, and it stays off until called again.
    /// </summary>
    public void SetHmdUpdateBnnerPresence(bool isOn)
    {
        if (homeTabMainObj.activeSelf)
        {
            hmdUpdateHeader.SetActive(isOn);
        }
        else
        {
            hmdUpdateHeader.SetActive(false);
        }
    }

    /// <summary>
    /// Connect and cancel buttons are toggled independently, so the caller decides whether both,
    /// one or neither show.
    /// </summary>
    public void SetControllerConnectPresence(bool interactable, float alpha,
        bool isConnectBtnOn, bool isCancelBtnOn)
    {
        connectCtrlCanvasGroup.interactable = interactable;
        connectCtrlCanvasGroup.alpha = alpha;
        connectCtrlButtonObj.SetActive(isConnectBtnOn);
        cancelCtrlButtonObj.SetActive(isCancelBtnOn);
    }

    /// <summary>
    /// Ctrl values other than Left and Right are ignored, here and in SetControllerStatePresence.
    /// </summary>
    public void SetControllerStateReset(Ctrl type)
    {
        switch (type)
        {
            case Ctrl.Left:
                leftControllerView.ResetState();
                break;
            case Ctrl.Right:
                rightControllerView.ResetState();
                break;
            default:
                break;
        }
    }

    public void SetControllerStatePresence(Ctrl type, int battery, bool pair, bool connect)
    {
        switch (type)
        {
            case Ctrl.Left:
                leftControllerView.UpdateState(battery, pair, connect);
                break;
            case Ctrl.Right:
                rightControllerView.UpdateState(battery, pair, connect);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Same visibility rule as SetHmdUpdateBnnerPresence, applied to the controller banner.
    /// </summary>
    public void SetCtrlUpdateBnnerPresence(bool isOn)
    {
        if (homeTabMainObj.activeSelf)
        {
            ctrlUpdateHeader.SetActive(isOn);
        }
        else
        {
            ctrlUpdateHeader.SetActive(false);
        }
    }
}
