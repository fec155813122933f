/*
 * Publishes the value of the Slider on the same object each time a press on it is released, so
 * subscribers get the final value of a drag rather than every step.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SliderHelper : MonoBehaviour, IPointerUpHandler
{
    private Slider slider;
    protected Subject<float> changeValueSubject = new Subject<float>();

    private void Awake()
    {
        slider = GetComponent<Slider>();
    }

    public IObservable<float> OnChangeValue => changeValueSubject;

    public void OnPointerUp(PointerEventData eventData)
    {
        changeValueSubject.OnNext(slider.value);
    }
}
