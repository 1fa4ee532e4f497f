/*
 * Runs the end-of-round attack sequence. FireAttackEffectsWithHits starts one coroutine that steps
 * through every player hit, then every enemy hit, and calls onComplete only after both lists are
 * done. For each hit, FireHits calls the fire callback, waits flightDuration, passes the damage to
 * the hit callback and spawns a kakimoji at the target's hit point. The callers' callbacks apply
 * the damage and remove the marks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ラウンド終了時の攻撃演出。
/// 残った攻撃マークを1つずつ撃ち出し、相手に届いた瞬間にダメージと書き文字を出す。
/// プレイヤーの攻撃をすべて撃ち終えてから敵の攻撃を撃つ。
/// </summary>
public class AttackEffectController : MonoBehaviour
{
    [Header("書き文字")]
    [SerializeField] private GameObject kakimojiPrefab;
    [SerializeField] private Transform playerHitPoint;   // 敵の攻撃が当たる位置
    [SerializeField] private Transform enemyHitPoint;    // プレイヤーの攻撃が当たる位置

    [Header("タイミング")]
    [SerializeField] private float flightDuration = 0.2f;

    /// <summary>
    /// 攻撃ヒットを順に撃ち出す。すべて着弾したらonCompleteを呼ぶ（両方空なら即座に呼ぶ）。
    /// </summary>
    public void FireAttackEffectsWithHits(
        List<PunchAttackHit> playerHits,
        List<PunchAttackHit> enemyHits,
        System.Action onComplete,
        System.Action onPlayerFire,
        System.Action onEnemyFire,
        System.Action<int> onEnemyHit,
        System.Action<int> onPlayerHit)
    {
        // Returns at once and the callbacks arrive over later frames, so callers should act on
        // onComplete.
        StartCoroutine(Fire());

        IEnumerator Fire()
        {
            yield return FireHits(playerHits, onPlayerFire, onEnemyHit, enemyHitPoint);
            yield return FireHits(enemyHits, onEnemyFire, onPlayerHit, playerHitPoint);
            onComplete?.Invoke();
        }
    }

    private IEnumerator FireHits(List<PunchAttackHit> hits, System.Action onFire, System.Action<int> onHit, Transform hitPoint)
    {
        if (hits == null) yield break;

        foreach (var hit in hits)
        {
            // 撃ち出し（ラインからマークを1つ外す）→ 飛んで着弾
            onFire?.Invoke();
            yield return new WaitForSeconds(flightDuration);
            onHit?.Invoke(hit.damage);
            // Damage above 1 picks the large kakimoji, so damage 2 gives the large one and damage
            // 1 the small one.
            ShowKakimoji(hitPoint, hit.damage > 1);
        }
    }

    private void ShowKakimoji(Transform hitPoint, bool isLargeAttack)
    {
        // A missing prefab or hit point skips only the visual, because the damage callback has
        // already run.
        if (kakimojiPrefab == null || hitPoint == null) return;

        GameObject go = Instantiate(kakimojiPrefab, hitPoint);
        var kakimoji = go.GetComponent<KakimojiEffect>();
        if (kakimoji != null) kakimoji.ShowRandomAndDestroy(isLargeAttack);
    }
}
