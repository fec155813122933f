/*
 * Styles the Toggle on the same object. When it is on, the child text takes the on color, this
 * object's Image is hidden and s_Panel is shown; when it is off, the reverse applies. Start
 * applies the current state and subscribes to changes, and any missing piece is skipped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ToggleStateControl : MonoBehaviour
{
    [SerializeField]
    Color ToggleOnTextColor = new Color(0, 1, 1, 1);
    [SerializeField]
    Color ToggleOffTextColor = Color.black;

    [SerializeField]
    public GameObject s_Panel;

    TMP_Text s_Text;

    Image s_Image;

    Toggle s_Toggle;

    void Start() {
        s_Toggle = GetComponent<Toggle>();
        if (s_Toggle != null) {
            s_Toggle.onValueChanged.AddListener(OnToggleChanged);
        }
        if (s_Toggle != null && s_Panel != null) {
            s_Panel.SetActive(s_Toggle.isOn);
        }
        s_Image = GetComponent<Image>();
        if (s_Toggle != null && s_Image != null) {
            s_Image.enabled = !s_Toggle.isOn;
        }

        s_Text = GetComponentInChildren<TMP_Text>();
        if (s_Toggle != null && s_Text != null) {
            s_Text.color = s_Toggle.isOn ? ToggleOnTextColor : ToggleOffTextColor;
        }
    }

    void Update() {

    }

    /// <summary>
    /// Reads s_Toggle.isOn instead of the argument, so calling this directly re-applies the
    /// toggle's current state.
    /// </summary>
    public void OnToggleChanged(bool isOn) {
        BuildAdapter.Log.Info($"{gameObject.name} OnToggleChanged{isOn.ToString()}");
        if (s_Toggle != null && s_Text != null) {
            s_Text.color = s_Toggle.isOn ? ToggleOnTextColor : ToggleOffTextColor;
        }
        if (s_Toggle != null && s_Image != null) {
            s_Image.enabled = !s_Toggle.isOn;
        }
        if (s_Toggle != null && s_Panel != null) {
            s_Panel.SetActive(s_Toggle.isOn);
        }
    }
}
