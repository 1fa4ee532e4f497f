/*
 * Forwards background and crowd changes to two ImageChange components, and each call does nothing
 * when its reference is unassigned. Hiding the crowd deactivates its GameObject, while SetGunsyuu
 * only swaps the sprite and leaves visibility as it is.
 */
using UnityEngine;

/// <summary>
/// バトル背景と群衆の表示を切り替える
/// </summary>
public class BattleBGSet : MonoBehaviour
{
    [Header("背景")]
    [SerializeField] private ImageChange bg;

    [Header("群衆")]
    [SerializeField] private ImageChange gunsyuu;

    /// <summary>
    /// 背景を名前で切り替える
    /// </summary>
    public void SetBG(string bgName)
    {
        if (bg != null) bg.SetSprite(bgName);
    }

    /// <summary>
    /// 群衆の表示/非表示
    /// </summary>
    public void SetGunsyuuVisible(bool visible)
    {
        if (gunsyuu != null) gunsyuu.gameObject.SetActive(visible);
    }

    /// <summary>
    /// 群衆の画像をグループ名で切り替える
    /// </summary>
    public void SetGunsyuu(string groupName)
    {
        if (gunsyuu != null) gunsyuu.SetSprite(groupName);
    }
}
