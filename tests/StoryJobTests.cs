// The jobs that join the battle to Naninovel's story side: the sound through its audio, the background
// and crowd from its variables, the auto/skip indicators from its script player, the save/load tabs
// and their selection.
using System.Linq;
using Naninovel;
using UnityEngine;
using Xunit;
using static Play;
using static TestGame;

public class StoryJobTests
{
    [Fact]
    public void EnemyBgmStartsOnceTheEngineIsReadyAndSoundsGoThroughNaninovel()
    {
        // Naninovel still starting up when Battle loads: the enemy's BGM (here the default 101's)
        // waits for it.
        Boot();
        Engine.Reset();
        Host.LoadSceneNow(Scenes.Battle);
        Host.Run(0.5f);
        Engine.Initialize();
        Assert.Null(Audio.PlayingBgm);
        Host.Step(Frame);
        Assert.Equal("BattleMohican", Audio.PlayingBgm);

        // The same for the story scene: its queued script plays once the engine is up.
        Engine.Reset();
        AdvController.Instance.ReqestAdv("ep1_after_battle");
        Host.LoadSceneNow(Scenes.Adv);
        Host.Run(0.5f);
        Engine.Initialize();
        Host.Step(Frame);
        Assert.Equal("ep1_after_battle", Engine.GetService<IScriptPlayer>().PlayedScriptName);

        // With the engine up from the start: 102's BGM plays from the first frame to the end of
        // the battle (idle against 102 is a loss), and every effect reaches Naninovel's audio.
        StartBattle("BattlePlayerNo", 1, "BattleEnemyNo", 102);
        Host.Step(Frame);
        Assert.Equal("BattleBancho", Audio.PlayingBgm);
        Host.Run(ToRoundStart);
        Type(Jab);
        RunUntil(() => Shown("LoseView"), 45f, "LoseView");
        Assert.Null(Audio.PlayingBgm);
        var sfx = Audio.PlayedSfx.ToList();
        // Intro, round start, 102's skill, a typed key, player 1's attack sound, 102's special, time
        // up, the shatter, then the loss.
        string[] order = { "KenkaJoutou", "GONG", "Suburi", "Click", "Punch", "ChainSaw", "TIMEUP", "GlassBreak", "Lose" };
        Assert.All(order, s => Assert.Contains(s, sfx));
        Assert.Equal(order.OrderBy(s => sfx.IndexOf(s)), order);
        // The hits at the round's end each have one of the punch sounds.
        Assert.Contains(sfx.Skip(sfx.IndexOf("GlassBreak")), s => s.StartsWith("Punch"));
    }

    [Theory]
    [InlineData("bg_school", true, "crowd_yankees")]
    [InlineData("bg_riverside", false, "crowd_yankees")]
    [InlineData(null, null, null)]
    public void BackgroundAndCrowdFollowTheStoryVariables(string bg, bool? crowdVisible, string crowd)
    {
        StartBattle(bg == null ? new object[0]
            : new object[] { "BattleBGName", bg, "BattleGunsyuuVisible", crowdVisible, "BattleGunsyuuName", crowd });
        Host.Step(Frame);
        Assert.Equal(bg ?? "bg_street", Sprite("Background"));
        Assert.Equal(crowdVisible ?? true, Shown("Gunsyuu"));
        if (crowdVisible != false) Assert.Equal(crowd ?? "crowd_students", Sprite("Gunsyuu"));
    }

    [Fact]
    public void AutoAndSkipIndicatorsFollowTheScriptPlayerAndTabsLightOnHoverAndSelectOnClick()
    {
        // Skip on from the story: the battle's indicator shows it, then the battle turns skip off.
        Boot();
        Player.SetSkipEnabled(true);
        Host.LoadSceneNow(Scenes.Battle);
        Assert.Equal(Color.red, Get<UnityEngine.UI.Image>("SkipIndicator").color);
        Host.Run(0.2f);
        Assert.False(Player.SkipActive);
        Assert.Equal(Color.white, Get<UnityEngine.UI.Image>("SkipIndicator").color);

        // In the story scene the AUTO button follows auto-play, both ways.
        Host.LoadSceneNow(Scenes.Adv);
        Host.Step(Frame);
        Assert.Equal(Color.white, Get<UnityEngine.UI.Image>("AutoButton").color);
        Player.SetAutoPlayEnabled(true);
        Host.Run(0.2f);
        Assert.Equal(Color.red, Get<UnityEngine.UI.Image>("AutoButton").color);
        Player.SetAutoPlayEnabled(false);
        Host.Run(0.2f);
        Assert.Equal(Color.white, Get<UnityEngine.UI.Image>("AutoButton").color);

        // Moves the mouse to a tab (clicking there if asked) and checks both tabs' sprites.
        void Pointer(Vector2 at, bool click, (string, string) tabs)
        {
            Host.SetMousePosition(at.x, at.y);
            if (click) Host.Click();
            Host.Step(Frame);
            Assert.Equal(tabs, (Sprite("Tab1"), Sprite("Tab2")));
        }

        // A save/load tab lights under the mouse and goes back when it leaves.
        Pointer(Scenes.Tab1At, false, ("tab_on", "tab_off"));
        Pointer(Scenes.Tab2At, false, ("tab_off", "tab_on"));

        // A click selects a tab's page: it keeps the set sprite while the mouse leaves and comes back,
        // the other tab still lights, and a click on that one takes the selection over.
        Pointer(Scenes.Tab2At, true, ("tab_off", "tab_set"));
        Pointer(Scenes.Tab1At, false, ("tab_on", "tab_set"));
        Pointer(Scenes.Tab2At, false, ("tab_off", "tab_set"));
        Pointer(Scenes.Tab1At, true, ("tab_set", "tab_off"));
    }
}
