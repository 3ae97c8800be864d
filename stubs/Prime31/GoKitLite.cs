// Stand-in for Prime31's GoKitLite tween library (Prime31.GoKitLite): own code for the headless run, not the library's.
// A singleton behaviour advances its tweens each frame by Time.deltaTime: after the delay the eased value is applied,
// at the end the exact end value is set and the completion handler runs once. Easing takes the normalized time 0..1
// and returns the eased fraction of the way from start to end (which may overshoot, as Back does).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Prime31.GoKitLite
{
    public static class GoKitLiteEasing
    {
        public static class Linear
        {
            public static float EaseNone(float t)
            {
                return t;
            }
        }

        public static class Cubic
        {
            public static float EaseOut(float t)
            {
                float u = 1f - t;
                return 1f - u * u * u;
            }
        }

        public static class Back
        {
            private const float Overshoot = 1.70158f;

            public static float EaseIn(float t)
            {
                return t * t * ((Overshoot + 1f) * t - Overshoot);
            }

            public static float EaseOut(float t)
            {
                float u = t - 1f;
                return u * u * ((Overshoot + 1f) * u + Overshoot) + 1f;
            }
        }

        public static class Exponential
        {
            public static float EaseOut(float t)
            {
                return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
            }
        }
    }

    /// <summary>
    /// A named float or Vector2 member (property or field) of an object, tweened from its value when the tween starts.
    /// </summary>
    public abstract class TweenProperty
    {
        private readonly object target;
        private readonly PropertyInfo property;
        private readonly FieldInfo field;

        internal TweenProperty(object target, string propertyName, Type valueType)
        {
            if (target == null) throw new ArgumentNullException("target");
            this.target = target;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = target.GetType(); t != null && property == null && field == null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(propertyName, flags | BindingFlags.DeclaredOnly);
                if (p != null && p.PropertyType == valueType && p.CanRead && p.CanWrite) property = p;
                FieldInfo f = t.GetField(propertyName, flags | BindingFlags.DeclaredOnly);
                if (property == null && f != null && f.FieldType == valueType) field = f;
            }
            if (property == null && field == null)
            {
                throw new ArgumentException("No " + valueType.Name + " property or field '" + propertyName + "' on " + target.GetType().Name);
            }
        }

        internal bool TargetGone
        {
            get { return target is UnityEngine.Object && (UnityEngine.Object)target == null; }
        }

        internal object GetValue()
        {
            return property != null ? property.GetValue(target) : field.GetValue(target);
        }

        internal void SetValue(object value)
        {
            if (property != null) property.SetValue(target, value);
            else field.SetValue(target, value);
        }

        internal abstract void Begin();

        internal abstract void Apply(float eased);

        internal abstract void End();
    }

    public class FloatTweenProperty : TweenProperty
    {
        private readonly float endValue;
        private readonly bool isRelative;
        private float start;
        private float end;

        public FloatTweenProperty(object target, string propertyName, float endValue, bool isRelative = false) : base(target, propertyName, typeof(float))
        {
            this.endValue = endValue;
            this.isRelative = isRelative;
        }

        internal override void Begin()
        {
            start = (float)GetValue();
            end = isRelative ? start + endValue : endValue;
        }

        internal override void Apply(float eased)
        {
            SetValue(Mathf.LerpUnclamped(start, end, eased));
        }

        internal override void End()
        {
            SetValue(end);
        }
    }

    public class Vector2TweenProperty : TweenProperty
    {
        private readonly Vector2 endValue;
        private readonly bool isRelative;
        private Vector2 start;
        private Vector2 end;

        public Vector2TweenProperty(object target, string propertyName, Vector2 endValue, bool isRelative = false) : base(target, propertyName, typeof(Vector2))
        {
            this.endValue = endValue;
            this.isRelative = isRelative;
        }

        internal override void Begin()
        {
            start = (Vector2)GetValue();
            end = isRelative ? start + endValue : endValue;
        }

        internal override void Apply(float eased)
        {
            SetValue(Vector2.LerpUnclamped(start, end, eased));
        }

        internal override void End()
        {
            SetValue(end);
        }
    }

    public class GoKitLite : MonoBehaviour
    {
        internal enum TweenKind
        {
            Scale,
            LocalPosition,
            Property
        }

        public class Tween
        {
            internal int id;
            internal TweenKind kind;
            internal Transform transform;
            internal TweenProperty property;
            internal float duration;
            internal float delay;
            internal float elapsed;
            internal int createdFrame;
            internal bool started;
            internal bool isFrom;
            internal Vector3 start;
            internal Vector3 end;
            internal Func<float, float> easeFunction = GoKitLiteEasing.Linear.EaseNone;
            internal Action<Transform> completionHandler;

            public int getId()
            {
                return id;
            }

            public Tween setEaseFunction(Func<float, float> easeFunction)
            {
                this.easeFunction = easeFunction ?? GoKitLiteEasing.Linear.EaseNone;
                return this;
            }

            public Tween setDelay(float delay)
            {
                this.delay = delay;
                return this;
            }

            public Tween setCompletionHandler(Action<Transform> completionHandler)
            {
                this.completionHandler = completionHandler;
                return this;
            }

            internal bool TargetGone
            {
                get { return kind == TweenKind.Property ? property.TargetGone : transform == null; }
            }

            internal Vector3 Current
            {
                get { return kind == TweenKind.Scale ? transform.localScale : transform.localPosition; }
                set
                {
                    if (kind == TweenKind.Scale) transform.localScale = value;
                    else transform.localPosition = value;
                }
            }

            internal void Begin()
            {
                started = true;
                if (kind == TweenKind.Property) property.Begin();
                else if (!isFrom) start = Current;
            }

            internal void Apply(float eased)
            {
                if (kind == TweenKind.Property) property.Apply(eased);
                else Current = Vector3.LerpUnclamped(start, end, eased);
            }

            internal void End()
            {
                if (kind == TweenKind.Property) property.End();
                else Current = end;
            }
        }

        private static GoKitLite instanceInternal;
        private static int nextId = 1;

        private readonly List<Tween> tweens = new List<Tween>();

        public static bool HasInstance
        {
            get { return instanceInternal != null; }
        }

        public static GoKitLite instance
        {
            get
            {
                if (instanceInternal == null)
                {
                    GameObject go = new GameObject("GoKitLite");
                    instanceInternal = go.AddComponent<GoKitLite>();
                    DontDestroyOnLoad(go);
                }
                return instanceInternal;
            }
        }

        private void Awake()
        {
            if (instanceInternal == null) instanceInternal = this;
        }

        private void OnDestroy()
        {
            if (instanceInternal == this) instanceInternal = null;
            tweens.Clear();
        }

        public Tween scaleTo(Transform trans, float duration, Vector3 targetScale)
        {
            Tween tween = Add(TweenKind.Scale, trans, duration);
            tween.end = targetScale;
            return tween;
        }

        public Tween scaleFrom(Transform trans, float duration, Vector3 targetScale, bool isRelativeTween = false)
        {
            Tween tween = Add(TweenKind.Scale, trans, duration);
            MakeFrom(tween, targetScale, isRelativeTween);
            return tween;
        }

        public Tween localPositionFrom(Transform trans, float duration, Vector3 targetPosition)
        {
            Tween tween = Add(TweenKind.LocalPosition, trans, duration);
            MakeFrom(tween, targetPosition, false);
            return tween;
        }

        public Tween propertyTween(TweenProperty propertyTween, float duration)
        {
            if (propertyTween == null) throw new ArgumentNullException("propertyTween");
            Tween tween = Add(TweenKind.Property, null, duration);
            tween.property = propertyTween;
            return tween;
        }

        /// <summary>
        /// Stops the tween with the id; with bringToCompletion its end value is applied and its completion handler runs.
        /// </summary>
        public void stopTween(int id, bool bringToCompletion = false)
        {
            Tween tween = tweens.Find(t => t.id == id);
            if (tween == null) return;
            tweens.Remove(tween);
            if (bringToCompletion && !tween.TargetGone) Complete(tween);
        }

        public void stopAllTweens()
        {
            tweens.Clear();
        }

        private Tween Add(TweenKind kind, Transform trans, float duration)
        {
            if (kind != TweenKind.Property && trans == null) throw new ArgumentNullException("trans");
            Tween tween = new Tween
            {
                id = nextId++,
                kind = kind,
                transform = trans,
                duration = duration,
                createdFrame = Time.frameCount
            };
            tweens.Add(tween);
            return tween;
        }

        private static void MakeFrom(Tween tween, Vector3 from, bool isRelative)
        {
            tween.isFrom = true;
            tween.end = tween.Current;
            tween.start = isRelative ? tween.end + from : from;
            tween.Current = tween.start;
        }

        private static void Complete(Tween tween)
        {
            try
            {
                if (!tween.started) tween.Begin();
                tween.End();
                if (tween.completionHandler != null) tween.completionHandler(tween.transform);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tweens.Contains(tween) || tween.createdFrame == Time.frameCount) continue;
                if (tween.TargetGone)
                {
                    tweens.Remove(tween);
                    continue;
                }
                tween.elapsed += deltaTime;
                if (tween.elapsed < tween.delay) continue;
                float t = tween.duration <= 0f ? 1f : Mathf.Clamp01((tween.elapsed - tween.delay) / tween.duration);
                try
                {
                    if (!tween.started) tween.Begin();
                    if (t < 1f)
                    {
                        tween.Apply(tween.easeFunction(t));
                        continue;
                    }
                }
                catch (Exception e)
                {
                    tweens.Remove(tween);
                    Debug.LogException(e);
                    continue;
                }
                tweens.Remove(tween);
                Complete(tween);
            }
        }
    }
}
