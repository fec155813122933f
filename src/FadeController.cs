/*
 * Fades a CanvasGroup in each time its object is enabled, starting from alpha zero, and on disable
 * resets alpha to zero and stops the fade.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class FadeController : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        SetDeactiveParam();
        StartCoroutine(FadeIn());
    }

    private void OnDisable()
    {
        SetDeactiveParam();
        StopAllCoroutines();
    }

    private void SetDeactiveParam()
    {
        canvasGroup.alpha = 0;
    }

    private IEnumerator FadeIn()
    {
        float timer = 0;
        // Alpha takes the elapsed time, so it rises about one unit per second, and the loop ends
        // once alpha reads exactly 1.
        while (canvasGroup.alpha != 1.0f)
        {
            canvasGroup.alpha = timer;
            timer = timer + Time.deltaTime;
            yield return null;
        }
    }

}
