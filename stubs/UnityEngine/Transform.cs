// Stand-in for Unity's UnityEngine.Transform and RectTransform: the parent/child hierarchy with sibling
// order, and a flat 2D geometry without rotation, in screen pixels of a screen-space-overlay canvas
// (world = screen, origin bottom left, y up). A Transform's position is its parent's position plus its
// localPosition times the parent's lossy scale. A RectTransform places its pivot from its parent's rect,
// anchors, anchoredPosition and pivot; its size is the parent size between the anchors plus sizeDelta.
// A root RectTransform with a Canvas covers the whole screen (Screen.width x Screen.height). Rotation is
// only stored (eulerAngles, Rotate) and does not turn anything.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionField;
        internal Vector3 localScaleField = Vector3.one;
        internal Vector3 localEulerField;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public virtual Vector3 localPosition
        {
            get => localPositionField;
            set => localPositionField = value;
        }

        public Vector3 localScale
        {
            get => localScaleField;
            set => localScaleField = value;
        }

        public Vector3 position
        {
            get => ParentPosition() + Mul(ParentScale(), localPosition);
            set
            {
                Vector3 scale = ParentScale(), offset = value - ParentPosition(), local = localPosition;
                localPosition = new Vector3(Div(offset.x, scale.x, local.x), Div(offset.y, scale.y, local.y), Div(offset.z, scale.z, local.z));
            }
        }

        /// <summary>World angles: the parent's plus the local ones, each in [0, 360).</summary>
        public Vector3 eulerAngles
        {
            get => Normalize((parentTransform?.eulerAngles ?? Vector3.zero) + localEulerField);
            set => localEulerField = Normalize(value - (parentTransform?.eulerAngles ?? Vector3.zero));
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            localEulerField = Normalize(localEulerField + new Vector3(xAngle, yAngle, zAngle));

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetSiblingIndex(int index)
        {
            if (parentTransform is not null) Move(parentTransform.children, this, index);
            else if (Host.roots.Contains(go)) Move(Host.roots, go, index);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves under parent (null: the scene root) as its last child; worldPositionStays keeps the world position and scale, otherwise the local values are kept.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (isDestroyed || ReferenceEquals(parent, parentTransform)) return;
            if (parent is not null && parent.isDestroyed) return;
            for (Transform a = parent; a is not null; a = a.parentTransform)
            {
                if (ReferenceEquals(a, this))
                {
                    Debug.LogError($"SetParent: '{name}' cannot become a child of itself or of its own child.");
                    return;
                }
            }
            bool wasActive = go.activeInHierarchy;
            Vector3 worldPosition = position, worldScale = LossyScale(), worldAngles = eulerAngles;
            Detach();
            Attach(parent, parent?.children.Count ?? Host.roots.Count);
            if (worldPositionStays)
            {
                SetWorld(worldPosition, worldScale);
                eulerAngles = worldAngles;
            }
            bool nowActive = go.activeInHierarchy;
            if (!wasActive && nowActive) Host.Wake(go);
            else if (wasActive && !nowActive) Host.Deactivate(go);
        }

        /// <summary>The children at the time of the call (destroying some while iterating is fine).</summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal void Detach()
        {
            if (parentTransform is not null) parentTransform.children.Remove(this);
            else Host.roots.Remove(go);
            parentTransform = null;
        }

        internal void Attach(Transform parent, int index)
        {
            parentTransform = parent;
            if (parent is null) Host.roots.Insert(index, go);
            else parent.children.Insert(index, this);
        }

        internal Vector3 LossyScale() => Mul(ParentScale(), localScaleField);

        internal void SetWorld(Vector3 worldPosition, Vector3 worldScale)
        {
            Vector3 p = ParentScale();
            localScaleField = new Vector3(Div(worldScale.x, p.x, localScaleField.x), Div(worldScale.y, p.y, localScaleField.y), Div(worldScale.z, p.z, localScaleField.z));
            position = worldPosition;
        }

        internal virtual void CopyLocal(Transform source)
        {
            localPositionField = source.localPositionField;
            localScaleField = source.localScaleField;
            localEulerField = source.localEulerField;
        }

        private Vector3 ParentPosition() => parentTransform?.position ?? Vector3.zero;
        private Vector3 ParentScale() => parentTransform?.LossyScale() ?? Vector3.one;

        private static void Move<T>(List<T> list, T item, int index)
        {
            list.Remove(item);
            list.Insert(Mathf.Clamp(index, 0, list.Count), item);
        }

        internal static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        private static float Div(float a, float b, float fallback) => b == 0f ? fallback : a / b;

        private static Vector3 Normalize(Vector3 v) => new Vector3(Angle(v.x), Angle(v.y), Angle(v.z));
        private static float Angle(float a)
        {
            a %= 360f;
            return a < 0f ? a + 360f : a;
        }
    }

    public sealed class RectTransform : Transform
    {
        private Vector2 anchorMinField = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxField = new Vector2(0.5f, 0.5f);
        private Vector2 anchoredPositionField;
        private Vector2 sizeDeltaField = new Vector2(100f, 100f);
        private Vector2 pivotField = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => anchorMinField; set => anchorMinField = value; }
        public Vector2 anchorMax { get => anchorMaxField; set => anchorMaxField = value; }
        /// <summary>The pivot's position relative to the anchor reference point (the anchors' box at the pivot's fraction).</summary>
        public Vector2 anchoredPosition { get => anchoredPositionField; set => anchoredPositionField = value; }
        public Vector2 sizeDelta { get => sizeDeltaField; set => sizeDeltaField = value; }
        public Vector2 pivot { get => pivotField; set => pivotField = value; }

        /// <summary>The lower left corner relative to the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPositionField - Mul2(sizeDeltaField, pivotField);
            set
            {
                Vector2 max = offsetMax;
                sizeDeltaField = max - value;
                anchoredPositionField = value + Mul2(sizeDeltaField, pivotField);
            }
        }

        /// <summary>The upper right corner relative to the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPositionField + Mul2(sizeDeltaField, Vector2.one - pivotField);
            set
            {
                Vector2 min = offsetMin;
                sizeDeltaField = value - min;
                anchoredPositionField = min + Mul2(sizeDeltaField, pivotField);
            }
        }

        /// <summary>The rectangle in local units, relative to the pivot.</summary>
        public Rect rect
        {
            get
            {
                if (IsRootCanvas()) return new Rect(-pivotField.x * Screen.width, -pivotField.y * Screen.height, Screen.width, Screen.height);
                Rect p = ParentRect();
                float w = p.width * (anchorMaxField.x - anchorMinField.x) + sizeDeltaField.x;
                float h = p.height * (anchorMaxField.y - anchorMinField.y) + sizeDeltaField.y;
                return new Rect(-pivotField.x * w, -pivotField.y * h, w, h);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (IsRootCanvas()) return new Vector3(pivotField.x * Screen.width, pivotField.y * Screen.height, localPositionField.z);
                Vector2 p = AnchorReference() + anchoredPositionField;
                return new Vector3(p.x, p.y, localPositionField.z);
            }
            set
            {
                if (!IsRootCanvas()) anchoredPositionField = (Vector2)value - AnchorReference();
                localPositionField = new Vector3(0f, 0f, value.z);
            }
        }

        /// <summary>Corners in world (= screen) space: bottom left, top left, top right, bottom right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            Vector3 p = position, s = LossyScale();
            fourCornersArray[0] = p + new Vector3(r.xMin * s.x, r.yMin * s.y, 0f);
            fourCornersArray[1] = p + new Vector3(r.xMin * s.x, r.yMax * s.y, 0f);
            fourCornersArray[2] = p + new Vector3(r.xMax * s.x, r.yMax * s.y, 0f);
            fourCornersArray[3] = p + new Vector3(r.xMax * s.x, r.yMin * s.y, 0f);
        }

        /// <summary>The screen-space rectangle covered (for hit tests and the text screen).</summary>
        internal Rect ScreenRect()
        {
            var c = new Vector3[4];
            GetWorldCorners(c);
            float x0 = Mathf.Min(c[0].x, c[2].x), x1 = Mathf.Max(c[0].x, c[2].x);
            float y0 = Mathf.Min(c[0].y, c[2].y), y1 = Mathf.Max(c[0].y, c[2].y);
            return new Rect(x0, y0, x1 - x0, y1 - y0);
        }

        internal override void CopyLocal(Transform source)
        {
            base.CopyLocal(source);
            if (source is RectTransform r)
            {
                anchorMinField = r.anchorMinField;
                anchorMaxField = r.anchorMaxField;
                anchoredPositionField = r.anchoredPositionField;
                sizeDeltaField = r.sizeDeltaField;
                pivotField = r.pivotField;
            }
        }

        /// <summary>A Canvas at the root covers the whole screen whatever its own values, as Unity drives a root canvas.</summary>
        private bool IsRootCanvas() => parentTransform is null && go?.GetComponent<Canvas>() is not null;

        /// <summary>The parent's rect (relative to the parent's pivot); an empty rect at the origin for no parent or a plain Transform.</summary>
        private Rect ParentRect() => parentTransform is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        private Vector2 AnchorReference()
        {
            Rect p = ParentRect();
            return new Vector2(
                p.x + p.width * (anchorMinField.x + (anchorMaxField.x - anchorMinField.x) * pivotField.x),
                p.y + p.height * (anchorMinField.y + (anchorMaxField.y - anchorMinField.y) * pivotField.y));
        }

        private static Vector2 Mul2(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
    }
}
