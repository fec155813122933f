/*
 * Clamps slider input and writes it to the device through SHARPManager. For light, it also stores
 * the clamped level in a reactive property that the presenter observes.
 */
using UniRx;
using UnityEngine;

/// <summary>
/// 設定画面にのスライダーに関して担っています
/// </summary>
public class HomeSliderModel : MonoBehaviour
{
    public readonly int MaxSoundCount = 1;                                              // MAXの音量
    public readonly float timeSpan = 0.02f;                                             // タイムスパン

    public readonly int MaxLightCount = 5;                                              //MAXの光量

    private readonly IntReactiveProperty _soundSliderCount = new IntReactiveProperty(0);
    private readonly IntReactiveProperty _LightSliderCount = new IntReactiveProperty(0);

    public IReadOnlyReactiveProperty<int> SoundSliderCount => _soundSliderCount;
    public IReadOnlyReactiveProperty<int> LightSliderCount => _LightSliderCount;


    private void Start()
    {
        // Ties both properties to this object so they are disposed when it is destroyed.
        _soundSliderCount.AddTo(this);
        _LightSliderCount.AddTo(this);
    }

    /// <summary>
    /// 音量を設定
    /// </summary>
    public void SetSoundSliderCount(float value)
    {
        // Example: 1.4 becomes 1 and -0.2 becomes 0. The volume property is not updated here.
        float new_value = Mathf.Clamp(value, 0, MaxSoundCount);
        SHARPManager.Instance.Sound_SetVolume(new_value);
    }

    /// <summary>
    /// 光量を設定
    /// </summary>
    public void SetLightSliderCount(int value)
    {
        // Example: 0 becomes 1 and 7 becomes 5. If the clamped value equals the stored one, the
        // property does not notify.
        value = Mathf.Clamp(value, 1, MaxLightCount);
        SHARPManager.Instance.Light_SetValue(value);
        _LightSliderCount.Value = value;
    }
}
