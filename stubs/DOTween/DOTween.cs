// Stand-in for DOTween (DG.Tweening): tweens that move their value over their duration on the
// simulated clock (updated on PlayerLoop.onFrame), linearly or by an AnimationCurve.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal double m_Elapsed;
        internal bool m_Active = true;
        internal bool m_Complete;
        internal Sequence m_Parent;

        internal abstract float Duration { get; }

        /// <summary>Moves the tween to a time (seconds from its start) and applies the value; the end value exactly at the end.</summary>
        internal abstract void Goto(float time);
    }

    public abstract class Tweener : Tween
    {
        internal AnimationCurve m_Curve;
    }

    internal sealed class Tweener<T>(Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp) : Tweener
    {
        private T m_Start;
        private bool m_Started;

        internal override float Duration => duration;

        internal override void Goto(float time)
        {
            if (time < 0f || m_Complete)
            {
                return;
            }

            // The start value is read when the tween starts, as DOTween does.
            m_Start = m_Started ? m_Start : getter();
            m_Started = true;
            m_Complete = time >= duration;
            float t = m_Complete ? 1f : time / duration;
            setter(m_Complete ? end : lerp(m_Start, end, m_Curve != null ? m_Curve.Evaluate(t) : t));
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<(float At, Tween Tween)> m_Children = new List<(float, Tween)>();

        internal override float Duration => m_Children.Select(c => c.At + c.Tween.Duration).DefaultIfEmpty(0f).Max();

        /// <summary>Puts the tween at that time of this sequence, which now drives it.</summary>
        public Sequence Insert(float atPosition, Tween t)
        {
            DOTween.s_Tweens.Remove(t);
            t.m_Parent = this;
            m_Children.Add((atPosition, t));
            return this;
        }

        internal override void Goto(float time)
        {
            m_Children.ForEach(c => c.Tween.Goto(time - c.At));
            m_Complete = time >= Duration;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> s_Tweens = new List<Tween>();
        private static bool s_Hooked;

        public static Sequence Sequence() => Add(new Sequence());

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                PlayerLoop.onFrame += Update;
            }

            s_Tweens.Add(tween);
            return tween;
        }

        internal static void KillAllInternal()
        {
            s_Tweens.ForEach(t => t.m_Active = false);
            s_Tweens.Clear();
        }

        private static void Update()
        {
            foreach (Tween tween in s_Tweens.ToArray())
            {
                if (tween.m_Active)
                {
                    tween.m_Elapsed += Time.deltaTime;
                    try
                    {
                        tween.Goto((float)(tween.m_Elapsed + 1e-6));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        tween.m_Complete = true;
                    }

                    if (tween.m_Complete)
                    {
                        tween.Kill();
                    }
                }
            }
        }
    }

    public static class TweenExtensions
    {
        /// <summary>
        /// Play does nothing in this stub, since each tween runs from the moment it is added; in
        /// DOTween it also starts a tween that was paused or created with autoplay off.
        /// </summary>
        public static T Play<T>(this T t) where T : Tween => t;

        public static void Kill(this Tween t)
        {
            t.m_Active = false;
            DOTween.s_Tweens.Remove(t);
        }

        /// <summary>A coroutine that yields this waits until the tween completes or is killed.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t) => new TweenWait(t);

        private sealed class TweenWait(Tween tween) : YieldInstruction
        {
            internal override bool KeepWaiting
            {
                get
                {
                    Tween root = tween;
                    while (root.m_Parent != null)
                    {
                        root = root.m_Parent;
                    }

                    return root.m_Active && !tween.m_Complete;
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>The curve maps the elapsed fraction (0..1) to the interpolation factor.</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            // Only a single tweener takes the curve in this stub, and on a Sequence the curve is
            // ignored, whereas DOTween eases the whole timeline of a sequence.
            if (t is Tweener tweener)
            {
                tweener.m_Curve = animCurve;
            }

            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            DOTween.Add(new Tweener<float>(() => target.color.a, a => target.color = new Color(target.color.r, target.color.g, target.color.b, a), endValue, duration, Mathf.LerpUnclamped));

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Add(new Tweener<Vector3>(() => target.localPosition, v => target.localPosition = v, endValue, duration, Vector3.LerpUnclamped));
    }
}
