/*
 * Plays the assigned video on a loop while enabled and stops it when disabled.
 */
using UnityEngine;
using UnityEngine.Video;

public class VideoLoop : MonoBehaviour
{
    [SerializeField]
    private VideoPlayer player;

    private void OnEnable() {
        player.Play();
        player.isLooping = true;
    }

    private void OnDisable() {
        player.Stop();
        player.isLooping = false;
    }
}
