/*
 * Banner shown when the headset is plugged in. It hides itself in Awake, StartShow and EndShow
 * toggle its GameObject, and each activation plays the clip once through OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;

//==============================================================================
/// <summary>
/// HMD接続のバナービュー
/// </summary>
public class HmdPlugBannerView : MonoBehaviour
{
    [SerializeField] AudioSource audioSource;
    [SerializeField] AudioClip audioClip;

    private void Awake()
    {
        // 初期表示で表示しない
        EndShow();
    }

    private void OnEnable()
    {
        // StartShow on a banner already visible does not reactivate it, so no extra sound plays.
        audioSource.PlayOneShot(audioClip);
    }
    //==============================================================================
    /// <summary>
    /// 表示開始
    /// </summary>
    public void StartShow()
    {
        gameObject.SetActive(true);
    }

    //==============================================================================
    /// <summary>
    /// 表示終了
    /// </summary>
    public void EndShow()
    {
        gameObject.SetActive(false);
    }
}
