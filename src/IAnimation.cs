/*
 * Declares an animation that runs as a coroutine on a GameObject, speed defaulting to 1.
 */
using System.Collections;
using UnityEngine;

public interface IAnimation
{
    IEnumerator StartAnimation(GameObject obj, bool finishAnim, float animationSpeed = 1f);
}
