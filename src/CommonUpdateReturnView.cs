/*
 * Makes one button return to the top screen through DeviceInfoManager.OnReturnTop.
 */
using UnityEngine;
using UnityEngine.UI;

//==============================================================================
/// <summary>
/// トップに戻るボタン
/// </summary>
public class CommonUpdateReturnView : MonoBehaviour
{
    [SerializeField] Button buttonConfirm;

    //==============================================================================
    /// <summary>
    /// オブジェクト初期化時実行
    /// </summary>
    void OnEnable()
    {
        // The listener is added on each enable and removed on disable, so show/hide cycles never
        // stack duplicate calls.
        buttonConfirm.onClick.AddListener(() =>
        {
            // トップに戻る
            DeviceInfoManager.Instance.OnReturnTop(); 
        });
    }

    //==============================================================================
    /// <summary>
    /// オブジェクト無効化時実行
    /// </summary>
    private void OnDisable()
    {
        // Removes every listener on the button, including any that another component added.
        buttonConfirm.onClick.RemoveAllListeners();
    }
}
