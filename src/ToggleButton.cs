/*
 * Adds a Button in Awake that forwards its clicks to OnClick, and shows onImage while IsOn is
 * true. Clicking does not change IsOn, so a listener has to set it to refresh the image.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ToggleButton : MonoBehaviour
{
    [SerializeField]
    private Image onImage;

    [SerializeField]
    private bool isOn;

    [SerializeField]
    private UnityEvent onClick = new();

    private Button button;

    public bool IsOn {
        get => isOn;
        set {
            isOn = value;
            UpdateVisuals();
        }
    }

    public UnityEvent OnClick => onClick;

    void Awake() {
        button = gameObject.AddComponent<Button>();
        button.onClick.AddListener(OnClick.Invoke);
        UpdateVisuals();
    }

    void UpdateVisuals() {
        onImage?.gameObject?.SetActive(IsOn);
    }
}
