// Stand-in for Unity's UnityEngine.UI.Button: onClick is invoked by the player loop (Host) when mouse
// button 0 is pressed over the button's RectTransform while it is active, enabled and interactable.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        internal override string Describe()
        {
            string what = "Button";
            if (!interactable) what += " not interactable";
            if (!enabled) what += " disabled";
            return what;
        }
    }
}
