/*
 * Pulses the alpha of the text on the given object's first child, keeping its RGB.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class TextAnimation : IAnimation
{
    private Color color;
    public IEnumerator StartAnimation(GameObject obj, bool finishAnim, float animationSpeed = 1f)
    {
        var updateText = obj.transform.GetChild(0).GetComponent<TextMeshProUGUI>();
        if (updateText == null)
            yield break;

        color = new Color(
            updateText.color.r,
            updateText.color.g,
            updateText.color.b,
            1f);
        while (finishAnim == false)
        {
            // Sine times 0.5 plus 0.5 keeps alpha between 0 and 1; at speed 1 a cycle takes 2π/5,
            // about 1.26 seconds. With finishAnim true, the coroutine ends after only capturing
            // the colour.
            var value = Mathf.Sin(animationSpeed * 5f * Time.time) * 0.5f;
            updateText.color = new Color(
                color.r,
                color.g,
                color.b,
                value + 0.5f);
            yield return null;
        }
    }
}
