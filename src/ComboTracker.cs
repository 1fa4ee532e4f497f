/*
 * Tracks, for each combo in a ComboDataList, how far the player has got through its sequence of
 * skill indices, and counts how often each combo completes. Initialize must run first: it sizes
 * the progress and count arrays to match the combo list and logs sequence entries that the skill
 * set cannot resolve. OnSkillUsed maps each used skill ID to its index in the skill set, then
 * advances or restarts every combo and fires the completion callback once per completion.
 * GetResults, GetTotalScore and GetRank read the counts afterwards. Both arrays share the index of
 * comboDataList.combos.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// コンボ判定ロジックを管理するクラス
/// </summary>
public class ComboTracker
{
    /// <summary>
    /// Each entry is the position, in that combo's sequence, of the next expected skill index; 0
    /// means not started.
    /// </summary>
    private int[] comboProgress; // 各コンボの入力進行状況
    private int[] comboCompletionCount; // 各コンボの発動回数
    private ComboDataList comboDataList; // コンボデータ
    private CharacterSkillSet skillSet; // 使用スキルセット
    /// <summary>
    /// Only one callback is held, and setting it again replaces the old one. It is invoked with no
    /// argument, so it does not say which combo completed.
    /// </summary>
    private System.Action onComboCompletedCallback;

    /// <summary>
    /// コンボ成立時コールバック登録
    /// </summary>
    public void SetOnComboCompletedCallback(System.Action callback)
    {
        this.onComboCompletedCallback = callback;
    }

    /// <summary>
    /// コンボ追跡システムを初期化
    /// </summary>
    /// <param name="dataList">コンボデータリスト</param>
    /// <param name="characterSkillSet">キャラクターのスキルセット</param>
    public void Initialize(ComboDataList dataList, CharacterSkillSet characterSkillSet)
    {
        comboDataList = dataList;
        skillSet = characterSkillSet;
        
        // Missing data gives empty arrays rather than null, so the reset loops run without error
        // and have nothing to do.
        if (comboDataList == null || comboDataList.combos == null)
        {
            comboProgress = new int[0];
            comboCompletionCount = new int[0];
            return;
        }
        
        // Calling Initialize again allocates new arrays, which discards earlier progress and
        // completion counts.
        int count = comboDataList.combos.Length;
        comboProgress = new int[count];
        comboCompletionCount = new int[count];
        
        // コンボのインデックス整合性をチェック
        ValidateComboIndices();
    }

    /// <summary>
    /// コンボシーケンスのインデックスが有効か検証
    /// </summary>
    private void ValidateComboIndices()
    {
        if (comboDataList == null || comboDataList.combos == null)
            return;

        if (skillSet == null)
        {
            // Validation only logs problems; it removes nothing, and OnSkillUsed returns early
            // when the skill set is null.
            Debug.LogError("[ComboTracker] スキルセットがnullです。コンボ判定が正しく動作しません。");
            return;
        }

        for (int i = 0; i < comboDataList.combos.Length; i++)
        {
            ComboData combo = comboDataList.combos[i];
            if (combo == null || combo.skillIndexSequence == null) continue;

            // 各インデックスが有効か確認
            for (int j = 0; j < combo.skillIndexSequence.Length; j++)
            {
                int index = combo.skillIndexSequence[j];
                
                // インデックスからスキルIDを取得できるか確認
                if (!skillSet.TryGetSkillIdByIndex(index, out int skillId))
                {
                    // The combo stays in the list after this error; only the log marks it.
                    Debug.LogError($"[ComboTracker] コンボ '{combo.comboName}' (ID={combo.comboId}) " +
                                 $"の {j + 1}番目のインデックス {index} がスキルセット '{skillSet.characterName}' に存在しません。" +
                                 $"このコンボは成立しません。");
                }
            }
        }
    }

    /// <summary>
    /// スキルが発動した時にコンボの進行をチェック
    /// </summary>
    /// <param name="skillId">発動したスキルID</param>
    public void OnSkillUsed(int skillId)
    {
        if (comboDataList == null || comboDataList.combos == null)
            return;

        if (skillSet == null)
        {
            // スキルセットがなければコンボは使えない
            return;
        }

        // スキルIDからインデックスに変換
        if (!skillSet.TryGetIndexBySkillId(skillId, out int skillIndex))
        {
            // 未知のスキルが使われた場合、すべてのコンボの進行をリセット
            OnSkillFailed();
            // Returning here keeps the unknown skill from counting as the first step of any combo
            // once OnSkillFailed has cleared all progress.
            return;
        }

        for (int i = 0; i < comboDataList.combos.Length; i++)
        {
            ComboData combo = comboDataList.combos[i];
            if (combo == null || combo.skillIndexSequence == null || combo.skillIndexSequence.Length == 0)
                continue;

            // This relies on Initialize having sized comboProgress to the current length of
            // combos.
            int currentProgress = comboProgress[i];

            // Progress outside the sequence is repaired to 0 before use, so the index read below
            // stays in range.
            if (currentProgress < 0 || currentProgress >= combo.skillIndexSequence.Length)
            {
                Debug.LogError(
                    $"[ComboTracker] コンボ '{combo.comboName}' の進行位置が不正です: {currentProgress}/{combo.skillIndexSequence.Length}。" +
                    $"リセットします。");
                comboProgress[i] = 0;
                currentProgress = 0;
            }

            // 現在の進行位置の次に必要なスキルインデックスをチェック
            if (combo.skillIndexSequence[currentProgress] == skillIndex)
            {
                // Example: sequence [2,5,7] at progress 1 with skill index 5 gives progress 2 and
                // logs 2/3.
                comboProgress[i]++;

                // コンボ完了チェック
                if (comboProgress[i] >= combo.skillIndexSequence.Length)
                {
                    // Progress goes back to 0 so the combo can complete again, and overlaps are
                    // not kept. For sequence [1,1] and input 1,1,1, the combo completes on the
                    // second input and the third input starts again at progress 1.
                    comboCompletionCount[i]++;
                    comboProgress[i] = 0; // リセット

                    // Every combo is checked on each skill, so one skill can complete several
                    // combos and fire the callback several times.
                    onComboCompletedCallback?.Invoke();

                    Debug.Log($"[ComboTracker] ★コンボ成立！: {combo.comboName} ({comboCompletionCount[i]}回目)");
                }
                else
                {
                    Debug.Log($"[ComboTracker] {combo.comboName} 進行: {comboProgress[i]}/{combo.skillIndexSequence.Length}");
                }
            }
            else
            {
                // 外れた場合リセット
                comboProgress[i] = 0;

                // リセット後、最初のスキルと一致すれば1から開始
                if (combo.skillIndexSequence[0] == skillIndex)
                {
                    // A miss restarts the combo, and the same skill can open a fresh attempt.
                    // Example: sequence [3,4] at progress 1 with input 3 fails against 4, then
                    // matches index 0 and resumes at progress 1.
                    comboProgress[i] = 1;

                    if (comboProgress[i] >= combo.skillIndexSequence.Length)
                    {
                        comboCompletionCount[i]++;
                        comboProgress[i] = 0;

                        onComboCompletedCallback?.Invoke();

                        Debug.Log($"[ComboTracker] ★コンボ成立！: {combo.comboName} ({comboCompletionCount[i]}回目)");
                    }
                    else
                    {
                        Debug.Log($"[ComboTracker] {combo.comboName} 進行: {comboProgress[i]}/{combo.skillIndexSequence.Length}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// どのスキルでも監視対象スキルでない場合に全コンボをリセット
    /// </summary>
    public void OnSkillFailed()
    {
        // Only progress is cleared; completion counts survive. The null check covers calls made
        // before Initialize.
        if (comboProgress == null) return;
        
        for (int i = 0; i < comboProgress.Length; i++)
        {
            comboProgress[i] = 0;
        }
    }

    /// <summary>
    /// コンボ進行をリセット（コンボ失敗時用）
    /// </summary>
    public void ResetProgress()
    {
        // As in OnSkillFailed, completion counts are kept, so results and score are unaffected.
        if (comboProgress == null) return;

        for (int i = 0; i < comboProgress.Length; i++)
        {
            comboProgress[i] = 0;
        }
    }

    /// <summary>
    /// 成立したコンボの一覧を取得
    /// </summary>
    public List<ComboResult> GetResults()
    {
        var results = new List<ComboResult>();

        if (comboDataList == null || comboDataList.combos == null)
            return results;

        for (int i = 0; i < comboDataList.combos.Length; i++)
        {
            // Only combos completed at least once are listed, in the order of the data list.
            if (comboCompletionCount[i] > 0)
            {
                results.Add(new ComboResult
                {
                    comboData = comboDataList.combos[i],
                    completionCount = comboCompletionCount[i]
                });
            }
        }

        return results;
    }

    /// <summary>
    /// 合計スコアを計算
    /// </summary>
    public int GetTotalScore()
    {
        int totalScore = 0;

        if (comboDataList == null || comboDataList.combos == null)
            return totalScore;

        for (int i = 0; i < comboDataList.combos.Length; i++)
        {
            // Empty entries are skipped, as in the loops above. Example: score 150 completed 3 times
            // adds 450.
            if (comboDataList.combos[i] == null) continue;
            totalScore += comboDataList.combos[i].score * comboCompletionCount[i];
        }

        return totalScore;
    }

    /// <summary>
    /// ランクを取得
    /// </summary>
    public static string GetRank(int totalScore)
    {
        // Thresholds are checked from the highest down, so the first match wins. For example, 999
        // gives A, 450 gives B, and 0 or a negative total gives D.
        if (totalScore >= 1000) return "S";
        if (totalScore >= 700) return "A";
        if (totalScore >= 400) return "B";
        if (totalScore >= 200) return "C";
        return "D";
    }
}
