/*
 * Turns arrow-key presses into four UniRx streams, one per direction, which other code reaches
 * through the shared Instance. Awake registers the instance and ties each subject's lifetime to
 * this object. Start begins the per-frame polling, so no key events fire before Start has run.
 */
using System;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// キー入力毎にイベントを通知する
/// </summary>
public class InputEventProvider : MonoBehaviour
{
    public static InputEventProvider Instance;

    private readonly Subject<Unit> _onUpArrowKey = new Subject<Unit>();
    private readonly Subject<Unit> _onDownArrowKey = new Subject<Unit>();
    private readonly Subject<Unit> _onRightArrowKey = new Subject<Unit>();
    private readonly Subject<Unit> _onLeftArrowKey = new Subject<Unit>();

    public IObservable<Unit> OnUpArrowKey => _onUpArrowKey;
    public IObservable<Unit> OnDownArrowKey => _onDownArrowKey;
    public IObservable<Unit> OnRightArrowKey => _onRightArrowKey;
    public IObservable<Unit> OnLeftArrowKey => _onLeftArrowKey;

    void Awake() {
        // Only the first instance becomes Instance; later ones still emit events but can only be
        // reached by direct reference.
        if (Instance == null) {
            Instance = this;
        }
        InitializeSubjectDispose();
    }

    void Start() {
        InputKeyEvent();
    }

    /// <summary>
    /// Each stream checks its key once per frame. GetKeyDown is true only in the frame of the
    /// press, so holding a key emits a single event. AddTo disposes the polling together with this
    /// object.
    /// </summary>
    void InputKeyEvent() {
        // 上
        this.UpdateAsObservable()
            .Where(_ => Input.GetKeyDown(KeyCode.UpArrow))
            .Subscribe(_ => _onUpArrowKey.OnNext(Unit.Default))
            .AddTo(this);
        // 下
        this.UpdateAsObservable()
            .Where(_ => Input.GetKeyDown(KeyCode.DownArrow))
            .Subscribe(_ => _onDownArrowKey.OnNext(Unit.Default))
            .AddTo(this);
        // 右
        this.UpdateAsObservable()
            .Where(_ => Input.GetKeyDown(KeyCode.RightArrow))
            .Subscribe(_ => _onRightArrowKey.OnNext(Unit.Default))
            .AddTo(this);
        // 左
        this.UpdateAsObservable()
            .Where(_ => Input.GetKeyDown(KeyCode.LeftArrow))
            .Subscribe(_ => _onLeftArrowKey.OnNext(Unit.Default))
            .AddTo(this);
    }

    /// <summary>
    /// Subjectをオブジェクト終了時に破棄
    /// </summary>
    private void InitializeSubjectDispose() {
        _onUpArrowKey.AddTo(this);
        _onDownArrowKey.AddTo(this);
        _onRightArrowKey.AddTo(this);
        _onLeftArrowKey.AddTo(this);
    }
}
