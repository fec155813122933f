/*
 * Small UI helpers that resize the open dropdown's popup list and clear a text input.
 */
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class AppPresenter : MonoBehaviour
{
    private float dpListHight = 200f;
    [SerializeField]
    private TMP_InputField inputField;
    [SerializeField]
    private Button storeFromLoginButton;
    [SerializeField]
    private Button myAppFromLoginButton;

    public void SetDropListHight()
    {
        // Waits 20 ms so the dropdown has created its "Dropdown List" object, then sets its height
        // to 200 and keeps its width; AddTo ties the timer to this object's lifetime.
        Observable.Timer(System.TimeSpan.FromMilliseconds(20)).Subscribe(_ =>
        {
            GameObject gObj = GameObject.Find("Dropdown List");
            if (gObj != null)
            {
                RectTransform rectTransform = gObj.GetComponent<RectTransform>();
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, dpListHight);
            }
        }).AddTo(this);
    }

    public void ChangeApp()
    {
        if (inputField.text != "")
        {
            inputField.text = "";
        }
    }

}
