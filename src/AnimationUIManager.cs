using UnityEngine;

public class AnimationUIManager : MonoBehaviour
{
    public enum AnimationUIType
    {
        /// <summary>
        /// アニメーション無し
        /// </summary>
        None,
        /// <summary>
        /// Textを呼吸させるような色の変更アニメーション
        /// </summary>
        TextColor
    }
    /// <summary>
    /// The first instance to wake keeps the slot; later instances are ignored but still run their
    /// own coroutines.
    /// </summary>
    public static AnimationUIManager Instance;
    [SerializeField] private AnimationUIType type;
    private IAnimation setAnimation;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    private void Start()
    {
        // With type None the factory returns null, and StartAnimation then runs nothing.
        setAnimation = Factory.GetInterface(type);
    }

    public void StartAnimation(GameObject obj, bool finishAnim, float duration)
    {
        // The coroutine belongs to this manager, so it stops when the manager is disabled or
        // destroyed.
        if (setAnimation != null)
        {
            StartCoroutine(setAnimation.StartAnimation(obj, finishAnim, duration));
        }
    }
}
