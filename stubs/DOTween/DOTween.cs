// Stand-in for DOTween (DG.Tweening): tweens and sequences advance with the frame loop's time and easing,
// the DO* shortcuts move, scale, fade and colour the engine's objects, and onComplete, onKill and
// onUpdate are plain fields that fire. A tween whose target is destroyed is killed quietly, as in safe mode.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash, InFlash, OutFlash, InOutFlash }
    public enum LoopType { Restart, Yoyo, Incremental }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public abstract class Tween
    {
        public TweenCallback onComplete, onKill, onUpdate;
        public float duration, delay;
        public int loops = 1;
        public LoopType loopType;
        public Ease ease = Ease.OutQuad;
        public AnimationCurve curve;
        public object id, target;
        public bool isRelative, isPlaying = true, isComplete, killed;
        internal bool sequenced, started;
        float total;
        int loop;

        protected Tween() { DOTween.Add(this); }

        public float FullDuration => delay + (loops < 0 ? float.PositiveInfinity : duration * loops);

        internal virtual void Startup() { }
        /// <summary>Sets the state at time t (0..duration) of one loop.</summary>
        internal abstract void Goto(float t, bool forward);
        internal virtual void LoopStarted() { }

        internal float Eased(float t)
        {
            if (duration <= 0) return 1;
            float x = Math.Max(0, Math.Min(1, t / duration));
            return curve != null ? curve.Evaluate(x) : Easing.Evaluate(ease, x);
        }

        internal bool TargetGone => target is UnityEngine.Object o && o == null;

        /// <summary>Advances by dt; returns true once complete.</summary>
        internal bool Advance(float dt)
        {
            total += dt;
            return Seek(total);
        }

        /// <summary>Goes to the time since the tween began (its delay included); fires onComplete on reaching the end.</summary>
        internal bool Seek(float abs)
        {
            if (isComplete) return true;
            float t = abs - delay;
            if (t < 0) return false;
            if (!started) { started = true; Startup(); }
            if (duration <= 0 || loops >= 0 && t >= duration * loops)
            {
                int n = loops < 0 ? 1 : loops;
                bool fwd = loopType != LoopType.Yoyo || n % 2 == 1;
                NextLoops(n - 1);
                Goto(fwd ? duration : 0, fwd);
                onUpdate?.Invoke();
                isComplete = true;
                onComplete?.Invoke();
                return true;
            }
            int l = (int)(t / duration);
            NextLoops(l);
            float inLoop = t - l * duration;
            // LoopType.Incremental is played like Restart here: each loop starts again from the
            // start value. DOTween instead adds the start-to-end change once more on every new
            // loop.
            bool forward = loopType != LoopType.Yoyo || l % 2 == 0;
            Goto(forward ? inLoop : duration - inLoop, forward);
            onUpdate?.Invoke();
            return false;
        }

        void NextLoops(int l)
        {
            while (loop < l)
            {
                bool prevFwd = loopType != LoopType.Yoyo || loop % 2 == 0;
                Goto(prevFwd ? duration : 0, prevFwd);
                loop++;
                LoopStarted();
            }
        }

        /// <summary>Jumps to the end state, firing onComplete.</summary>
        internal void CompleteNow()
        {
            if (isComplete) return;
            if (loops >= 0) { Seek(FullDuration); return; }
            if (!started) { started = true; Startup(); }
            Goto(duration, true);
            isComplete = true;
            onComplete?.Invoke();
        }

        internal void DoKill()
        {
            if (killed) return;
            killed = true;
            onKill?.Invoke();
        }

        internal void Rewind()
        {
            if (started) Goto(0, true);
            total = 0; loop = 0; isComplete = false; killed = false;
            LoopStarted();
        }
    }

    public abstract class Tweener : Tween { }

    public sealed class Sequence : Tween
    {
        internal readonly List<(float at, Tween tween)> items = new List<(float, Tween)>();
        internal readonly List<(float at, TweenCallback cb)> callbacks = new List<(float, TweenCallback)>();
        float passed = -1;

        internal Sequence() { ease = Ease.Linear; }

        internal Sequence Insert(float at, Tween t)
        {
            if (t == null) return this;
            t.sequenced = true;
            items.Add((at, t));
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }
        internal Sequence InsertCallback(float at, TweenCallback cb)
        {
            callbacks.Add((at, cb));
            duration = Math.Max(duration, at);
            return this;
        }

        internal override void LoopStarted() => passed = -1;

        internal override void Goto(float t, bool forward)
        {
            float et = duration <= 0 ? t : Eased(t) * duration;
            foreach (var (at, tw) in items.OrderBy(i => i.at).ToList())
            {
                if (tw.killed || tw.TargetGone) continue;
                float local = et - at;
                if (local < 0) { if (tw.started) tw.Rewind(); continue; }
                if (tw.isComplete)
                {
                    if (local >= tw.FullDuration) continue;
                    tw.Rewind();
                }
                tw.Seek(local);
            }
            if (forward)
            {
                foreach (var (at, cb) in callbacks.OrderBy(c => c.at).ToList())
                    if (at > passed && at <= et + 1e-6f) cb?.Invoke();
                passed = et;
            }
        }
    }

    internal static class Easing
    {
        public static float Evaluate(Ease e, float t)
        {
            const float s = 1.70158f, pi = (float)Math.PI;
            switch (e)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1 - (float)Math.Cos(t * pi / 2);
                case Ease.OutSine: return (float)Math.Sin(t * pi / 2);
                case Ease.InOutSine: return -((float)Math.Cos(pi * t) - 1) / 2;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1 - (1 - t) * (1 - t);
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (float)Math.Pow(-2 * t + 2, 2) / 2;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - (float)Math.Pow(1 - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 3) / 2;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1 - (float)Math.Pow(1 - t, 4);
                case Ease.InExpo: return t == 0 ? 0 : (float)Math.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t == 1 ? 1 : 1 - (float)Math.Pow(2, -10 * t);
                case Ease.InCirc: return 1 - (float)Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InBack: return (s + 1) * t * t * t - s * t * t;
                case Ease.OutBack: return 1 + (s + 1) * (float)Math.Pow(t - 1, 3) + s * (float)Math.Pow(t - 1, 2);
                // Some eases have no case here and run as Linear in this stub: InOutQuart, the
                // Quint, Elastic and Bounce families, InOutExpo, InOutCirc, InOutBack and the
                // Flash eases. DOTween gives each of them its own curve.
                default: return t;
            }
        }
    }

    public class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static void Add(Tween t)
        {
            if (!hooked) { hooked = true; Engine.LateTickers.Add(Update); }
            tweens.Add(t);
        }

        /// <summary>Forgets every tween (a new run of the player).</summary>
        public static void Clear() { tweens.Clear(); hooked = false; }

        static void Update()
        {
            if (!Engine.LateTickers.Contains(Update)) Engine.LateTickers.Add(Update);
            foreach (var t in tweens.ToList())
            {
                if (t.sequenced || t.killed) { tweens.Remove(t); continue; }
                if (t.TargetGone) { t.killed = true; tweens.Remove(t); continue; }
                if (!t.isPlaying) continue;
                bool done;
                try { done = t.Advance(Time.deltaTime); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (done) { tweens.Remove(t); t.DoKill(); }
            }
        }

        public static Sequence Sequence() => new Sequence();
        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            new TweenerCore<Color, Color, ColorOptions>(() => getter(), v => setter(v), endValue, duration, Color.Lerp, (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a));
        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            new TweenerCore<float, float, FloatOptions>(() => getter(), v => setter(v), endValue, duration, (a, b, t) => a + (b - a) * t, (a, b) => a + b);

        static bool Matches(Tween t, object o) => Equals(t.id, o) || Equals(t.target, o);
        public static int Kill(object targetOrId, bool complete = false)
        {
            var list = tweens.Where(t => !t.sequenced && !t.killed && Matches(t, targetOrId)).ToList();
            foreach (var t in list) t.Kill(complete);
            return list.Count;
        }
        public static int KillAll(bool complete = false)
        {
            var list = tweens.Where(t => !t.sequenced && !t.killed).ToList();
            foreach (var t in list) t.Kill(complete);
            return list.Count;
        }
        internal static int Restart(object target)
        {
            var list = tweens.Where(t => !t.sequenced && Equals(t.target, target)).ToList();
            foreach (var t in list) { t.Rewind(); t.isPlaying = true; }
            return list.Count;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete) t.CompleteNow();
            t.DoKill();
        }
        public static T Play<T>(this T t) where T : Tween { if (t != null) t.isPlaying = true; return t; }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; t.curve = null; return t; }
        public static T SetEase<T>(this T t, AnimationCurve curve) where T : Tween { t.curve = curve; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops == 0 ? 1 : loops; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops == 0 ? 1 : loops; t.loopType = loopType; return t; }
        public static T SetRelative<T>(this T t) where T : Tween { t.isRelative = true; return t; }
        public static T SetRelative<T>(this T t, bool isRelative) where T : Tween { t.isRelative = isRelative; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static Sequence Insert(this Sequence s, float atPosition, Tween t) => s.Insert(atPosition, t);
        public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.InsertCallback(s.duration, callback);
        public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) => s.InsertCallback(atPosition, callback);
    }

    public static class ShortcutExtensions
    {
        static TweenerCore<Vector3, Vector3, VectorOptions> V3(object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float d) =>
            new TweenerCore<Vector3, Vector3, VectorOptions>(get, set, end, d, Vector3.Lerp, (a, b) => a + b) { target = target };
        static TweenerCore<Vector3, Vector3, VectorOptions> Axis(Transform t, Func<Vector3> get, Action<Vector3> set, int axis, float end, float d)
        {
            var tw = new TweenerCore<Vector3, Vector3, VectorOptions>(get, set, default(Vector3), d, Vector3.Lerp, (a, b) => a + b) { target = t };
            tw.endFor = start =>
            {
                var e = start;
                float add = tw.isRelative ? (axis == 0 ? start.x : axis == 1 ? start.y : start.z) : 0;
                if (axis == 0) e.x = end + add; else if (axis == 1) e.y = end + add; else e.z = end + add;
                return e;
            };
            return tw;
        }

        /// <summary>
        /// The snapping argument is ignored here and by the other shortcuts that take it. Values
        /// are never rounded to whole numbers, as DOTween does when snapping is true.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform t, float end, float d, bool snapping = false) => Axis(t, () => t.position, v => t.position = v, 0, end, d);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform t, float end, float d, bool snapping = false) => Axis(t, () => t.position, v => t.position = v, 1, end, d);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform t, Vector3 end, float d, bool snapping = false) => V3(t, () => t.localPosition, v => t.localPosition = v, end, d);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform t, float end, float d, bool snapping = false) => Axis(t, () => t.localPosition, v => t.localPosition = v, 0, end, d);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform t, float end, float d, bool snapping = false) => Axis(t, () => t.localPosition, v => t.localPosition = v, 1, end, d);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform t, Vector3 end, float d) => V3(t, () => t.localScale, v => t.localScale = v, end, d);
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform t, float end, float d) => V3(t, () => t.localScale, v => t.localScale = v, new Vector3(end, end, end), d);
        /// <summary>
        /// The mode is ignored and the local euler angles are lerped component by component. A turn
        /// from 350 to 10 degrees therefore sweeps back through 180, rather than taking the
        /// 20-degree path of DOTween's RotateMode.Fast.
        /// </summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform t, Vector3 end, float d, RotateMode mode = RotateMode.Fast) =>
            new TweenerCore<Quaternion, Vector3, QuaternionOptions>(() => t.localEulerAngles, v => t.localEulerAngles = v, end, d, Vector3.Lerp, (a, b) => a + b) { target = t };

        static TweenerCore<Color, Color, ColorOptions> C(object target, Func<Color> get, Action<Color> set, Color end, float d) =>
            new TweenerCore<Color, Color, ColorOptions>(get, set, end, d, Color.Lerp, (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a)) { target = target };
        static TweenerCore<Color, Color, ColorOptions> Fade(object target, Func<Color> get, Action<Color> set, float end, float d)
        {
            var tw = C(target, get, set, default(Color), d);
            tw.endFor = s => new Color(s.r, s.g, s.b, end);
            return tw;
        }
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer t, Color end, float d) => C(t, () => t.color, v => t.color = v, end, d);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer t, float end, float d) => Fade(t, () => t.color, v => t.color = v, end, d);
        /// <summary>
        /// includeDelay is ignored. Rewind resets the elapsed time to zero, so every restarted
        /// tween waits out its delay again, even where DOTween would skip it for includeDelay
        /// false.
        /// </summary>
        public static int DORestart(this Component target, bool includeDelay = true) => DOTween.Restart(target);
    }

    public static class ShortcutExtensions46
    {
        static TweenerCore<Vector2, Vector2, VectorOptions> V2(RectTransform t, Vector2 end, float d) =>
            new TweenerCore<Vector2, Vector2, VectorOptions>(() => t.anchoredPosition, v => t.anchoredPosition = v, end, d, (a, b, x) => a + (b - a) * x, (a, b) => a + b) { target = t };
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform t, Vector2 end, float d, bool snapping = false) => V2(t, end, d);
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform t, float end, float d, bool snapping = false)
        {
            var tw = V2(t, default(Vector2), d);
            tw.endFor = s => new Vector2(end + (tw.isRelative ? s.x : 0), s.y);
            return tw;
        }
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform t, float end, float d, bool snapping = false)
        {
            var tw = V2(t, default(Vector2), d);
            tw.endFor = s => new Vector2(s.x, end + (tw.isRelative ? s.y : 0));
            return tw;
        }
        static TweenerCore<Color, Color, ColorOptions> C(Graphic g, Color end, float d) =>
            new TweenerCore<Color, Color, ColorOptions>(() => g.color, v => g.color = v, end, d, Color.Lerp, (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a)) { target = g };
        static TweenerCore<Color, Color, ColorOptions> Fade(Graphic g, float end, float d)
        {
            var tw = C(g, default(Color), d);
            tw.endFor = s => new Color(s.r, s.g, s.b, end);
            return tw;
        }
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image t, Color end, float d) => C(t, end, d);
        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Text t, Color end, float d) => C(t, end, d);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image t, float end, float d) => Fade(t, end, d);
        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Text t, float end, float d) => Fade(t, end, d);
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup t, float end, float d) =>
            new TweenerCore<float, float, FloatOptions>(() => t.alpha, v => t.alpha = v, end, d, (a, b, x) => a + (b - a) * x, (a, b) => a + b) { target = t };
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly Func<T2> get;
        readonly Action<T2> set;
        readonly Func<T2, T2, float, T2> lerp;
        readonly Func<T2, T2, T2> add;
        public T2 startValue, endValue;
        internal Func<T2, T2> endFor;

        internal TweenerCore(Func<T2> get, Action<T2> set, T2 end, float duration, Func<T2, T2, float, T2> lerp, Func<T2, T2, T2> add)
        {
            this.get = get; this.set = set; endValue = end; this.duration = duration; this.lerp = lerp; this.add = add;
        }

        T2 target2;
        internal override void Startup()
        {
            startValue = get();
            target2 = endFor != null ? endFor(startValue) : isRelative ? add(startValue, endValue) : endValue;
        }
        internal override void Goto(float t, bool forward) => set(lerp(startValue, target2, Eased(t)));
    }
}

namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions { }
    public struct ColorOptions : IPlugOptions { }
    public struct FloatOptions : IPlugOptions { }
    public struct VectorOptions : IPlugOptions { }
    public struct QuaternionOptions : IPlugOptions { }
}
namespace DG.Tweening.Core.Easing { public static class EaseManager { } }
namespace DG.Tweening.Plugins.Core.PathCore { public class Path { } }
