/*
 * Replaces a UI element with falling, spinning, fading pieces of its own on-screen image. Shatter
 * starts a coroutine that captures the screen at end of frame and crops the element's screen
 * rectangle. It then hides the element and builds a gridX by gridY set of Image fragments under a
 * full-stretch container on the element's Canvas. Each frame moves the fragments under gravity and
 * fades them. After shatterDuration, the sprites, container and cropped texture are destroyed and
 * onComplete runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIShatterEffect : MonoBehaviour
{
    [Header("破片設定")]
    [SerializeField] private int gridX = 6;
    [SerializeField] private int gridY = 4;

    [Header("アニメーション設定")]
    [SerializeField] private float shatterDuration = 1.2f;
    [SerializeField] private float gravity = 900f;
    [SerializeField] private float explosionForce = 350f;
    [SerializeField] private float rotationSpeed = 400f;
    [SerializeField] private float fadeStartRatio = 0.4f;

    [Header("SE設定")]
    [SerializeField] private string shatterSEName;

    [Header("対象")]
    [SerializeField] private RectTransform targetRect;

    /// <summary>
    /// Per-piece simulation state, held by value in an array, so the update loop copies each entry
    /// out, changes it and writes it back.
    /// </summary>
    private struct Fragment
    {
        public RectTransform rect;
        public Image image;
        public Vector2 velocity;
        public float angularVelocity;
    }

    public void Shatter(Action onComplete = null)
    {
        // Without a target nothing is animated, but onComplete still fires so the caller's
        // continuation runs.
        if (targetRect == null)
        {
            Debug.LogWarning("[UIShatterEffect] targetRectが設定されていません");
            onComplete?.Invoke();
            return;
        }

        StartCoroutine(ShatterCoroutine(onComplete));
    }

    private IEnumerator ShatterCoroutine(Action onComplete)
    {
        // 1. フレーム終わりまで待って画面キャプチャ
        yield return new WaitForEndOfFrame();
        // Capturing after WaitForEndOfFrame means the frame, including this element, has finished
        // rendering into the image.
        Texture2D screenShot = ScreenCapture.CaptureScreenshotAsTexture();

        // 2. ターゲット領域のスクリーン座標を算出
        Vector3[] worldCorners = new Vector3[4];
        targetRect.GetWorldCorners(worldCorners);

        Canvas canvas = targetRect.GetComponentInParent<Canvas>();
        // Overlay canvases map world to screen without a camera, so null is passed; other modes
        // use the canvas's worldCamera.
        Camera cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

        Vector2 sp0 = RectTransformUtility.WorldToScreenPoint(cam, worldCorners[0]); // 左下
        Vector2 sp2 = RectTransformUtility.WorldToScreenPoint(cam, worldCorners[2]); // 右上

        // The crop origin is kept inside the screenshot, and width and height are at least 1 and
        // never run past its right or top edge; for example, origin x 1900 on a 1920-wide capture
        // caps the width at 20.
        int cropX = Mathf.Clamp(Mathf.RoundToInt(sp0.x), 0, screenShot.width - 1);
        int cropY = Mathf.Clamp(Mathf.RoundToInt(sp0.y), 0, screenShot.height - 1);
        int cropW = Mathf.Clamp(Mathf.RoundToInt(sp2.x - sp0.x), 1, screenShot.width - cropX);
        int cropH = Mathf.Clamp(Mathf.RoundToInt(sp2.y - sp0.y), 1, screenShot.height - cropY);

        Texture2D cropped = new Texture2D(cropW, cropH, TextureFormat.RGBA32, false);
        cropped.SetPixels(screenShot.GetPixels(cropX, cropY, cropW, cropH));
        cropped.Apply();
        Destroy(screenShot);

        // 3. 対象UIを非表示
        targetRect.gameObject.SetActive(false);

        // 4. SE再生
        if (!string.IsNullOrEmpty(shatterSEName) && SfxPlayControll.Instance != null)
        {
            SfxPlayControll.Instance.Play(shatterSEName);
        }

        // 5. 破片コンテナ作成
        GameObject container = new GameObject("ShatterFragments");
        RectTransform containerRT = container.AddComponent<RectTransform>();
        containerRT.SetParent(canvas.transform, false);
        containerRT.anchorMin = Vector2.zero;
        containerRT.anchorMax = Vector2.one;
        containerRT.offsetMin = Vector2.zero;
        containerRT.offsetMax = Vector2.zero;

        // 6. ターゲットのサイズ情報
        Vector2 targetSize = targetRect.rect.size;
        float fragW = targetSize.x / gridX;
        float fragH = targetSize.y / gridY;
        int cropStepX = cropW / gridX;
        int cropStepY = cropH / gridY;

        // ターゲット中心（破片の飛散基準点）
        Vector2 targetCenter = targetRect.position;

        // 7. 破片生成
        Fragment[] fragments = new Fragment[gridX * gridY];

        for (int j = 0; j < gridY; j++)
        {
            for (int i = 0; i < gridX; i++)
            {
                int idx = j * gridX + i;

                GameObject fragGO = new GameObject($"Frag_{i}_{j}");
                RectTransform fragRT = fragGO.AddComponent<RectTransform>();
                Image fragImg = fragGO.AddComponent<Image>();

                fragRT.SetParent(containerRT, false);
                fragRT.sizeDelta = new Vector2(fragW, fragH);

                // ターゲット内のローカル位置を計算
                float localX = worldCorners[0].x + (worldCorners[2].x - worldCorners[0].x) * (i + 0.5f) / gridX;
                float localY = worldCorners[0].y + (worldCorners[2].y - worldCorners[0].y) * (j + 0.5f) / gridY;
                fragRT.position = new Vector3(localX, localY, 0);

                // テクスチャの該当領域
                int srcX = cropStepX * i;
                int srcY = cropStepY * j;
                int srcW = Mathf.Min(cropStepX, cropW - srcX);
                int srcH = Mathf.Min(cropStepY, cropH - srcY);

                Sprite sprite = Sprite.Create(cropped,
                    new Rect(srcX, srcY, srcW, srcH),
                    new Vector2(0.5f, 0.5f));
                fragImg.sprite = sprite;

                // 飛散方向はターゲット中心 + ランダム
                Vector2 dir = (new Vector2(localX, localY) - targetCenter).normalized;
                float speed = explosionForce * UnityEngine.Random.Range(0.7f, 1.3f);
                Vector2 vel = dir * speed + new Vector2(
                    UnityEngine.Random.Range(-150f, 150f),
                    UnityEngine.Random.Range(100f, 350f)
                );
                float rotVel = rotationSpeed * UnityEngine.Random.Range(0.7f, 1.3f);

                fragments[idx] = new Fragment
                {
                    rect = fragRT,
                    image = fragImg,
                    velocity = vel,
                    angularVelocity = UnityEngine.Random.Range(-rotVel, rotVel)
                };
            }
        }

        // 8. アニメーションループ
        float elapsed = 0f;
        // Alpha stays 1 until fadeStartRatio of the duration, then falls linearly to 0; for
        // example, duration 1.2 and ratio 0.4 start the fade at 0.48 s and give alpha 0.5 at 0.84
        // s.
        float fadeStartTime = shatterDuration * fadeStartRatio;

        while (elapsed < shatterDuration)
        {
            float dt = Time.deltaTime;
            elapsed += dt;

            float alpha = 1f;
            if (elapsed > fadeStartTime)
            {
                alpha = 1f - (elapsed - fadeStartTime) / (shatterDuration - fadeStartTime);
                alpha = Mathf.Max(0f, alpha);
            }

            for (int i = 0; i < fragments.Length; i++)
            {
                Fragment f = fragments[i];
                f.velocity.y -= gravity * dt;
                f.rect.position += (Vector3)(f.velocity * dt);
                f.rect.Rotate(0, 0, f.angularVelocity * dt);

                Color c = f.image.color;
                c.a = alpha;
                f.image.color = c;

                fragments[i] = f;
            }

            yield return null;
        }

        // 9. クリーンアップ
        foreach (Fragment f in fragments) Destroy(f.image.sprite);
        Destroy(container);
        Destroy(cropped);
        onComplete?.Invoke();
    }
}
