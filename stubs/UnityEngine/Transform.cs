// Stand-in for the Unity engine: Transform and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        public bool hasChanged { get; set; } = true;
        public Transform parent => m_Parent;
        public Transform root => m_Parent == null ? this : m_Parent.root;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public virtual Vector3 localPosition
        {
            get => m_LocalPosition;
            set { m_LocalPosition = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set { m_LocalRotation = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set { m_LocalScale = value; hasChanged = true; }
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var m = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return m_Parent == null ? m : m_Parent.localToWorldMatrix * m;
            }
        }

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? localRotation : m_Parent.rotation * localRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale, p = m_Parent == null ? Vector3.one : m_Parent.lossyScale;
                return new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
            }
        }

        public Vector3 forward => rotation * Vector3.forward;

        // Setting up turns the shortest way from the world's up to value.
        public Vector3 up
        {
            get => rotation * Vector3.up;
            set
            {
                Vector3 to = value.normalized, axis = Vector3.Cross(Vector3.up, to);
                float w = 1 + Vector3.Dot(Vector3.up, to);
                var q = w < 1e-6f ? new Quaternion(1, 0, 0, 0) : new Quaternion(axis.x, axis.y, axis.z, w);
                float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
                rotation = new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
            }
        }

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);

        public Vector3 InverseTransformPoint(Vector3 position) => localToWorldMatrix.inverse.MultiplyPoint3x4(position);

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Reparent(parent, worldPositionStays);
            Engine.Refresh(gameObject);
        }

        internal void Reparent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            m_Parent?.children.Remove(this);
            m_Parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            hasChanged = true;
        }

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null)
                return;
            m_Parent.children.Remove(this);
            m_Parent.children.Insert(Math.Min(index, m_Parent.children.Count), this);
        }

        // AddComponent<RectTransform> replaces the plain Transform in place.
        internal void TakeOver(Transform old)
        {
            m_Parent = old.m_Parent;
            children = old.children;
            foreach (var c in children)
                c.m_Parent = this;
            if (m_Parent != null)
                m_Parent.children[m_Parent.children.IndexOf(old)] = this;
            localRotation = old.localRotation;
            localScale = old.localScale;
            localPosition = old.localPosition;
            old.destroyed = true;
        }
    }

    // Its local position is anchoredPosition measured from the anchor point in the parent's rect, so on a
    // canvas whose root rect spans the screen, positions are in screen pixels.
    public class RectTransform : Transform
    {
        float m_Z;

        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Fixed at the centre and read-only here, unlike Unity's settable pivot.
        /// </summary>
        public Vector2 pivot { get; } = new Vector2(0.5f, 0.5f);

        // Stretched anchors add the parent's size between them to sizeDelta.
        public Rect rect
        {
            get
            {
                Vector2 p = parent is RectTransform r ? r.rect.size : Vector2.zero;
                Vector2 s = new Vector2(p.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, p.y * (anchorMax.y - anchorMin.y) + sizeDelta.y);
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }

        Vector2 AnchorPoint
        {
            get
            {
                if (!(parent is RectTransform p))
                    return Vector2.zero;
                Rect r = p.rect;
                return new Vector2(r.x + r.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x),
                    r.y + r.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y));
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                Vector2 a = AnchorPoint + anchoredPosition;
                return new Vector3(a.x, a.y, m_Z);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y) - AnchorPoint;
                m_Z = value.z;
                hasChanged = true;
            }
        }
    }
}
