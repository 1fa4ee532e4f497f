// Stand-in for Unity's UnityEngine.UI.Image: shows a sprite, optionally filled only in part (fillAmount).
using System.Globalization;

namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite;
        [SerializeField] private float m_FillAmount = 1f;

        /// <summary>How much of the image is shown, clamped to 0..1 as in Unity.</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        /// <summary>Sizes the RectTransform to the sprite's pixel size (anchors collapsed to anchorMin, as Unity does).</summary>
        public void SetNativeSize()
        {
            if (sprite == null || !(transform is RectTransform rectTransform)) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = sprite.rect.size;
        }

        internal override string Describe()
        {
            string what = sprite != null ? $"Image \"{sprite.name}\"" : "Image (no sprite)";
            if (fillAmount != 1f) what += " fill " + fillAmount.ToString("0.###", CultureInfo.InvariantCulture);
            return Describe(what);
        }
    }
}
