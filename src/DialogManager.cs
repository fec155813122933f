/*
 * Drives a single dialog panel. Fluent setters fill the title and body text and store OK and
 * cancel callbacks, and ShowDialog wires both buttons and activates the panel. Instance searches
 * the scene for the component on first access and caches it. The button listeners read the
 * callback fields only when clicked, so the handlers stored at click time are the ones that run.
 * ShowMessage chains every setter in one call.
 */
using BuildAdapter;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/*
 * 使用方式：DialogManager.Instance.SetDialogText("callback").SetDialogTitle("title").ShowDialog();
 */
[DisallowMultipleComponent]
public class DialogManager : MonoBehaviour
{
    [SerializeField]
    private GameObject m_DialogPanel;

    private static DialogManager _Instance;
    private Action OnDialogCancle;
    private Action OnDialogOk;
    public static DialogManager Instance
    {
        get
        {
            // FindObjectOfType yields null when no active DialogManager is in the scene; nothing
            // is cached then, so the search repeats on the next access.
            if (_Instance == null) { _Instance = FindObjectOfType<DialogManager>(); }
            return _Instance;
        }
    }

    public DialogManager SetDialogText(string dialogText)
    {
        // The text is found by its path under m_DialogPanel, so renaming Panel/Comment in the
        // prefab breaks this lookup; the title and buttons depend on their paths the same way.
        m_DialogPanel.transform.Find("Panel/Comment").gameObject.GetComponent<TextMeshProUGUI>().text = dialogText;
        return this;
    }
    public DialogManager SetDialogTitle(string dialogTitle)
    {
        m_DialogPanel.transform.Find("Panel/Title/Text").gameObject.GetComponent<TextMeshProUGUI>().text = dialogTitle;
        return this;
    }
    public DialogManager SetDialogCancleHandler(Action handler)
    {
        this.OnDialogCancle = handler;
        return this;
    }
    public DialogManager SetDialogOkHandler(Action handler)
    {
        this.OnDialogOk = handler;
        return this;
    }

    public DialogManager HideDialog()
    {
        this.m_DialogPanel.SetActive(false);
        return this;
    }

    public DialogManager ShowDialog()
    {
        Button cancleButton = this.m_DialogPanel.transform.Find("Panel/Cancle").gameObject.GetComponent<Button>();
        // Listeners are cleared first so repeated ShowDialog calls do not stack handlers and run a
        // callback more than once per click.
        cancleButton.onClick.RemoveAllListeners();
        cancleButton.onClick.AddListener(() =>
        {
            // Hiding runs before the callback, so a callback can open a new dialog without it
            // being hidden straight afterwards.
            HideDialog();
            this.OnDialogCancle?.Invoke();
        });

        Button okButton = this.m_DialogPanel.transform.Find("Panel/OK").gameObject.GetComponent<Button>();
        okButton.onClick.RemoveAllListeners();
        okButton.onClick.AddListener(() =>
        {
            HideDialog();
            this.OnDialogOk?.Invoke();
        });
        m_DialogPanel.SetActive(true);
        return this;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Omitted arguments pass null, which sets a null title and clears any handlers left over from
    /// an earlier dialog.
    /// </summary>
    internal void ShowMessage(string comment, string title = null, Action OkAction = null, Action CancleAction = null)
    {
        SetDialogText(comment).SetDialogTitle(title).SetDialogOkHandler(OkAction).SetDialogCancleHandler(CancleAction).ShowDialog();
    }
}
