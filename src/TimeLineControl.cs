/*
 * Splits one overall fill fraction across three Image gauges in the order down, side, up, so each
 * gauge fills completely before the next one begins. SetFillAmount at runtime and OnValidate in
 * the editor both go through ApplyFill, which normalizes the ratios and gives each gauge its share
 * of what is left.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimeLineControl : MonoBehaviour
{
    [Header("ゲージImage")]
    [SerializeField] private Image down;
    [SerializeField] private Image side;
    [SerializeField] private Image up;

    [Header("全体の塗りつぶし割合")]
    [SerializeField, Range(0f, 1f)] private float fillAmount = 0f;

    [Header("各ゲージの割合（合計1.0）")]
    [SerializeField] private float downRatio = 0.2f;
    [SerializeField] private float sideRatio = 0.6f;
    [SerializeField] private float upRatio = 0.2f;

    public void SetFillAmount(float value)
    {
        fillAmount = Mathf.Clamp01(value);
        ApplyFill();
    }

    private void OnValidate()
    {
        ApplyFill();
    }

    private void ApplyFill()
    {
        float total = downRatio + sideRatio + upRatio;
        if (total <= 0f) return;

        // 比率を正規化
        float downNorm = downRatio / total;
        float sideNorm = sideRatio / total;

        // Example with ratios 0.2/0.6/0.2 and fill 0.5: down gets 0.5/0.2, clamped to 1, leaving
        // 0.3; side gets 0.3/0.6 = 0.5, leaving 0; up gets 0.
        float remaining = fillAmount;

        // Down
        if (down != null)
        {
            float v = Mathf.Clamp01(remaining / downNorm);
            down.fillAmount = v;
            remaining = Mathf.Max(0f, remaining - downNorm);
        }

        // Side
        if (side != null)
        {
            float v = Mathf.Clamp01(remaining / sideNorm);
            side.fillAmount = v;
            remaining = Mathf.Max(0f, remaining - sideNorm);
        }

        // Up
        if (up != null)
        {
            float upNorm = 1f - downNorm - sideNorm;
            float v = upNorm > 0f ? Mathf.Clamp01(remaining / upNorm) : 0f;
            up.fillAmount = v;
        }
    }
}
