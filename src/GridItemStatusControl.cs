/*
 * Gives a grid item hover and press visuals by registering pointer enter, down, up and exit
 * callbacks on an EventTrigger in Start, and adds that component if it is absent. Enter and exit
 * track whether the pointer is over the item. Down shows the pressed look, and up returns to the
 * highlighted or normal look depending on that flag. The normal look hides the button image and
 * restores the status text style: INSTALLED gets the gradient material and installed color, and
 * every other status gets the default material and uninstalled color.
 */
using BuildAdapter;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GridItemStatusControl : MonoBehaviour
{

    [Header("Item Backgroud Image")]
    [SerializeField]
    private Image bgImage;
    [SerializeField]
    private Color bgNormalColor;
    [SerializeField]
    private Color bgHighLightColor;
    [SerializeField]
    private Color bgPressedColor;

    [Header("Item Status Text")]
    [SerializeField]
    private Image btnImage;
    [SerializeField]
    private TMPro.TMP_Text btnText;
    [SerializeField]
    private Material textGradientMaterial;
    [SerializeField]
    private Material textDefaultMaterial;
    [SerializeField]
    private Color textInstalledColor;
    [SerializeField]
    private Color textUninstalledColor;
    [SerializeField]
    private Color textHighLightColor;
    /// <summary>
    /// True between pointer enter and exit; pointer up reads it to choose the highlighted or normal
    /// look.
    /// </summary>
    private bool _isMouseOver = false;
    AppStatus.APP_STATUS _currentAppStatus;
    public AppStatus.APP_STATUS CurrentAppStatus
    {
        get { return _currentAppStatus; }
        set
        {
            _currentAppStatus = value;
            // The style is reapplied at once, so a status change while the pointer is over the
            // item replaces the highlight text color until the next pointer event.
            UploadBtnText();
        }
    }

    EventTrigger eventTrigger;
    // Start is called before the first frame update
    void Start()
    {
        eventTrigger = this.GetComponent<EventTrigger>();
        // An existing EventTrigger is reused, so these entries are appended to any that are
        // already configured on it.
        if (eventTrigger == null) { eventTrigger = this.gameObject.AddComponent<EventTrigger>(); }
        AddPointerEnterEvent();
        AddPointerDownEvent();
        AddPointerUpEvent();
        AddPointerExitEvent();
    }

    private void AddPointerEnterEvent()
    {
        var enterEvent = new EventTrigger.Entry();
        enterEvent.eventID = EventTriggerType.PointerEnter;
        // The callback receives BaseEventData; the cast holds because pointer events deliver
        // PointerEventData.
        enterEvent.callback.AddListener((data) => OnPointerEnter((PointerEventData)data));
        eventTrigger.triggers.Add(enterEvent);
    }
    private void AddPointerDownEvent()
    {
        var downEvent = new EventTrigger.Entry();
        downEvent.eventID = EventTriggerType.PointerDown;
        downEvent.callback.AddListener((data) => OnPointerDown((PointerEventData)data));
        eventTrigger.triggers.Add(downEvent);
    }
    private void AddPointerUpEvent()
    {
        var upEvent = new EventTrigger.Entry();
        upEvent.eventID = EventTriggerType.PointerUp;
        upEvent.callback.AddListener((data) => OnPointerUp((PointerEventData)data));
        eventTrigger.triggers.Add(upEvent);
    }
    private void AddPointerExitEvent()
    {
        var exitEvent = new EventTrigger.Entry();
        exitEvent.eventID = EventTriggerType.PointerExit;
        exitEvent.callback.AddListener((data) => OnPointerExit((PointerEventData)data));
        eventTrigger.triggers.Add(exitEvent);
    }

    private void OnPointerEnter(PointerEventData data)
    {
        _isMouseOver = true;
        ToHighLightStatus();
    }
    private void OnPointerDown(PointerEventData data)
    {
        ToPressedStatus();
    }
    private void OnPointerUp(PointerEventData data)
    {
        // If the pointer was dragged off the item before release, exit has already cleared the
        // flag, so the item goes back to normal.
        if (_isMouseOver)
        {
            ToHighLightStatus();
        }
        else {
            ToNormalStatus();
        }
    }
    private void OnPointerExit(PointerEventData data)
    {
        _isMouseOver = false;
        ToNormalStatus();
    }

    private void ToHighLightStatus() {
        // Highlighted and pressed set the same text style and image state and differ only in
        // background color.
        bgImage.color = bgHighLightColor;
        btnImage.enabled = true;
        btnText.fontSharedMaterial = textDefaultMaterial;
        btnText.color = textHighLightColor;
    }
    private void ToPressedStatus()
    {
        bgImage.color = bgPressedColor;
        btnImage.enabled = true;
        btnText.fontSharedMaterial = textDefaultMaterial;
        btnText.color = textHighLightColor;
    }
    private void ToNormalStatus()
    {
        bgImage.color = bgNormalColor;
        btnImage.enabled = false;
        // The normal text style depends on the app status, so it is delegated to UploadBtnText
        // instead of being set here.
        UploadBtnText();
    }

    private void UploadBtnText()
    {
        if (_currentAppStatus == AppStatus.APP_STATUS.INSTALLED)
        {
            btnText.fontSharedMaterial = textGradientMaterial;
            btnText.color = textInstalledColor;
        }
        else
        {
            btnText.fontSharedMaterial = textDefaultMaterial;
            btnText.color = textUninstalledColor;
        }
    }
}
