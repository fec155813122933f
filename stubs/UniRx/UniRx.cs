// Stand-in for UniRx: Subject, ReactiveProperty, Unit and the operators that the project uses,
// handing on to System.Reactive (seen here only under the alias Rx). Interval, Timer,
// DelaySubscription and ObserveOnMainThread run on the engine stand-in's main thread in game time,
// as UniRx's MainThreadScheduler does in Unity.
extern alias Rx;

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RxLinq = Rx::System.Reactive.Linq.Observable;
using RxSubjects = Rx::System.Reactive.Subjects;
using RxConcurrency = Rx::System.Reactive.Concurrency;
using RxDisposables = Rx::System.Reactive.Disposables;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();
        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
    }

    public interface ISubject<T> : IObserver<T>, IObservable<T> { }

    public sealed class Subject<T> : ISubject<T>, IDisposable
    {
        readonly RxSubjects.Subject<T> inner = new RxSubjects.Subject<T>();
        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
        public void Dispose() => inner.Dispose();
    }

    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
    }

    public interface IReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        new T Value { get; set; }
    }

    /// <summary>Gives its current value to a new subscriber, then only changes.</summary>
    [Serializable]
    public class ReactiveProperty<T> : IReactiveProperty<T>, IDisposable
    {
        readonly RxSubjects.Subject<T> changes = new RxSubjects.Subject<T>();
        T value;

        public ReactiveProperty() : this(default) { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                changes.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(value);
            return changes.Subscribe(observer);
        }

        internal IDisposable SubscribeChanges(IObserver<T> observer) => changes.Subscribe(observer);

        /// <summary>
        /// Dispose here only drops the observers of later changes without telling them; UniRx's
        /// ReactiveProperty sends each of them OnCompleted first.
        /// </summary>
        public void Dispose() => changes.Dispose();
        public override string ToString() => value?.ToString() ?? "null";
    }

    [Serializable] public class BoolReactiveProperty : ReactiveProperty<bool> { public BoolReactiveProperty() { } public BoolReactiveProperty(bool initialValue) : base(initialValue) { } }
    [Serializable] public class IntReactiveProperty : ReactiveProperty<int> { public IntReactiveProperty() { } public IntReactiveProperty(int initialValue) : base(initialValue) { } }

    /// <summary>System.Reactive scheduler over the engine's main-thread game-time timers.</summary>
    public sealed class MainThreadScheduler : RxConcurrency.IScheduler
    {
        public static readonly MainThreadScheduler Instance = new MainThreadScheduler();
        static readonly DateTimeOffset epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        public DateTimeOffset Now => epoch.AddSeconds(Time.timeAsDouble);

        public IDisposable Schedule<TState>(TState state, Func<RxConcurrency.IScheduler, TState, IDisposable> action) =>
            Schedule(state, TimeSpan.Zero, action);

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<RxConcurrency.IScheduler, TState, IDisposable> action)
        {
            var inner = new RxDisposables.SingleAssignmentDisposable();
            var due = Time.timeAsDouble + Math.Max(0, dueTime.TotalSeconds);
            var timer = Player.Schedule(due, () =>
            {
                if (!inner.IsDisposed) inner.Disposable = action(this, state);
            });
            return RxDisposables.Disposable.Create(() => { timer.Dispose(); inner.Dispose(); });
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<RxConcurrency.IScheduler, TState, IDisposable> action) =>
            Schedule(state, dueTime - Now, action);
    }

    public static class Observable
    {
        class AnonymousObserver<T> : IObserver<T>
        {
            readonly Action<T> onNext; readonly Action<Exception> onError;
            public AnonymousObserver(Action<T> onNext, Action<Exception> onError) { this.onNext = onNext; this.onError = onError; }
            public void OnNext(T value) => onNext(value);
            /// <summary>
            /// An error with no onError handler is only logged here; UniRx's Subscribe overloads
            /// without onError rethrow it instead.
            /// </summary>
            public void OnError(Exception error) { if (onError != null) onError(error); else Debug.LogException(error); }
            public void OnCompleted() { }
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(new AnonymousObserver<T>(onNext, null));
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) => source.Subscribe(new AnonymousObserver<T>(onNext, onError));

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => RxLinq.Where(source, predicate);
        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) => RxLinq.Select(source, selector);
        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => RxLinq.DistinctUntilChanged(source);
        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => RxLinq.Skip(source, count);
        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value) => RxLinq.StartWith(source, value);
        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) => RxLinq.Switch(sources);
        public static IObservable<T> Empty<T>() => RxLinq.Empty<T>();
        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => RxLinq.Select(source, _ => Unit.Default);

        public static IObservable<TR> CombineLatest<T1, T2, T3, TR>(this IObservable<T1> s1, IObservable<T2> s2, IObservable<T3> s3, Func<T1, T2, T3, TR> selector) =>
            RxLinq.CombineLatest(s1, s2, s3, selector);
        public static IObservable<TR> CombineLatest<T1, T2, T3, T4, TR>(this IObservable<T1> s1, IObservable<T2> s2, IObservable<T3> s3, IObservable<T4> s4, Func<T1, T2, T3, T4, TR> selector) =>
            RxLinq.CombineLatest(s1, s2, s3, s4, selector);

        public static IObservable<long> Interval(TimeSpan period) => RxLinq.Interval(period, MainThreadScheduler.Instance);
        public static IObservable<long> Timer(TimeSpan dueTime) => RxLinq.Timer(dueTime, MainThreadScheduler.Instance);
        public static IObservable<T> DelaySubscription<T>(this IObservable<T> source, TimeSpan dueTime) => RxLinq.DelaySubscription(source, dueTime, MainThreadScheduler.Instance);
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => RxLinq.ObserveOn(source, MainThreadScheduler.Instance);

        /// <summary>Ends when the component is disabled or its GameObject deactivated.</summary>
        public static IObservable<T> TakeUntilDisable<T>(this IObservable<T> source, Component target)
        {
            var behaviour = target as Behaviour;
            // A target that is not a Behaviour leaves the source running here; UniRx ends the
            // stream when the target's GameObject is disabled, whatever kind of component the
            // target is.
            if (behaviour == null) return source;
            var disabled = RxLinq.Create<Unit>(o =>
            {
                Action h = () => o.OnNext(Unit.Default);
                behaviour.Disabled += h;
                behaviour.Destroyed += h;
                return () => { behaviour.Disabled -= h; behaviour.Destroyed -= h; };
            });
            return RxLinq.TakeUntil(source, disabled);
        }

        /// <summary>The current value's change stream without the value given on subscribe.</summary>
        public static IObservable<T> SkipLatestValueOnSubscribe<T>(this IReadOnlyReactiveProperty<T> source) =>
            source is ReactiveProperty<T> rp ? RxLinq.Create<T>(o => rp.SubscribeChanges(o)) : RxLinq.Skip(source, 1);
    }

    public static class DisposableExtensions
    {
        /// <summary>Disposes when the component is destroyed.</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            // Only a Behaviour is watched: for any other component the disposable is handed back
            // and never disposed here, whereas UniRx disposes it when the GameObject is destroyed.
            if (component is Behaviour b)
            {
                if (b.destroyed) { disposable.Dispose(); return disposable; }
                b.Destroyed += () => disposable.Dispose();
            }
            return disposable;
        }
    }

    public static class UnityUIComponentExtensions
    {
        /// <summary>The current value on subscribe, then each change.</summary>
        public static IObservable<float> OnValueChangedAsObservable(this Slider slider) =>
            RxLinq.Create<float>(o =>
            {
                o.OnNext(slider.value);
                UnityEngine.Events.UnityAction<float> h = o.OnNext;
                slider.onValueChanged.AddListener(h);
                return () => slider.onValueChanged.RemoveListener(h);
            });

        public static IObservable<bool> OnValueChangedAsObservable(this Toggle toggle) =>
            RxLinq.Create<bool>(o =>
            {
                o.OnNext(toggle.isOn);
                UnityEngine.Events.UnityAction<bool> h = o.OnNext;
                toggle.onValueChanged.AddListener(h);
                return () => toggle.onValueChanged.RemoveListener(h);
            });
    }
}

namespace UniRx.Operators
{
    /// <summary>UniRx's operator implementations live here; the project only imports the namespace.</summary>
    internal static class OperatorsNamespace { }
}

namespace UniRx.Triggers
{
    /// <summary>Ticks in its own Update, on the GameObject that it is added to, as UniRx's trigger does.</summary>
    [DisallowMultipleComponent]
    public class ObservableUpdateTrigger : MonoBehaviour
    {
        readonly Subject<Unit> update = new Subject<Unit>();
        void Update() => update.OnNext(Unit.Default);
        void OnDestroy() => update.OnCompleted();
        public IObservable<Unit> UpdateAsObservable() => update;
    }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            if (component == null || component.gameObject == null) return Observable.Empty<Unit>();
            var trigger = component.GetComponent<ObservableUpdateTrigger>() ?? component.gameObject.AddComponent<ObservableUpdateTrigger>();
            return trigger.UpdateAsObservable();
        }
    }
}
