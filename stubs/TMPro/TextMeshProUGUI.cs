// Stand-in for TextMeshPro's TMPro.TextMeshProUGUI: a UI text graphic; the text screen shows its text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        [SerializeField] private string m_text = "";

        public string text
        {
            get => m_text;
            set => m_text = value;
        }

        internal override string Describe() =>
            Describe("Text \"" + (m_text ?? "").Replace("\r", "").Replace("\n", "\\n") + "\"");
    }
}
