// Stand-in for Unity's UnityEngine.Canvas, RenderMode, Camera and RectTransformUtility. Every canvas
// acts as a screen-space-overlay canvas: world space is screen pixels, so no camera is needed. A canvas
// at the root covers the whole screen (see RectTransform).
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour { }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
    }

    public static class RectTransformUtility
    {
        /// <summary>Whether the screen point lies in the rect's screen area (the camera is not used: world = screen).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            rect != null && rect.ScreenRect().Contains(screenPoint);

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => worldPoint;
    }
}
