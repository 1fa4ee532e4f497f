// Stand-in for Unity's UnityEngine.EventSystems pointer interfaces. There is no EventSystem object:
// the player loop (Host.cs) sends enter and exit to the components whose RectTransform gains or loses
// the mouse.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class PointerEventData
    {
        /// <summary>The mouse position in screen pixels.</summary>
        public Vector2 position { get; set; }
        /// <summary>The object the event is about.</summary>
        public GameObject pointerEnter { get; set; }
    }
}
