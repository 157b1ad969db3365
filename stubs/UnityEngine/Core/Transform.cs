// Stand-in for UnityEngine (engine core): Transform hierarchy (local/world TRS), RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = Norm(value); } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return parentT == null ? lp : parentT.TransformPoint(lp); }
            set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? lr : parentT.rotation * lr; }
            set { lr = Norm(parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value); }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// The scale is the componentwise product of the local scales up the chain, ignoring
        /// rotation. Under a rotated parent with non-uniform scale it can differ from Unity's
        /// value, which comes from the full world matrix.
        /// </summary>
        public Vector3 lossyScale { get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        static Quaternion Norm(Quaternion q)
        {
            float m = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return m < 1e-6f ? Quaternion.identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }
        static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lp + lr * Vector3.Scale(ls, p);
            return parentT == null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentT == null ? p : parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(lr) * (v - lp), ls);
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentT) if (t == p) return true; return false; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT || (p != null && p.IsChildOf(this))) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p == null ? ws : Div(ws, p.lossyScale);
            }
            Engine.Refresh(go);
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        // Turns by the Euler angles about the local axes.
        public void Rotate(float x, float y, float z) { localRotation = lr * Quaternion.Euler(new Vector3(x, y, z)); }

        internal virtual void CopyFrom(Transform src) { lp = src.lp; lr = src.lr; ls = src.ls; }

        // Turns this plain Transform into the given RectTransform (AddComponent<RectTransform>()).
        internal void ReplaceWith(RectTransform rt)
        {
            go.components.Remove(rt);
            go.components[go.components.IndexOf(this)] = rt;
            rt.CopyFrom(this);
            rt.parentT = parentT;
            if (parentT != null) parentT.children[parentT.children.IndexOf(this)] = rt;
            rt.children.AddRange(children);
            foreach (Transform c in children) c.parentT = rt;
            children.Clear();
            parentT = null;
            go.tr = rt;
            destroyed = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Only CopyFrom sets the anchors, so they otherwise stay at the parent's centre, unlike
        /// Unity, where anchorMin and anchorMax are public properties.
        /// </summary>
        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f), anchorMaxValue = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        Rect ParentRect { get { return parentT is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }
        Vector2 AnchorReference
        {
            get
            {
                Rect r = ParentRect;
                float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivot.x;
                float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivot.y;
                return new Vector2(r.x + r.width * ax, r.y + r.height * ay);
            }
        }
        public Vector2 anchoredPosition
        {
            get { Vector2 a = AnchorReference; return new Vector2(lp.x - a.x, lp.y - a.y); }
            set { Vector2 a = AnchorReference; lp = new Vector3(value.x + a.x, value.y + a.y, lp.z); }
        }
        public Rect rect
        {
            get
            {
                Rect r = ParentRect;
                float w = sizeDelta.x + r.width * (anchorMaxValue.x - anchorMinValue.x);
                float h = sizeDelta.y + r.height * (anchorMaxValue.y - anchorMinValue.y);
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        internal override void CopyFrom(Transform src)
        {
            base.CopyFrom(src);
            if (src is RectTransform r)
            {
                anchorMinValue = r.anchorMinValue; anchorMaxValue = r.anchorMaxValue;
                sizeDelta = r.sizeDelta; pivot = r.pivot;
            }
        }
    }

    public static class RectTransformUtility
    {
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }
    }
}
