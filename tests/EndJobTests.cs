// The jobs at a battle's end, through the Battle scene that example/ builds: the enemy's guts, the win
// with its results and the way back to the story, the loss and its choices.
using System.Linq;
using Naninovel.UI;
using UnityEngine;
using Xunit;
using static Inspector;
using static Play;
using static TestGame;

public class EndJobTests
{
    /// <summary>
    /// Player 1's strongest typing, from input's opening until just before TIME UP: attack 26,
    /// guard 2 (two specials on the stocks that the normal skills build).
    /// </summary>
    private static void HeavyRound()
    {
        foreach (KeyCode[] command in new[] { Jab, Straight, Senpuuken, LowKick, Jab, Straight, Jab, Tekken })
            Use(command);
        Type(LowKick);
        Assert.Equal((26, 2), (Hero.GetAccumulatedAttack(), Hero.GetAccumulatedDefense()));
    }

    [Fact]
    public void EnemyWithAKonjouStockRevivesAtHalfHp()
    {
        StartRound();
        Assert.Equal(1, Rival.GetKonjouStock());
        HeavyRound();

        // The enemy's seeded guard 6 leaves 20 of the attack: four hits of 5 take its 16 HP to 0,
        // where the stock brings it back at 8 instead of a win.
        var hp = new System.Collections.Generic.List<int> { Rival.GetCurrentHP() };
        RunUntil(() =>
        {
            if (Rival.GetCurrentHP() != hp.Last()) hp.Add(Rival.GetCurrentHP());
            return Audio.PlayedSfx.Count(s => s == "GONG") == 2;
        }, 8f, "round 2");
        Assert.Equal(new[] { 16, 11, 6, 1, 8 }, hp);
        Assert.Contains("[根性復活成功] Enemy - HP:0→8", Log);
        Assert.Equal(0, Rival.GetKonjouStock());
        Assert.False(Rival.IsDead());
        Assert.Equal(0.5f, Get<HpGuage>("EnemyHP").GetParam(), 3);
        Assert.Equal("Revive", Get<Animator>("EnemyPortrait").CurrentState);
        Assert.False(Shown("WinView"));
        Assert.False(Vars.TryGetVariableValue<bool>("battleResultWin", out _));
        Host.Run(0.5f);
        Assert.True(Get<bool>(Find<CommandManager>("CommandManager"), "inputActive"));
    }

    /// <summary>A result row as the screen shows it: name, ×count when shown, score.</summary>
    private static string Row(Transform row)
    {
        string Part(string name) => Below(row, name).GetComponent<TMPro.TextMeshProUGUI>().text;
        return Part("ComboName") + (Below(row, "X").activeSelf ? "×" + Part("Count") : "") + " " + Part("Score");
    }

    [Fact]
    public void WinShowsTheResultsAndAClickGoesBackToTheStory()
    {
        StartRound("BattlePlayerNo", 1, "BattleEnemyNo", 101, "battleLoseStreak", 2);
        AdvController.Instance.ReqestAdv("ep1_after_battle");
        HeavyRound();
        RunUntil(() => Audio.PlayedSfx.Count(s => s == "GONG") == 2, 8f, "round 2");
        Host.Run(0.5f);
        HeavyRound();

        // Round 2's hits take the revived enemy's last 8 HP: WinView, and the story learns the win.
        RunUntil(() => Shown("WinView"), 8f, "WinView");
        Assert.True(Rival.IsDead());
        Assert.Contains("Win", Audio.PlayedSfx);
        Assert.True(Vars.TryGetVariableValue("battleResultWin", out bool won) && won);
        Assert.True(Vars.TryGetVariableValue("battleLoseStreak", out int streak) && streak == 0);
        Assert.False(Shown("ResultView"));

        // When the banner's clip ends, the results come in row by row; a click meanwhile does nothing.
        Host.Run(Scenes.ViewClip + 0.1f);
        Assert.True(Shown("ResultView"));
        Assert.False(Shown("Total"));
        Host.Click();
        Host.Step(Frame);
        Assert.Equal(Scenes.Battle, Host.ActiveSceneName);
        RunUntil(() => Shown("Total"), 5f, "the total");
        // Two rounds of ジャブ ストレート 旋風拳 ... ジャブ ストレート ジャブ 鉄拳制裁 ローキック: ワンツー
        // (150) four times, 旋風コンボ (400) twice, then the highest title reached per category.
        Assert.Equal(new[] { "ワンツー×4 600", "旋風コンボ×2 800", "破壊神 300", "堅実 50", "連打の鬼 300", "必殺の達人 400", "コンボマスター 300" },
            Go("Rows").transform.Cast<Transform>().Select(Row));
        Assert.Equal(("2750", "S"), (Text("Total"), Text("Rank")));

        // Once the total has shown a second, a click goes back to the story and its queued script.
        Host.Run(1.1f);
        Host.Click();
        Host.Step(Frame);
        Assert.Equal(Scenes.Adv, Host.ActiveSceneName);
        Host.Step(Frame);
        Assert.True(Player.Playing);
        Assert.Equal("ep1_after_battle", Player.PlayedScriptName);
    }

