/*
 * Shows the end-of-game result. ShowResult clears any old rows, adds the combo and title scores
 * together and picks a rank from that sum. It then starts a coroutine that adds one prefab row per
 * combo and then one per title, each with a sound and a pause, before it reveals the total and
 * rank. The total text is hidden when ShowResult starts and is shown only at the end of the
 * sequence. The optional callback runs after a final pause, or at once when there is no combo
 * tracker.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// GameManager の終了時メインルーチンから呼ぶリザルト表示。
/// コンボ履歴（1レスあたり1コンボ）と合計スコアを表示する。
/// </summary>
public class ComboResultDisplay : MonoBehaviour
{
    [Header("表示先")]
    [Tooltip("コンボ行を生成する親Transform（GridLayoutGroup付き）")]
    [SerializeField] private Transform comboListParent;

    [Header("プレハブ")]
    [Tooltip("コンボ1件分の表示プレハブ（ResultComboViewController付き）")]
    [SerializeField] private GameObject comboViewPrefab;

    [Header("合計表示")]
    [SerializeField] private TMPro.TextMeshProUGUI totalScoreText;
    [SerializeField] private TMPro.TextMeshProUGUI rankText;

    [Header("表示設定")]
    [Tooltip("コンボ1件の表示間隔（秒）")]
    [SerializeField] private float displayInterval = 0.3f;

    [Header("音響")]
    [SerializeField] private SfxPlayControll sfxPlay;
    [Tooltip("コンボ1件表示時のSE名（Naninovel Audio）")]
    [SerializeField] private string comboAppearSE;
    [Tooltip("トータルスコア表示時のSE名（Naninovel Audio）")]
    [SerializeField] private string totalScoreAppearSE;

    /// <summary>
    /// リザルト表示処理。tracker に記録されたコンボ履歴を表示する。
    /// </summary>
    /// <param name="tracker">コンボ記録済みの ComboTracker</param>
    public void ShowResult(ComboTracker tracker)
    {
        // Passes no title tracker, so the title score counts as 0, no title rows appear and no
        // callback runs.
        ShowResult(tracker, null);
    }

    /// <summary>
    /// リザルト表示処理（称号対応版）。
    /// </summary>
    /// <param name="tracker">コンボ記録済みの ComboTracker</param>
    /// <param name="titleTracker">称号記録済みの TitleTracker（null 可）</param>
    /// <param name="onComplete">全表示完了後に呼ぶコールバック</param>
    public void ShowResult(ComboTracker tracker, TitleTracker titleTracker, System.Action onComplete = null)
    {
        // Even with nothing to show, the callback still fires so the caller's end sequence is not
        // left waiting.
        if (tracker == null)
        {
            onComplete?.Invoke();
            return;
        }

        ClearRows();

        // Hidden now so that a total from an earlier call does not stay visible while the new rows
        // are added one by one.
        if (totalScoreText != null) totalScoreText.gameObject.SetActive(false);

        int comboScore = tracker.GetTotalScore();
        int titleScore = (titleTracker != null) ? titleTracker.GetTotalScore() : 0;
        // The rank uses the combined score: combo 1200 plus title 300 gives 1500, and 1500 is what
        // GetRank receives.
        int totalScore = comboScore + titleScore;
        string rank = ComboTracker.GetRank(totalScore);
        List<ComboResult> comboResults = tracker.GetResults();
        // An empty list stands in for a missing title tracker, so the coroutine's title loop
        // simply runs zero times.
        List<TitleResult> titleResults = (titleTracker != null)
            ? titleTracker.GetResults()
            : new List<TitleResult>();

        // The whole sequence takes (rows × displayInterval) + 2 seconds; for example, 4 combos and
        // 2 titles at 0.3 s give 1.8 + 1 + 1 = 3.8 s before onComplete.
        StartCoroutine(DisplayResultsSequentially(comboResults, titleResults, totalScore, rank, onComplete));
    }

    private System.Collections.IEnumerator DisplayResultsSequentially(
        List<ComboResult> comboResults, List<TitleResult> titleResults,
        int totalScore, string rank, System.Action onComplete)
    {
        // コンボ表示
        for (int i = 0; i < comboResults.Count; i++)
        {
            CreateComboView(comboResults[i]);
            PlaySE(comboAppearSE);
            yield return new WaitForSeconds(displayInterval);
        }

        // 称号表示
        for (int i = 0; i < titleResults.Count; i++)
        {
            CreateTitleView(titleResults[i]);
            // Title rows reuse the combo sound; totalScoreAppearSE plays only once, when the total
            // is shown.
            PlaySE(comboAppearSE);
            yield return new WaitForSeconds(displayInterval);
        }

        // A fixed one-second gap separates the last row from the total.
        yield return new WaitForSeconds(1f);

        // 合計スコア・ランク表示（これ以降追加の表示なし）
        if (totalScoreText != null)
        {
            totalScoreText.text = totalScore.ToString();
            totalScoreText.gameObject.SetActive(true);
        }
        if (rankText != null)
        {
            rankText.text = rank;
        }
        PlaySE(totalScoreAppearSE);

        Debug.Log($"[ComboResultDisplay] リザルト: コンボ{comboResults.Count}種, 称号{titleResults.Count}種, 合計スコア={totalScore}, ランク={rank}");
        // A second pause after the total gives the score time on screen before control goes back
        // to the caller.
        yield return new WaitForSeconds(1f);
        onComplete?.Invoke();
    }

    private void ClearRows()
    {
        if (comboListParent == null) return;
        // Unity's Destroy takes effect at the end of the frame, so the old rows still exist while
        // new ones are being created in this frame.
        foreach (Transform child in comboListParent)
            Destroy(child.gameObject);
    }

    private void PlaySE(string seName)
    {
        // Without a player or with an empty sound name, the row still appears, just with no sound.
        if (sfxPlay != null && !string.IsNullOrEmpty(seName))
            sfxPlay.Play(seName);
    }

    private void CreateComboView(ComboResult result)
    {
        if (comboViewPrefab == null || comboListParent == null) return;

        var go = Instantiate(comboViewPrefab, comboListParent);
        var viewController = go.GetComponent<ResultComboViewController>();
        if (viewController != null)
            viewController.SetData(result);
    }

    private void CreateTitleView(TitleResult result)
    {
        // Titles use the same prefab and controller as combos but fill it through SetTitleData
        // instead of SetData.
        if (comboViewPrefab == null || comboListParent == null) return;

        var go = Instantiate(comboViewPrefab, comboListParent);
        var viewController = go.GetComponent<ResultComboViewController>();
        if (viewController != null)
            viewController.SetTitleData(result);
    }
}
