/*
 * Coordinates four mark lines, player and enemy attack and defense, and the effects shown when
 * marks disappear. UpdateMarks pushes new target values into the lines. StartAnnihilation then
 * waits for their grow animations, cancels player attack against enemy defense and then enemy
 * attack against player defense, and finally turns whatever attack remains on each side into hit
 * lists for the callback. Each cancellation step spawns effects at the removed marks' positions,
 * plays a sound and pauses for annihilationInterval. The RemoveXAttackMark methods fire single
 * attack marks one at a time. A line left unassigned is skipped everywhere.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// パンチマーク全体のコーディネートクラス。
/// 4本のラインの生成・撃ち出し・消滅エフェクトの発生を担当。
/// 消滅ロジック自体は PunchMarkLine が所有するため、ここではライン組み合わせと
/// エフェクト生成のみを扱う。
/// </summary>
public class PunchMarkController : MonoBehaviour
{
    [Header("プレイヤーのマーク")]
    [SerializeField] private PunchMarkLine playerAttackLine;
    [SerializeField] private PunchMarkLine playerDefenseLine;

    [Header("敵のマーク")]
    [SerializeField] private PunchMarkLine enemyAttackLine;
    [SerializeField] private PunchMarkLine enemyDefenseLine;

    [Header("消滅エフェクト")]
    [SerializeField] private GameObject punchMarkAtkEffectPrefab;
    [SerializeField] private GameObject punchMarkDefEffectPrefab;
    [SerializeField] private GameObject punchMarkAttackShootEffectPrefab;
    [SerializeField] private Transform punchMarkEffectParent;

    [Header("設定")]
    [SerializeField] private float annihilationInterval = 0.2f;

    /// <summary>
    /// Lifetime of every spawned effect object, in seconds.
    /// </summary>
    private const float EFFECT_DESTROY_DELAY = 0.5f;
    /// <summary>
    /// Starting at -1 means the first UpdateMarks call logs unless all four values are -1.
    /// </summary>
    private int lastLoggedPlayerAttack = -1;
    private int lastLoggedPlayerDefense = -1;
    private int lastLoggedEnemyAttack = -1;
    private int lastLoggedEnemyDefense = -1;

    /// <summary>
    /// 4本のラインを初期化する。
    /// </summary>
    public void Initialize()
    {
        // Directions are set before the lines initialize, so the lines start out with the correct
        // growth side.
        ConfigureLineDirections();
        playerAttackLine?.Initialize();
        playerDefenseLine?.Initialize();
        enemyAttackLine?.Initialize();
        enemyDefenseLine?.Initialize();
    }

    /// <summary>
    /// 両者の攻撃値・ガード値を更新し、マーク生成アニメを開始する。
    /// player=右→左、enemy=左→右 に成長する。
    /// </summary>
    public void UpdateMarks(int playerAttack, int playerDefense, int enemyAttack, int enemyDefense)
    {
        // Reapplied on every update, so a line's direction cannot stay changed between rounds.
        ConfigureLineDirections();

        // 値の変化箇所だけ VALUE_FLOW を記録する。
        if (BattleDebugLogController.IsValueFlowLogEnabled)
        {
            // Only the log is gated on a change; the lines below receive the values every time.
            if (playerAttack != lastLoggedPlayerAttack ||
                playerDefense != lastLoggedPlayerDefense ||
                enemyAttack != lastLoggedEnemyAttack ||
                enemyDefense != lastLoggedEnemyDefense)
            {
                BattleDebugLogController.LogValueFlow(
                    $"PunchMarkController.UpdateMarks values player={playerAttack}/{playerDefense}, " +
                    $"enemy={enemyAttack}/{enemyDefense}");

                lastLoggedPlayerAttack = playerAttack;
                lastLoggedPlayerDefense = playerDefense;
                lastLoggedEnemyAttack = enemyAttack;
                lastLoggedEnemyDefense = enemyDefense;
            }
        }

        playerAttackLine?.SetTargetValue(playerAttack);
        playerDefenseLine?.SetTargetValue(playerDefense);
        enemyAttackLine?.SetTargetValue(enemyAttack);
        enemyDefenseLine?.SetTargetValue(enemyDefense);
    }

    /// <summary>
    /// すべてのラインのマーク生成アニメーション完了を待つ。
    /// PunchUpを開始する前に呼ぶ。
    /// </summary>
    public IEnumerator WaitForAllLineAnimations()
    {
        // Each existing line's wait runs as a nested coroutine, one after another; a missing line
        // costs one frame.
        yield return playerAttackLine != null ? playerAttackLine.WaitForAnimations() : null;
        yield return playerDefenseLine != null ? playerDefenseLine.WaitForAnimations() : null;
        yield return enemyAttackLine != null ? enemyAttackLine.WaitForAnimations() : null;
        yield return enemyDefenseLine != null ? enemyDefenseLine.WaitForAnimations() : null;
    }

    /// <summary>
    /// 消滅処理を開始する。全ライン消滅完了後にコールバックを呼ぶ。
    /// </summary>
    public void StartAnnihilation(System.Action<List<PunchAttackHit>, List<PunchAttackHit>> onComplete)
    {
        StartCoroutine(AnnihilationCoroutine(onComplete));
    }

    /// <summary>
    /// 旧API。残った攻撃ヒットのダメージ合計だけを返します。
    /// 新しい呼び出し元は List 版を使ってください。
    /// </summary>
    public void StartAnnihilation(System.Action<int, int> onComplete)
    {
        // Wraps the list callback and sums each side's hit damage. For example, player hits of 2
        // and 3 and no enemy hits report (5, 0).
        StartCoroutine(AnnihilationCoroutine((playerHits, enemyHits) =>
        {
            onComplete?.Invoke(SumDamage(playerHits), SumDamage(enemyHits));
        }));
    }

    /// <summary>
    /// 消滅処理のコルーチン本体。
    /// プレイヤー攻撃×敵防御、敵攻撃×プレイヤー防御 の順に消滅させ、
    /// 最後にPL/ENそれぞれの残存ATKラインを攻撃ヒットに変換する。
    /// </summary>
    private IEnumerator AnnihilationCoroutine(System.Action<List<PunchAttackHit>, List<PunchAttackHit>> onComplete)
    {
        // Cancellation reads CurrentValue and the mark counts, so it must wait until the grow
        // animations have settled.
        yield return WaitForAllLineAnimations();

        yield return AnnihilatePair(playerAttackLine, enemyDefenseLine);
        // The order matters for the effects and pauses only; the two pairs share no line.
        yield return AnnihilatePair(enemyAttackLine, playerDefenseLine);

        // Whatever attack survives cancellation is converted; a missing line yields an empty list
        // rather than null.
        var playerHits = playerAttackLine != null
            ? playerAttackLine.CreateAttackHitsSmallFirst()
            : new List<PunchAttackHit>();
        var enemyHits = enemyAttackLine != null
            ? enemyAttackLine.CreateAttackHitsSmallFirst()
            : new List<PunchAttackHit>();

        onComplete?.Invoke(playerHits, enemyHits);
    }

    /// <summary>
    /// 攻撃ラインと防御ラインを消滅させる。値の小さい側の小マーク数だけ
    /// 両ラインから小マークを消し、相手側で足りない分は大マークを崩して補う。
    /// その後、両ラインの大マークを少ない方の個数だけ消す。
    /// </summary>
    private IEnumerator AnnihilatePair(PunchMarkLine attackLine, PunchMarkLine defenseLine)
    {
        // A zero or negative value on either side skips the pair, leaving the other line
        // untouched.
        if (attackLine == null || defenseLine == null) yield break;
        if (attackLine.CurrentValue <= 0 || defenseLine.CurrentValue <= 0) yield break;

        // On a tie the attack line counts as the smaller one.
        PunchMarkLine smallerLine = attackLine.CurrentValue <= defenseLine.CurrentValue
            ? attackLine
            : defenseLine;
        PunchMarkLine largerLine = smallerLine == attackLine ? defenseLine : attackLine;
        bool smallerIsAttack = smallerLine == attackLine;

        // Every small mark of the smaller line cancels, and the larger line must pay the same
        // number of small units.
        int simultaneousSmallCount = smallerLine.SmallCount;
        if (simultaneousSmallCount > 0)
        {
            var smallerResults = new List<PunchMarkRemoveResult>();
            var largerResults = new List<PunchMarkRemoveResult>();

            // 同じ小マーク値を正しく比較するため、食べられる数を事前に確定してから削る。
            smallerLine.RemoveSmallMarks(simultaneousSmallCount, smallerResults);
            // Yielded because the larger line may have to break large marks, which is animated.
            yield return ConsumeSmallValue(largerLine, simultaneousSmallCount, largerResults);

            // Effect prefabs follow the line's role, not its size, so attack marks always use the
            // attack effect.
            SpawnEffects(smallerIsAttack ? punchMarkAtkEffectPrefab : punchMarkDefEffectPrefab,
                         smallerResults);
            SpawnEffects(smallerIsAttack ? punchMarkDefEffectPrefab : punchMarkAtkEffectPrefab,
                         largerResults);
            PlayAnnihilationSE();
            yield return new WaitForSeconds(annihilationInterval);
        }

        // Counts are read after the small step, so large marks already broken there are no longer
        // counted. If attack has 2 large marks and defense has 1, one large mark is removed from
        // each.
        int largeCount = Mathf.Min(attackLine.LargeCount, defenseLine.LargeCount);
        if (largeCount > 0)
        {
            var attackLargeResults = new List<PunchMarkRemoveResult>();
            var defenseLargeResults = new List<PunchMarkRemoveResult>();

            attackLine.RemoveLargeMarks(largeCount, attackLargeResults);
            defenseLine.RemoveLargeMarks(largeCount, defenseLargeResults);

            SpawnEffects(punchMarkAtkEffectPrefab, attackLargeResults);
            SpawnEffects(punchMarkDefEffectPrefab, defenseLargeResults);
            PlayAnnihilationSE();
            yield return new WaitForSeconds(annihilationInterval);
        }
    }

    /// <summary>
    /// 吸う側ラインから value 個分の小マークを消費する。小マークが足りない分は
    /// 大マークから消費し、余りを小マークとして生成する。
    /// </summary>
    private IEnumerator ConsumeSmallValue(PunchMarkLine line,
                                          int value,
                                          List<PunchMarkRemoveResult> results)
    {
        // The return value is taken as how many small marks were actually removed. If value is 3
        // and the line had 1 small mark, shortage is 2.
        int removedFromSmall = line.RemoveSmallMarks(value, results);
        int shortage = value - removedFromSmall;

        if (shortage > 0)
        {
            // Only the missing part is taken from large marks; the line itself turns the leftover
            // into new small marks.
            yield return line.ConsumeFromLargeAndCreateRemainder(shortage, results);
        }
    }

    /// <summary>
    /// ラインを初期状態にリセットする。
    /// </summary>
    public void ResetAll()
    {
        // Reset is the same as a fresh Initialize, directions included.
        Initialize();
    }

    /// <summary>
    /// プレイヤーの残存攻撃マーク数を返す（攻撃ラインの現在値）。
    /// </summary>
    public int GetPlayerRemainingAttack()
    {
        // A missing line counts as no attack.
        return playerAttackLine?.CurrentValue ?? 0;
    }

    /// <summary>
    /// 敵の残存攻撃マーク数を返す（攻撃ラインの現在値）。
    /// </summary>
    public int GetEnemyRemainingAttack()
    {
        return enemyAttackLine?.CurrentValue ?? 0;
    }

    /// <summary>
    /// プレイヤーの攻撃ラインの先頭から1つのマークを消滅させる（撃ち出し専用）。
    /// 他ラインの再配置・縮小演出は行わず、その一つだけが飛んでいく。
    /// </summary>
    public void RemovePlayerAttackMark()
    {
        if (playerAttackLine == null) return;

        // Effects appear only when a mark was actually removed; an empty line produces nothing.
        if (playerAttackLine.RemoveNextAttackMarkForFire(out PunchMarkRemoveResult removed))
        {
            SpawnEffect(punchMarkAttackShootEffectPrefab, removed.position, removed.scale);
        }
    }

    /// <summary>
    /// 敵の攻撃ラインの先頭から1つのマークを消滅させる（撃ち出し専用）。
    /// </summary>
    public void RemoveEnemyAttackMark()
    {
        if (enemyAttackLine == null) return;

        if (enemyAttackLine.RemoveNextAttackMarkForFire(out PunchMarkRemoveResult removed))
        {
            SpawnEffect(punchMarkAttackShootEffectPrefab, removed.position, removed.scale);
        }
    }

    /// <summary>
    /// プレイヤー側は右から左、敵側は左から右へ成長するように設定する。
    /// </summary>
    private void ConfigureLineDirections()
    {
        // Player lines run right to left and enemy lines left to right.
        playerAttackLine?.SetGrowDirection(PunchMarkGrowDirection.RightToLeft);
        playerDefenseLine?.SetGrowDirection(PunchMarkGrowDirection.RightToLeft);
        enemyAttackLine?.SetGrowDirection(PunchMarkGrowDirection.LeftToRight);
        enemyDefenseLine?.SetGrowDirection(PunchMarkGrowDirection.LeftToRight);
    }

    // ========================
    //  プライベートメソッド
    // ========================

    /// <summary>
    /// 消滅されたマーク一覧からエフェクトを生成する（呼び出し元: 消滅処理内）。
    /// マークのワールド座標と scale をそのまま渡す。
    /// </summary>
    private void SpawnEffects(GameObject prefab, List<PunchMarkRemoveResult> results)
    {
        foreach (var result in results)
        {
            SpawnEffect(prefab, result.position, result.scale);
        }
    }

    /// <summary>
    /// 指定ワールド座標にエフェクトを生成し、一定時間後に破棄する共通処理。
    /// </summary>
    private void SpawnEffect(GameObject prefab, Vector3 worldPosition, float scale)
    {
        // Without a parent no effect is spawned at all, even when a prefab is set.
        if (prefab == null || punchMarkEffectParent == null) return;

        GameObject effect = Instantiate(prefab, punchMarkEffectParent);
        effect.transform.position = worldPosition;
        Vector3 originalScale = effect.transform.localScale;
        // Only x and y are scaled by the mark's factor; z keeps the prefab's value.
        effect.transform.localScale = new Vector3(
            originalScale.x * scale,
            originalScale.y * scale,
            originalScale.z
        );
        // Destroyed on a fixed timer whether or not the effect's animation has finished.
        Destroy(effect, EFFECT_DESTROY_DELAY);
    }

    /// <summary>
    /// 消滅エフェクト発生直後に鳴らすSE。
    /// </summary>
    private void PlayAnnihilationSE()
    {
        // Silently skipped when no sound player instance exists.
        if (SfxPlayControll.Instance != null)
        {
            SfxPlayControll.Instance.Play("SE_27a_015");
        }
    }

    /// <summary>
    /// An empty list sums to 0.
    /// </summary>
    private int SumDamage(List<PunchAttackHit> hits)
    {
        int total = 0;
        foreach (var hit in hits)
        {
            total += hit.damage;
        }
        return total;
    }
}
