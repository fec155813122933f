/*
 * Shows a message supplied by the caller in the error screen's text field.
 */
using TMPro;
using UnityEngine;

public class UpdateErrorView : CommonUpdateReturnView
{
    [SerializeField] private TextMeshProUGUI textMessage;

    public void SetMessage(string message)
    {
        textMessage.text = message;
    }
}
