/*
 * Briefly shows a hit-effect sprite on an Image, chosen at random or by index, then scales and
 * tints it by attack size. Awake hides the image and records the starting scale, and every style
 * multiplies that scale. While the sprite is shown, Update adds up elapsed time and hides it once
 * displayDuration passes. Each show resets that timer, so a new hit extends the display. The
 * AndDestroy variants also schedule the whole object's destruction after the same duration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 攻撃ヒット時に書き文字画像をランダムで表示する。
/// 「パチンッ」「バシッ」「ボコッ」などのコミカルな演出用。
/// </summary>
public class KakimojiEffect : MonoBehaviour
{
    [Header("書き文字画像リスト")]
    [SerializeField] private List<Sprite> kakimojiSprites = new List<Sprite>();

    [Header("表示設定")]
    [SerializeField] private Image targetImage;
    [SerializeField] private float displayDuration = 0.5f;

    [Header("攻撃サイズ別表示")]
    [SerializeField] private float smallAttackScaleMultiplier = 1.0f;
    [SerializeField] private Color smallAttackColor = Color.white;
    [SerializeField] private float largeAttackScaleMultiplier = 1.45f;
    [SerializeField] private Color largeAttackColor = Color.red;

    private float timer;
    private bool isDisplaying;
    private Vector3 baseScale;

    private void Awake()
    {
        // Falls back to an Image on the same GameObject when none is assigned in the Inspector.
        if (targetImage == null) targetImage = GetComponent<Image>();
        if (targetImage != null) targetImage.enabled = false;
        // Captured once, before any style is applied, so that ApplyAttackStyle always scales from
        // this original size.
        baseScale = transform.localScale;
    }

    private void Update()
    {
        if (isDisplaying)
        {
            timer += Time.deltaTime;
            // With a duration of 0.5 s and a second show at 0.4 s, the timer restarts and the
            // sprite stays visible until 0.9 s.
            if (timer >= displayDuration)
            {
                Hide();
            }
        }
    }

    /// <summary>
    /// 書き文字画像からランダムに1つ表示する
    /// </summary>
    public void ShowRandom() => ShowRandom(false);

    public void ShowRandom(bool isLargeAttack)
    {
        // Returns before touching visibility or the timer, so any sprite already shown keeps its
        // remaining time.
        if (kakimojiSprites == null || kakimojiSprites.Count == 0)
        {
            Debug.LogWarning("[KakimojiEffect] 書き文字スプライトが設定されていません");
            return;
        }

        if (targetImage == null)
        {
            Debug.LogWarning("[KakimojiEffect] 表示用Imageが設定されていません");
            return;
        }

        // The int overload of Random.Range excludes the upper bound, so the index falls in 0 to
        // Count−1.
        int randomIndex = Random.Range(0, kakimojiSprites.Count);
        targetImage.sprite = kakimojiSprites[randomIndex];
        // SetNativeSize sets the rect's size from the sprite, and the attack style then scales the
        // transform on top of that.
        targetImage.SetNativeSize();
        ApplyAttackStyle(isLargeAttack);

        targetImage.enabled = true;
        isDisplaying = true;
        timer = 0f;
    }

    /// <summary>
    /// 特定のインデックスの書き文字を表示する
    /// </summary>
    public void ShowAtIndex(int index) => ShowAtIndex(index, false);

    public void ShowAtIndex(int index, bool isLargeAttack)
    {
        if (kakimojiSprites == null || kakimojiSprites.Count == 0) return;

        // An out-of-range index is clamped instead of rejected: with 3 sprites, index 7 shows
        // sprite 2 and −1 shows sprite 0.
        index = Mathf.Clamp(index, 0, kakimojiSprites.Count - 1);

        if (targetImage != null)
        {
            targetImage.sprite = kakimojiSprites[index];
            targetImage.SetNativeSize();
            ApplyAttackStyle(isLargeAttack);
            targetImage.enabled = true;
        }

        // Unlike ShowRandom, the timer starts even when there is no Image, so Hide still runs
        // after the duration.
        isDisplaying = true;
        timer = 0f;
    }

    /// <summary>
    /// 非表示にする
    /// </summary>
    public void Hide()
    {
        isDisplaying = false;
        if (targetImage != null)
        {
            targetImage.enabled = false;
        }
    }

    /// <summary>
    /// エフェクトオブジェクト自体を破棄（表示時間経過後に呼び出し用）
    /// </summary>
    public void DestroySelf()
    {
        // Removes the whole GameObject, not just the image, so nothing on this object can be shown
        // again.
        Destroy(gameObject);
    }

    /// <summary>
    /// ランダム表示後、表示時間経過で自動的に破棄する
    /// </summary>
    public void ShowRandomAndDestroy() => ShowRandomAndDestroy(false);

    public void ShowRandomAndDestroy(bool isLargeAttack)
    {
        ShowRandom(isLargeAttack);
        // The destruction is scheduled whatever ShowRandom did, so the object is removed after
        // displayDuration even if no sprite could be shown.
        Destroy(gameObject, displayDuration);
    }

    private void ApplyAttackStyle(bool isLargeAttack)
    {
        float scaleMultiplier = isLargeAttack ? largeAttackScaleMultiplier : smallAttackScaleMultiplier;
        Color attackColor     = isLargeAttack ? largeAttackColor        : smallAttackColor;

        // Multiplies the scale the object woke with, so repeated shows do not compound: two large
        // shows both give 1.45.
        transform.localScale = new Vector3(
            baseScale.x * scaleMultiplier,
            baseScale.y * scaleMultiplier,
            baseScale.z
        );

        if (targetImage != null)
        {
            // The tint replaces the Image's color on every show, so a large hit's red does not
            // carry over to the next small hit.
            targetImage.color = attackColor;
        }
    }
}
