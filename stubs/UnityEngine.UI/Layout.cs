// Stand-in for Unity's UnityEngine.UI auto layout: HorizontalLayoutGroup (children in a row, left to
// right, or right to left with reverseArrangement) and LayoutRebuilder.ForceRebuildLayoutImmediate.
// Children keep their own sizes (no child size control or expansion) and their vertical positions.
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public bool reverseArrangement;

        /// <summary>Places the active RectTransform children side by side from the left edge, each its width plus spacing after the previous one.</summary>
        internal void SetLayout()
        {
            var parent = transform as RectTransform;
            if (parent == null) return;
            var children = new System.Collections.Generic.List<RectTransform>();
            for (int i = 0; i < parent.childCount; i++)
                if (parent.GetChild(i) is RectTransform child && child.gameObject.activeInHierarchy)
                    children.Add(child);
            if (reverseArrangement) children.Reverse();

            float left = parent.rect.xMin;
            foreach (RectTransform child in children)
            {
                float width = child.rect.width;
                Vector3 local = child.localPosition;
                child.localPosition = new Vector3(left + width * child.pivot.x, local.y, local.z);
                left += width + spacing;
            }
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Lays out at once the HorizontalLayoutGroup on layoutRoot, if it has an active and enabled one.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            HorizontalLayoutGroup group = layoutRoot.GetComponent<HorizontalLayoutGroup>();
            if (group != null && group.enabled && group.gameObject.activeInHierarchy) group.SetLayout();
        }
    }
}
