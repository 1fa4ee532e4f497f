/*
 * Drives the time-limit display. SetParam sends one elapsed fraction to both the line gauge and
 * the circle gauge, SetTime shows the remaining seconds, and the Play methods switch the Animator
 * between the "TimeUp" and "Default" states.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// 制限時間ゲージと残り秒数、TIME UP演出を制御する
/// </summary>
public class TimeGuageController : MonoBehaviour
{
    [Header("ゲージ")]
    [SerializeField] private TimeLineControl timeLine;
    [SerializeField] private CircleGuage circleGuage;

    [Header("残り時間テキスト")]
    [SerializeField] private TextMeshProUGUI timeText;

    [Header("TIME UP演出")]
    [SerializeField] private Animator animator;

    /// <summary>
    /// 経過割合（0～1）をゲージに反映
    /// </summary>
    public void SetParam(float param)
    {
        if (timeLine != null) timeLine.SetFillAmount(param);
        if (circleGuage != null) circleGuage.SetParam(param);
    }

    /// <summary>
    /// 残り時間を秒単位で表示（0未満にはしない）
    /// </summary>
    public void SetTime(float remainTime)
    {
        // Rounded up, so 2.3 shows 3, 0.2 still shows 1, and -1.5 shows 0.
        if (timeText != null) timeText.text = Mathf.Max(0, Mathf.CeilToInt(remainTime)).ToString();
    }

    public void PlayTimeUp()
    {
        if (animator != null) animator.Play("TimeUp");
    }

    public void PlayTimeUpDefault()
    {
        if (animator != null) animator.Play("Default");
    }
}
