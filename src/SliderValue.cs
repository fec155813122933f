/*
 * Shows the slider value followed by " cm". OnSliderValueChanged takes no argument and reads
 * slider.value itself, which lets it be hooked up as an inspector event.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderValue : MonoBehaviour
{
    [SerializeField]
    private Slider slider;

    [SerializeField]
    private TMPro.TextMeshProUGUI textmesh;

    private void OnEnable()
    {
        UpdateText();
    }

    public void OnSliderValueChanged()
    {
        UpdateText();
    }

    private void UpdateText()
    {
        textmesh.text = slider.value.ToString() + " cm";
    }
}
