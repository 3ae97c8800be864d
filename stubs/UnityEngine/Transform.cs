// Stand-in for Unity's Transform and RectTransform: own code for the headless run, not Unity's.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentInternal;
        private Vector3 localPositionInternal = Vector3.zero;
        private Quaternion localRotationInternal = Quaternion.identity;
        private Vector3 localScaleInternal = Vector3.one;

        public Transform parent
        {
            get { return parentInternal; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return parentInternal == null ? this : parentInternal.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException here, unlike
            // Unity, whose GetChild throws a UnityException for a child out of bounds.
            return children[index];
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentInternal) return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            Scene scene = gameObject.scene;
            if (parentInternal == null) SceneManager.RemoveRoot(gameObject);
            else parentInternal.children.Remove(this);
            parentInternal = newParent;
            if (newParent == null) SceneManager.AddRoot(gameObject, scene);
            else newParent.children.Add(this);
            if (worldPositionStays)
            {
                rotation = worldRotation;
                position = worldPosition;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) Engine.ActiveChanged(gameObject, isActive);
        }

        private static float Divide(float a, float b)
        {
            return b == 0f ? a : a / b;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parentInternal)
            {
                if (t == other) return true;
            }
            return false;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) yield break;
            yield return gameObject;
            foreach (Transform child in children.ToArray())
            {
                foreach (GameObject go in child.Walk(includeInactive)) yield return go;
            }
        }

        /// <summary>
        /// Set when the position, rotation or scale is set; scripts clear it.
        /// </summary>
        public bool hasChanged { get; set; } = true;

        public Vector3 localPosition
        {
            get { return localPositionInternal; }
            set
            {
                localPositionInternal = value;
                // Only this transform is flagged: moving, turning or scaling a parent does not set
                // its children's hasChanged in this stub, unlike Unity, which sets the flag on
                // every transform whose world matrix changes.
                hasChanged = true;
            }
        }

        public Quaternion localRotation
        {
            get { return localRotationInternal; }
            set
            {
                localRotationInternal = value;
                hasChanged = true;
            }
        }

        public Vector3 localScale
        {
            get { return localScaleInternal; }
            set
            {
                localScaleInternal = value;
                hasChanged = true;
            }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotationInternal.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parentInternal == null ? localPositionInternal : parentInternal.localToWorldMatrix.MultiplyPoint3x4(localPositionInternal); }
            set { localPosition = parentInternal == null ? value : parentInternal.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return parentInternal == null ? localRotationInternal : parentInternal.rotation * localRotationInternal; }
            set { localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value; }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 lossyScale
        {
            get
            {
                // Multiplies the scales axis by axis and ignores rotation, so under a rotated
                // parent with non-uniform scale the result differs from Unity, which derives the
                // lossy scale from the world matrix.
                if (parentInternal == null) return localScaleInternal;
                Vector3 p = parentInternal.lossyScale;
                return new Vector3(p.x * localScaleInternal.x, p.y * localScaleInternal.y, p.z * localScaleInternal.z);
            }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPositionInternal, localRotationInternal, localScaleInternal);
                return parentInternal == null ? local : parentInternal.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return localToWorldMatrix.MultiplyPoint3x4(point);
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion delta = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotationInternal * delta;
            else rotation = delta * rotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            // Returns the local position and has no setter; in Unity the anchored position is the
            // pivot's offset from the anchor reference point and can be set, so the two agree only
            // when that point sits at the parent's pivot.
            get { return localPosition; }
        }

        public Rect rect
        {
            // Built from sizeDelta and pivot alone; Unity also adds the span between the anchors,
            // so this matches Unity only when both anchors sit at the same point.
            get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); }
        }
    }
}
