/*
 * While enabled, the confirm and cancel buttons start the HMD update or return to the top screen;
 * disabling removes all their listeners, so re-enabling never stacks duplicate handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class HmdUpdateConfirmView : MonoBehaviour
{
    [SerializeField] private Button buttonConfirm;
    [SerializeField] private Button buttonCancel;
    private void OnEnable()
    {
        buttonConfirm.onClick.AddListener(() =>
        {
            DeviceInfoManager.Instance.OnHmdUpdate();
        });
        buttonCancel.onClick.AddListener(() =>
        {
            DeviceInfoManager.Instance.OnReturnTop();
        });
    }

    private void OnDisable()
    {
        buttonConfirm.onClick.RemoveAllListeners();
        buttonCancel.onClick.RemoveAllListeners();
    }
}
