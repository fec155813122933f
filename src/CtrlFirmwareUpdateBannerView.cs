/*
 * Banner that shows a left or right controller model while a controller firmware update is
 * announced. Awake hides it. StartShow picks which model is active and then enables the banner,
 * and OnEnable plays the clip. EndShow hides it again.
 */
using UnityEngine;

//==============================================================================
/// <summary>
/// コントローラーアップデートのバナービュー
/// </summary>
public class CtrlFirmwareUpdateBannerView : MonoBehaviour
{
    ///==============================================================================
    /// <summary>
    /// コントローラー種別
    /// </summary>
    public enum ControllerType
    {
        /// <summary>左</summary>
        Left,
        /// <summary>右</summary>
        Right,
    }

    [SerializeField] GameObject leftControlelr;
    [SerializeField] GameObject rightControlelr;
    [SerializeField] AudioSource audioSource;
    [SerializeField] AudioClip audioClip;

    private void Awake()
    {
        // Hidden from the start, so the banner waits for StartShow.
        EndShow();
    }

    private void OnEnable()
    {
        // Plays on each activation, so StartShow on a hidden banner gives one sound; StartShow on
        // a banner already shown does not call OnEnable and plays nothing.
        audioSource.PlayOneShot(audioClip);
    }

    //==============================================================================
    /// <summary>
    /// 表示開始
    /// </summary>
    /// <param name="type">コントローラー種別</param>
    public void StartShow(ControllerType type)
    {
        // 表示するコントローラーを制御
        if (type == ControllerType.Left)
        {
            leftControlelr.SetActive(true);
            rightControlelr.SetActive(false);
        }
        else if (type == ControllerType.Right)
        {
            leftControlelr.SetActive(false);
            rightControlelr.SetActive(true);
        }

        // The models are switched before activation, so the first visible frame already shows the
        // right side.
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
