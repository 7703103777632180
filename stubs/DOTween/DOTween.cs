// Stand-in for DOTween (DG.Tweening): tweens advanced by the engine every frame (Engine.TweenUpdate) with Penner eases,
// delays, loops, ids, callbacks, the Transform shortcuts, sequences and DOVirtual, as far as the game calls them.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);
    public enum Ease { OutQuad, InQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InSine, InOutSine, OutExpo, InBack, OutBack }
    public enum LoopType { Restart, Yoyo }
    public enum PathType { Linear }
    public enum PathMode { TopDown2D }

    public class Tween
    {
        internal object target, id;
        internal float duration, delay, delayed, time, overshoot = 1.70158f;
        internal int loops = 1, born = Time.frameCount;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad; // DOTween's default ease
        internal bool unscaled, relative, started, active = true;
        internal Action startup;
        internal Action<float> apply;
        TweenCallback onStart, onUpdate, onComplete;

        public Tween SetEase(Ease e, float overshoot = 1.70158f) { ease = e; this.overshoot = overshoot; return this; }
        public Tween SetDelay(float d) { delay = d; return this; }
        public Tween SetLoops(int n, LoopType type) { loops = n; loopType = type; return this; }
        public Tween SetId(object o) { id = o; return this; }
        public Tween SetUpdate(bool isIndependentUpdate) { unscaled = isIndependentUpdate; return this; }
        public Tween SetRelative(bool r) { relative = r; return this; }
        public Tween OnStart(TweenCallback c) { onStart = c; return this; }
        public Tween OnUpdate(TweenCallback c) { onUpdate = c; return this; }
        public Tween OnComplete(TweenCallback c) { onComplete = c; return this; }

        // Runs dt seconds of this tween; returns the time left over once it has completed.
        internal virtual float Step(float dt)
        {
            if (target is UnityEngine.Object o && o == null) { active = false; return dt; }
            if (delayed < delay) { delayed += dt; if (delayed < delay) return 0; dt = delayed - delay; }
            if (!started) { started = true; try { startup?.Invoke(); } catch (NullReferenceException) { active = false; return dt; } onStart?.Invoke(); } // safe mode: a tween whose target fails dies
            time += dt;
            float total = duration * loops;
            bool done = loops >= 0 && time >= total;
            float p = duration > 0 ? (done ? total : time) / duration : 1;
            int cycle = Math.Min((int)p, loops < 0 ? int.MaxValue : loops - 1);
            float f = Math.Min(p - cycle, 1);
            if (loopType == LoopType.Yoyo && cycle % 2 == 1) f = 1 - f;
            try { apply?.Invoke(Evaluate(f)); } catch (NullReferenceException) { active = false; return dt; }
            onUpdate?.Invoke();
            if (!done) return 0;
            active = false;
            onComplete?.Invoke();
            return time - total;
        }

        float Evaluate(float t)
        {
            const float H = MathF.PI / 2;
            float s = overshoot, u = t - 1;
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * u * u;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return u * u * u + 1;
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 4 * u * u * u + 1;
                case Ease.InSine: return 1 - MathF.Cos(t * H);
                case Ease.InOutSine: return -0.5f * (MathF.Cos(MathF.PI * t) - 1);
                case Ease.OutExpo: return t >= 1 ? 1 : 1 - MathF.Pow(2, -10 * t);
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: return u * u * ((s + 1) * u + s) + 1;
                default: return -t * (t - 2);
            }
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<Tween> queue = new List<Tween>();

        public Sequence Append(Tween t) { DOTween.tweens.Remove(t); queue.Add(t); return this; }
        public Sequence Play() => this;

        /// <summary>
        /// This stub's sequence ignores its own delay, loops, ease and OnStart, OnUpdate and
        /// OnComplete; DOTween applies them to sequences too.
        /// </summary>
        internal override float Step(float dt)
        {
            for (; queue.Count > 0; queue.RemoveAt(0))
            {
                dt = queue[0].Step(dt);
                if (queue[0].active) return 0;
            }
            active = false;
            return dt;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            Engine.TweenUpdate += Update;
            Engine.OnReset += tweens.Clear;
        }

        // A tween starts on the frame after the one it was made in.
        static void Update()
        {
            foreach (var t in tweens.ToArray())
                if (t.active && t.born < Time.frameCount) t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
            tweens.RemoveAll(t => !t.active);
        }

        internal static T Add<T>(T t) where T : Tween { tweens.Add(t); return t; }

        static Tween Make<T>(DOGetter<T> get, DOSetter<T> set, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add = null)
        {
            T from = default, to = end;
            var t = new Tween { duration = duration };
            t.startup = () => { from = get(); if (t.relative) to = add(from, end); };
            t.apply = f => set(lerp(from, to, f));
            return Add(t);
        }

        public static Tween To(DOGetter<float> get, DOSetter<float> set, float end, float duration) =>
            Make(get, set, end, duration, (a, b, f) => a + (b - a) * f);
        public static Tween To(DOGetter<double> get, DOSetter<double> set, double end, float duration) =>
            Make(get, set, end, duration, (a, b, f) => a + (b - a) * f);
        public static Tween To(DOGetter<Vector2> get, DOSetter<Vector2> set, Vector2 end, float duration) =>
            Make(get, set, end, duration, (a, b, f) => a + (b - a) * f);
        public static Tween To(DOGetter<Vector3> get, DOSetter<Vector3> set, Vector3 end, float duration) =>
            Make(get, set, end, duration, (a, b, f) => a + (b - a) * f, (a, b) => a + b);

        // Tweens only the alpha, keeping whatever colour the getter gives at each step.
        public static Tween ToAlpha(DOGetter<Color> get, DOSetter<Color> set, float end, float duration) =>
            To(() => get().a, a => { var c = get(); c.a = a; set(c); }, end, duration);

        public static Sequence Sequence() => Add(new Sequence());

        // Kills the tweens whose target (shortcuts: their Transform) or id equals targetOrId.
        public static void Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return;
            foreach (var t in tweens.ToArray())
                if (targetOrId.Equals(t.target) || targetOrId.Equals(t.id)) t.Kill(complete);
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete && t.loops >= 0) t.Step(float.PositiveInfinity);
            t.active = false;
        }

        public static CustomYieldInstruction WaitForCompletion(this Tween t) => new Waiter(t);

        sealed class Waiter : CustomYieldInstruction
        {
            readonly Tween t;
            public Waiter(Tween t) { this.t = t; }
            public override bool keepWaiting => t.active;
        }
    }

    public static class ShortcutExtensions
    {
        static Tween On(Transform tr, Tween t) { t.target = tr; return t; }

        public static Tween DOMove(this Transform t, Vector3 end, float duration) =>
            On(t, DOTween.To(() => t.position, x => t.position = x, end, duration));
        public static Tween DOLocalMove(this Transform t, Vector3 end, float duration) =>
            On(t, DOTween.To(() => t.localPosition, x => t.localPosition = x, end, duration));
        public static Tween DOLocalMoveX(this Transform t, float end, float duration) =>
            On(t, DOTween.To(() => t.localPosition.x, x => t.localPosition = new Vector3(x, t.localPosition.y, t.localPosition.z), end, duration));
        public static Tween DOScale(this Transform t, Vector3 end, float duration) =>
            On(t, DOTween.To(() => t.localScale, x => t.localScale = x, end, duration));
        public static Tween DOScale(this Transform t, float end, float duration) => t.DOScale(new Vector3(end, end, end), duration);

        public static Tween DOLocalRotate(this Transform t, Vector3 end, float duration)
        {
            // SetRelative has no effect on this stub's rotation, which always turns to end as
            // given; DOTween adds end to the start rotation when relative.
            Quaternion from = default, to = Quaternion.Euler(end);
            var tw = new Tween { duration = duration, target = t, startup = () => from = t.localRotation };
            tw.apply = f => t.localRotation = Quaternion.Slerp(from, to, f);
            return DOTween.Add(tw);
        }

        // Moves along straight lines from the start position through the waypoints, at even speed along the whole length.
        public static Tween DOPath(this Transform t, Vector3[] path, float duration, PathType type, PathMode mode, int resolution)
        {
            var pts = new List<Vector3>();
            var tw = new Tween { duration = duration, target = t, startup = () => { pts.Add(t.position); pts.AddRange(path); } };
            tw.apply = f =>
            {
                float left = 0;
                for (int k = 1; k < pts.Count; k++) left += Vector3.Distance(pts[k - 1], pts[k]);
                left *= f;
                int i = 1;
                for (; i < pts.Count - 1 && left > Vector3.Distance(pts[i - 1], pts[i]); i++) left -= Vector3.Distance(pts[i - 1], pts[i]);
                float seg = Vector3.Distance(pts[i - 1], pts[i]);
                t.position = Vector3.LerpUnclamped(pts[i - 1], pts[i], seg > 0 ? left / seg : 1);
            };
            return DOTween.Add(tw);
        }

        public static void DOKill(this Transform t, bool complete = false) => DOTween.Kill(t, complete);
    }

    public static class DOVirtual
    {
        public static Tween Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            float v = from;
            return DOTween.To(() => v, x => { v = x; onVirtualUpdate(x); }, to, duration);
        }

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
            DOTween.Add(new Tween { duration = delay, unscaled = ignoreTimeScale }).OnComplete(callback);
    }
}
