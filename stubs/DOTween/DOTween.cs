// Stand-in for DOTween (DG.Tweening): the tweens the scripts start, advanced once a frame by the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InOutSine
    }

    public enum RotateMode
    {
        Fast
    }

    public class Tween
    {
        internal object target;
        internal float duration, elapsed;
        /// <summary>
        /// An ease that is never set stays Linear in this stub, whereas DOTween's default ease is
        /// OutQuad. Any ease other than InOutSine is also applied linearly.
        /// </summary>
        internal Ease ease;
        internal Action<float> apply;
        internal TweenCallback onComplete;

        public Tween SetEase(Ease ease)
        {
            this.ease = ease;
            return this;
        }

        public Tween OnComplete(TweenCallback action)
        {
            this.onComplete = action;
            return this;
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> running = new List<Tween>();

        public static void KillAll()
        {
            running.Clear();
        }

        internal static Tween Start(object target, float duration, Action<float> apply)
        {
            var tween = new Tween { target = target, duration = duration, apply = apply };
            running.Add(tween);
            return tween;
        }

        // A tween whose target was destroyed is dropped; one that ends calls OnComplete.
        internal static void Step(float dt)
        {
            foreach (var tween in running.ToArray())
            {
                var owner = tween.target as UnityEngine.Object;
                if (!ReferenceEquals(owner, null) && owner == null)
                {
                    running.Remove(tween);
                    continue;
                }
                tween.elapsed += dt;
                float t = tween.duration > 0f ? Mathf.Clamp01(tween.elapsed / tween.duration) : 1f;
                tween.apply(tween.ease == Ease.InOutSine ? 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI) : t);
                if (t >= 1f && running.Remove(tween) && tween.onComplete != null)
                {
                    tween.onComplete();
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        // The short way round: the rotation is blended and normalised on assignment.
        public static Tween DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Quaternion from = target.localRotation, to = Quaternion.Euler(endValue);
            float sign = from.x * to.x + from.y * to.y + from.z * to.z + from.w * to.w < 0f ? -1f : 1f;
            return DOTween.Start(target, duration, t => target.localRotation = new Quaternion(
                from.x + (sign * to.x - from.x) * t, from.y + (sign * to.y - from.y) * t,
                from.z + (sign * to.z - from.z) * t, from.w + (sign * to.w - from.w) * t));
        }

        public static Tween DOColor(this Material target, Color endValue, float duration)
        {
            Color from = target.color;
            return DOTween.Start(target, duration, t => target.color = Color.Lerp(from, endValue, t));
        }
    }
}