    /// <summary>Stands idle against 102 until it wins (two rounds), then waits for the choices.</summary>
    private static void LoseToTheBoss()
    {
        RunUntil(() => Shown("LoseView"), 45f, "LoseView");
        Assert.True(Hero.IsDead());
        Assert.False(Shown("LoseSelectView"));
        Host.Run(Scenes.ViewClip + 0.1f);
        Assert.True(Shown("LoseSelectView"));
        Assert.True(Shown("RetryButton") && Shown("TitleButton"));
    }

    private static int LoseStreak => Vars.TryGetVariableValue("battleLoseStreak", out int streak) ? streak : -1;

    /// <summary>Moves the mouse onto a choice; its two frames show and the other choices' hide.</summary>
    private static void Hover(Vector2 at, string button)
    {
        Host.SetMousePosition(at.x, at.y);
        Host.Step(Frame);
        foreach (string b in new[] { "RetryButton", "TitleButton", "StoryButton" })
            Assert.Equal(b == button, Shown(b + "/FrameOutline") && Shown(b + "/FrameMarker"));
    }

    [Fact]
    public void LoseOffersRetryTitleAndAfterThreeLossesTheStory()
    {
        StartBattle("BattlePlayerNo", 1, "BattleEnemyNo", 102, "battleLoseStreak", 1);
        AdvController.Instance.ReqestAdv("ep1_bancho_hint");

        // A second loss in a row: LoseView, the story learns it, then Retry and Title only.
        LoseToTheBoss();
        Assert.Contains("Lose", Audio.PlayedSfx);
        Assert.True(Vars.TryGetVariableValue("battleResultWin", out bool won) && !won);
        Assert.Equal(2, LoseStreak);
        Assert.False(Shown("StoryButton"));
        Hover(Scenes.TitleButtonAt, "TitleButton");
        Hover(Scenes.RetryButtonAt, "RetryButton");

        // Retry loads Battle again, from its start.
        GameController first = Find<GameController>("GameController");
        Host.Click();
        Host.Step(Frame);
        Assert.Equal(Scenes.Battle, Host.ActiveSceneName);
        Assert.NotSame(first, Find<GameController>("GameController"));
        Assert.False(Shown("LoseSelectView"));

        // The third loss in a row brings out the story button: it resets the streak and goes back
        // to the story, which plays its queued script.
        LoseToTheBoss();
        Assert.Equal(3, LoseStreak);
        Assert.True(Shown("StoryButton"));
        Hover(Scenes.StoryButtonAt, "StoryButton");
        Host.Click();
        Host.Step(Frame);
        Assert.Equal(Scenes.Adv, Host.ActiveSceneName);
        Assert.Equal(0, LoseStreak);
        Host.Step(Frame);
        Assert.Equal("ep1_bancho_hint", Player.PlayedScriptName);

        // The story calls the battle again; after this loss (a first one) the button stays hidden.
        // Title resets Naninovel's state, shows its title UI and loads Title.
        Host.LoadSceneNow(Scenes.Battle);
        LoseToTheBoss();
        Assert.False(Shown("StoryButton"));
        Hover(Scenes.TitleButtonAt, "TitleButton");
        Host.Click();
        Host.Step(Frame);
        Assert.Equal(Scenes.Title, Host.ActiveSceneName);
        Assert.False(Player.Playing);
        Assert.False(Vars.TryGetVariableValue("BattleEnemyNo", out int _));
        Assert.True(Naninovel.Engine.GetService<Naninovel.IUIManager>().GetUI<ITitleUI>().Visible);
    }
}
