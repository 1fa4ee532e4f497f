/*
 * Animates an HP fill toward a target. Damage and SetParam move only the target, and Update steps
 * the shown value toward it by changeRate per second. GetParam returns the target, so a hit during
 * the animation subtracts from the value after the last hit, not from what is shown.
 */
using Naninovel;
using UnityEngine;

public class HpGuage : MonoBehaviour
{
    [Header("UI要素")]
    [SerializeField] private UnityEngine.UI.Image guage;


    [Header("アニメーション設定")]
    private float nowParam;
    private float targetParam;
    private float changeRate = 1f;


    private void Start()
    {
        // The shown value starts at 0 and the target at 1, so at one unit per second the bar fills
        // from empty over about a second.
        SetParam(1);
    }
    void Update()
    {
        if (nowParam != targetParam)
        {
            float changeAmount = changeRate * Time.deltaTime;
            // Snaps to the target when it is within one frame's step, so the bar stops exactly on
            // the target instead of overshooting it.
            if (Mathf.Abs(targetParam - nowParam) < changeAmount)
            {
                nowParam = targetParam;
            }
            else if (nowParam < targetParam)
            {
                nowParam += changeAmount;
            }
            else
            {
                nowParam -= changeAmount;
            }
            SetFill(nowParam);
        }
    }

    public void Damage(float point)
    {
        // Damage is clamped at zero: a target of 0.3 hit for 0.5 ends at 0, not −0.2.
        float remainingParam = targetParam - point;
        if (remainingParam < 0)
        {
            remainingParam = 0;
        }
        SetParam(remainingParam);
    }
    public void SetParam(float param)
    {
        targetParam = param;
    }

    private void SetFill(float fillNum)
    {
        guage.fillAmount = fillNum;
    }
    public float GetParam()
    {
        return targetParam;
    }
}
