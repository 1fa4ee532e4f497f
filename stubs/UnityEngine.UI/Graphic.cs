// Stand-in for Unity's UnityEngine.UI.Graphic: the base of everything drawn on a canvas, with a tint
// colour. Nothing is drawn; Describe gives the text screen what the graphic would show.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        internal override string Describe() => Describe(GetType().Name);

        /// <summary>The given description plus the colour when it is not white and "disabled" when the component is off.</summary>
        private protected string Describe(string what)
        {
            if (color != Color.white) what += " " + color;
            if (!enabled) what += " disabled";
            return what;
        }
    }
}
