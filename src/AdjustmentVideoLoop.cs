/*
 * Keeps a video looping over its later part: at each loop point the player is restarted and sought
 * back tartgetTime seconds from the end.
 */
using UnityEngine;
using UnityEngine.Video;

public class AdjustmentVideoLoop : MonoBehaviour
{
    [SerializeField] VideoPlayer videoPlayer;
    /// <summary>
    /// Never assigned here, so Start seeks to zero.
    /// </summary>
    double loopStartTime;
    // 開始時間からどのくらいの時間を加算するか
    double tartgetTime;

    private void Start()
    {
        // フレームドロップの影響を防ぐため
        videoPlayer.time = loopStartTime;

        // ループポイントを指定する
        // 動画の長さ / 2 = ループポイント
        // ここに微妙に秒数を加算している理由はシーム
        // 動画の編集は何かしらのフレーム数で加工が入っているが
        // インポート時に時間への置き換えで誤差が生じゼロに戻ってしまうため
        tartgetTime = (videoPlayer.length / 2) + 0.5;

        // ループ時に通知されるイベントを渡す。
        videoPlayer.loopPointReached += FinishPlayingVideo;
    }

    private void FinishPlayingVideo(VideoPlayer vp)
    {
        var framLength = videoPlayer.length;
        if (videoPlayer.time >= framLength)
        {
            videoPlayer.time = framLength - tartgetTime;
        }
        videoPlayer.Play();
        // For a 20-second clip tartgetTime is 10 + 0.5 = 10.5, so each loop resumes at 20 - 10.5 =
        // 9.5 seconds.
        videoPlayer.time = framLength - tartgetTime;
    }

    private void OnDestroy()
    {
        if (videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
        }
        videoPlayer.loopPointReached -= FinishPlayingVideo;
    }
}
