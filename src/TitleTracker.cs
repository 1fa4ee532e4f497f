/*
 * Accumulates battle statistics from skill outcomes and turns them into earned titles by matching
 * each statistic against per-category thresholds held in a TitleDataList. Initialize stores the
 * data list and zeroes the counters. Callers then report each success, failure and combo
 * completion, and finally call GetResults or GetTotalScore. The counters persist until Reset or
 * Initialize, so both result methods can be called repeatedly and see the same totals. A failure
 * clears the running streak, while the best streak is kept for judging.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 戦闘中のスキル実行データを蓄積し、勝利時にTitleDataListと照合して称号を判定するトラッカー
/// FightController等の戦闘管理クラスから参照して呼び出す
/// </summary>
public class TitleTracker
{
    /// <summary>称号データリスト</summary>
    private TitleDataList titleDataList;
    
    /// <summary>累積補正値の合計（攻撃UP分）</summary>
    private int totalAttack;
    
    /// <summary>累積防御値の合計（防御UP分）</summary>
    private int totalDefense;
    
    /// <summary>現在の連続成功数</summary>
    private int currentConsecutiveSuccess;
    
    /// <summary>最大連続成功数</summary>
    private int maxConsecutiveSuccess;
    
    /// <summary>スペシャル技成功回数</summary>
    private int specialMoveCount;
    
    /// <summary>失敗回数</summary>
    private int failureCount;
    
    /// <summary>完全達成（コンボクリア）回数</summary>
    private int comboCount;

    // ================================================================
    //  初期化・リセット
    // ================================================================

    /// <summary>
    /// トラッカーを初期化
    /// </summary>
    /// <param name="dataList">称号データリスト</param>
    public void Initialize(TitleDataList dataList)
    {
        titleDataList = dataList;
        // Reset runs after the list is stored, so a reused tracker starts a new battle with every
        // count at zero.
        Reset();
    }

    /// <summary>
    /// 全カウンターをリセット（ステージ開始時に呼ぶ）
    /// </summary>
    public void Reset()
    {
        totalAttack = 0;
        totalDefense = 0;
        // The peak is cleared along with the current streak, so a previous stage's best run cannot
        // earn a streak title in the new one.
        currentConsecutiveSuccess = 0;
        maxConsecutiveSuccess = 0;
        specialMoveCount = 0;
        failureCount = 0;
        comboCount = 0;
    }

    // ================================================================
    //  スキル実行の記録
    // ================================================================

    /// <summary>
    /// スキル成功時に呼ぶ
    /// </summary>
    /// <param name="attackValue">スキルの攻撃補正値</param>
    /// <param name="defenseValue">スキルの防御補正値</param>
    /// <param name="isSpecialMove">スペシャル技かどうか</param>
    public void OnSkillSuccess(int attackValue, int defenseValue, bool isSpecialMove)
    {
        // Values are added as given, so negative modifiers lower the totals.
        totalAttack += attackValue;
        totalDefense += defenseValue;
        currentConsecutiveSuccess++;
        
        // Example: success, success, failure, success leaves current at 1 and max at 2.
        if (currentConsecutiveSuccess > maxConsecutiveSuccess)
            maxConsecutiveSuccess = currentConsecutiveSuccess;
        
        if (isSpecialMove)
            specialMoveCount++;
    }

    /// <summary>
    /// スキル失敗時に呼ぶ
    /// </summary>
    public void OnSkillFailed()
    {
        failureCount++;
        currentConsecutiveSuccess = 0; // 連続成功リセット
    }

    /// <summary>
    /// コンボクリア時に呼ぶ
    /// </summary>
    public void OnComboCompleted()
    {
        comboCount++;
    }

    // ================================================================
    //  勝利時の称号判定
    // ================================================================

    /// <summary>
    /// 現在の達成状況を称号データと照合し、獲得した称号のリストを返す
    /// 各カテゴリで最高ランクの称号が返される
    /// </summary>
    public List<TitleResult> GetResults()
    {
        List<TitleResult> results = new List<TitleResult>();

        // Without Initialize there is nothing to match against, so an empty list is returned
        // before CheckCategory would dereference the null list.
        if (titleDataList == null)
            return results;

        // 各カテゴリについて、最高ランクの達成称号を取得
        CheckCategory(TitleCategory.AttackTotal, totalAttack, results);
        CheckCategory(TitleCategory.DefenseTotal, totalDefense, results);
        // The peak streak is judged rather than the current one, so a failure just before victory
        // does not cost an already reached streak title.
        CheckCategory(TitleCategory.ConsecutiveSuccess, maxConsecutiveSuccess, results);
        CheckCategory(TitleCategory.SpecialMoveCount, specialMoveCount, results);
        CheckCategory(TitleCategory.FailureCount, failureCount, results);
        CheckCategory(TitleCategory.ComboCount, comboCount, results);

        return results;
    }

    /// <summary>
    /// 称号ポイントの合計を計算
    /// </summary>
    /// <returns>合計称号ポイント</returns>
    public int GetTotalScore()
    {
        // The full matching is re-run on each call instead of cached, so the sum always reflects
        // the counters at the moment of the call.
        int total = 0;
        List<TitleResult> results = GetResults();
        for (int i = 0; i < results.Count; i++)
        {
            total += results[i].Score;
        }
        return total;
    }

    // ================================================================
    //  内部メソッド
    // ================================================================

    /// <summary>
    /// 指定カテゴリの最高ランク達成称号を取得してリストに追加
    /// </summary>
    private void CheckCategory(TitleCategory category, int value, List<TitleResult> results)
    {
        TitleCategoryData data = titleDataList.GetCategoryData(category);
        // A category absent from the data list adds nothing. At most one result is added per
        // category: whatever GetHighestAchieved returns for the value, together with the value
        // itself.
        if (data == null)
            return;

        TitleEntry entry = data.GetHighestAchieved(value);
        if (entry != null)
        {
            results.Add(new TitleResult
            {
                category = category,
                titleEntry = entry,
                achievedValue = value
            });
        }
    }

    /// <summary>
    /// デバッグ用：現在のカウンター値を文字列で返す
    /// </summary>
    public string GetDebugString()
    {
        return $"[TitleTracker] Attack={totalAttack} Defense={totalDefense} " +
               $"ConsecSuccess={maxConsecutiveSuccess} Special={specialMoveCount} " +
               $"Fail={failureCount} Combo={comboCount}";
    }
}
