// Stand-in for the Unity engine's Transform: the parent chain and local/world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Quaternion localRot = Quaternion.identity;

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        // Assigned rotations are normalised, as the engine does.
        public Quaternion localRotation
        {
            get { return localRot; }
            set { localRot = Quaternion.Normalize(value); }
        }

        public Vector3 position
        {
            get { return (object)parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = (object)parentT == null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)parentT == null ? localRot : parentT.rotation * localRot; }
            set { localRotation = (object)parentT == null ? value : Quaternion.Inverse(parentT.rotation) * Quaternion.Normalize(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRot.eulerAngles; }
            set { localRot = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale => (object)parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Transform root => (object)parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list here, where Unity
        /// throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Read-only here. In Unity, assigning parent acts like SetParent and keeps the world
        /// position.
        /// </summary>
        public Transform parent => parentT;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var was = go.InScene && go.activeInHierarchy;
            var pos = position;
            var rot = rotation;
            var scale = lossyScale;
            if ((object)parentT != null)
                parentT.children.Remove(this);
            parentT = parent;
            if ((object)parent != null)
                parent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var p = (object)parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(scale.x / p.x, scale.y / p.y, scale.z / p.z);
            }
            Engine.Changed(go, was);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localPosition + localRot * Vector3.Scale(localScale, point);
            return (object)parentT == null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if ((object)parentT != null)
                point = parentT.InverseTransformPoint(point);
            var p = Quaternion.Inverse(localRot) * (point - localPosition);
            var s = localScale;
            return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
        }
    }
}
