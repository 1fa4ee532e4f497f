/*
 * Polls the mouse every frame and shows the frame objects while the pointer is over this
 * RectTransform. It hides them when the pointer leaves. It only touches the objects when the hover
 * state changes.
 */
using UnityEngine;

/// <summary>
/// RectTransform上にマウスが載ったかを検出し、
/// 指定したフレームオブジェクト（テキスト/アウトライン）の表示切替を行う
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class HoverFrameDetector : MonoBehaviour
{
    /// <summary>
    /// Defaults to two slots; null entries are skipped.
    /// </summary>
    [SerializeField]
    private GameObject[] _frameObjects = new GameObject[2];

    private RectTransform _rectTransform;
    private Canvas _canvas;
    private bool _isHovering;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        // The nearest parent Canvas is cached once. Without a Canvas, hover is never detected and
        // the frames stay hidden.
        _canvas = GetComponentInParent<Canvas>();

        // 初期状態で非表示
        SetFramesActive(false);
    }

    private void Update()
    {
        // This uses Input.mousePosition directly rather than UI event callbacks.
        bool currentlyHovering = IsMouseInsideRect();

        // 状態が変わったときだけ切り替え
        if (currentlyHovering != _isHovering)
        {
            // Switching only on a change leaves other scripts free to toggle the frames while the
            // hover state holds.
            _isHovering = currentlyHovering;
            SetFramesActive(_isHovering);
        }
    }

    /// <summary>
    /// マウスがRectTransform上にあるか判定
    /// </summary>
    private bool IsMouseInsideRect()
    {
        if (_canvas == null)
        {
            return false;
        }

        // ScreenSpace-Overlayの場合はnull、それ以外はCanvasのカメラを使用
        Camera cam = null;
        // For Screen Space Overlay, RectangleContainsScreenPoint expects a null camera; other
        // modes use the Canvas camera.
        if (_canvas.renderMode != RenderMode.ScreenSpaceOverlay)
        {
            cam = _canvas.worldCamera;
        }

        return RectTransformUtility.RectangleContainsScreenPoint(
            _rectTransform,
            Input.mousePosition,
            cam
        );
    }

    /// <summary>
    /// フレームオブジェクトの表示/非表示を設定
    /// </summary>
    private void SetFramesActive(bool active)
    {
        for (int i = 0; i < _frameObjects.Length; i++)
        {
            if (_frameObjects[i] != null)
            {
                _frameObjects[i].SetActive(active);
            }
        }
    }
}
