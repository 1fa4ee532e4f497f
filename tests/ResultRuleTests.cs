// Rules of the scoring behind the result screen (combos, titles, rank), its rows, and the story queue.
// The trackers are fed the project's data as the Battle scene holds it. アオイ's combos: ワンツー
// (skills 1, 2) 150, 崩し蹴り (4, 3) 200, 旋風コンボ (1, 2, 6) 400.
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Inspector;
using static TestGame;

public class ResultRuleTests
{
    private static ComboTracker AoiCombos()
    {
        var data = Get<BattleCharacterDataList>(Find<GameController>("GameController"), "characterDataList").GetCharacterById(1);
        var tracker = new ComboTracker();
        tracker.Initialize(data.comboDataList, data.skillSet);
        return tracker;
    }

    private static TitleTracker Titles()
    {
        var tracker = new TitleTracker();
        tracker.Initialize(Get<TitleDataList>(Find<GameController>("GameController"), "titleDataList"));
        return tracker;
    }

    private static void Use(ComboTracker tracker, params int[] skillIds)
    {
        foreach (int id in skillIds) tracker.OnSkillUsed(id);
    }

    [Fact]
    public void CombosAdvanceRestartCountAndScore()
    {
        StartBattle();
        ComboTracker tracker = AoiCombos();
        int completed = 0;
        tracker.SetOnComboCompletedCallback(() => completed++);

        Use(tracker, 1, 2, 6);    // ワンツー, then 旋風コンボ on the same steps
        Use(tracker, 1, 1, 2);    // a repeated first step starts ワンツー again
        Use(tracker, 1, 8, 2);    // a skill outside the set breaks every combo
        Use(tracker, 4);          // 崩し蹴り never completes: no row

        Assert.Equal(3, completed);
        Assert.Equal(new[] { ("ワンツー", 2), ("旋風コンボ", 1) },
            tracker.GetResults().Select(r => (r.comboData.comboName, r.completionCount)));
        Assert.Equal(700, tracker.GetTotalScore());

        // An empty slot in a combo list is skipped by the score as by the rest.
        var withGap = ScriptableObject.CreateInstance<ComboDataList>();
        withGap.combos = new ComboData[] { null, Get<ComboDataList>(tracker, "comboDataList").combos[0] };
        tracker.Initialize(withGap, Get<CharacterSkillSet>(tracker, "skillSet"));
        Use(tracker, 1, 2);
        Assert.Equal(150, tracker.GetTotalScore());
    }

    [Fact]
    public void RankThresholds()
    {
        Assert.Equal(new[] { "D", "C", "C", "B", "B", "A", "A", "S" },
            new[] { 199, 200, 399, 400, 699, 700, 999, 1000 }.Select(ComboTracker.GetRank));
    }

    [Fact]
    public void TitlesTakeHighestEntryReachedAndBestStreak()
    {
        StartBattle();
        TitleTracker titles = Titles();
        titles.OnSkillSuccess(3, 2, false);
        titles.OnSkillSuccess(4, 2, true);
        titles.OnSkillSuccess(5, 0, false); // streak 3
        titles.OnSkillFailed();
        titles.OnSkillSuccess(0, 0, false);
        titles.OnSkillSuccess(0, 0, false); // streak 2, best stays 3
        for (int i = 0; i < 4; i++) titles.OnComboCompleted();

        // attack 12, defence 4, best streak 3, 1 special, 1 failure (below its first entry), 4 combos
        Assert.Equal(new[] { "ケンカ上手", "堅実", "リズム感", "必殺仕事人", "コンボマスター" },
            titles.GetResults().Select(r => r.TitleName));
        Assert.Equal(700, titles.GetTotalScore());
    }

    [Fact]
    public void ResultRowsComeOneByOneThenTotalAndRank()
    {
        StartBattle();
        Host.Step(Frame);
        ComboTracker combos = AoiCombos();
        Use(combos, 1, 2, 4, 1, 2); // ワンツー twice: 300
        TitleTracker titles = Titles();
        titles.OnSkillSuccess(0, 4, false); // 堅実: 50
        Host.Find("ResultView").SetActive(true);
        bool done = false;

        Find<ComboResultDisplay>("ComboResult").ShowResult(combos, titles, () => done = true);
        Host.Step(Frame);
        Transform rows = Host.Find("Rows").transform;
        Assert.Equal(1, rows.childCount);
        Assert.False(Host.Find("Total").activeSelf);

        Host.Run(0.3f);
        string Text(int row, string name) => rows.GetChild(row).Cast<Transform>().First(t => t.name == name).GetComponent<TextMeshProUGUI>().text;
        bool Shown(int row, string name) => rows.GetChild(row).Cast<Transform>().First(t => t.name == name).gameObject.activeSelf;
        Assert.Equal(2, rows.childCount);
        Assert.Equal(("ワンツー", "2", "300", true), (Text(0, "ComboName"), Text(0, "Count"), Text(0, "Score"), Shown(0, "X")));
        Assert.Equal(("堅実", "50", false, false), (Text(1, "ComboName"), Text(1, "Score"), Shown(1, "X"), Shown(1, "Count")));
        Assert.Equal(2, Audio.PlayedSfx.Count(s => s == "ResultRow"));

        Host.Run(1.3f); // the last row's 0.3 s, then 1 s
        Assert.True(Host.Find("Total").activeSelf);
        Assert.Equal("350", Find<TextMeshProUGUI>("Total").text);
        Assert.Equal("C", Find<TextMeshProUGUI>("Rank").text);
        Assert.False(done);
        Host.Run(1f);
        Assert.True(done);
    }

    [Fact]
    public void AdvQueuePlaysTheLastRequestOnce()
    {
        Boot();
        AdvController adv = AdvController.Instance;
        adv.ReqestAdv("first");
        adv.ReqestAdv("second");
        adv.PlayNext();
        adv.PlayNext();

        Assert.Equal("second", Player.PlayedScriptName);
        Assert.Equal("second", adv.currentScriptName);
        Assert.DoesNotContain("Play script: first", Log);
        Assert.Single(Log.Split('\n'), l => l.Contains("Play script: second"));
    }
}
