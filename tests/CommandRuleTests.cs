// Rules of the player's commands (CommandManager and its panels) and of the character data look-ups.
// Panels of player 1 アオイ, in list order: 0 ジャブ →→, 1 ストレート ←→→, 2 ローキック ↓→↓→, 3 ガード ↓↓,
// 4 気合い ↑↓↑, 5 旋風拳 (1 stock), 6 鉄拳制裁 (2 stocks).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Inspector;
using static TestGame;

public class CommandRuleTests
{
    private static bool Greyed(int panel) =>
        Get<Image>(Get<List<CommandPanelControl>>(Find<CommandAreaController>("CommandAreaPlayer"), "commandPanelList")[panel], "notActive")
            .gameObject.activeSelf;

    private static bool[] GreyedAll() => Enumerable.Range(0, 7).Select(Greyed).ToArray();


    [Fact]
    public void SkillSetFiltersCommandsAndSpecialsStopAtTwo()
    {
        StartBattle("BattlePlayerNo", 1, "BattleEnemyNo", 101);
        var data = Get<BattleCharacterDataList>(Find<GameController>("GameController"), "characterDataList");
        CharacterSkillSet aoi = data.GetCharacterById(1).skillSet;
        // A third special move that アオイ may use: listed after the two the data holds.
        PlayerCommand extra = PlayerCommandList.Instance.Get(6);
        extra.Id = 99;
        extra.title = "三つ目";
        aoi.skillEntries = aoi.skillEntries.Append(new SkillEntry { index = 7, skillId = 99 }).ToArray();
        List<PlayerCommand> commands = PlayerCommandList.Instance.playerCommandList;
        commands.Add(extra);
        try { Host.Step(Frame); }
        finally { commands.Remove(extra); }

        string[] Panels(string parent) => Host.Find(parent).transform.Cast<Transform>()
            .Select(t => Get<TMPro.TextMeshProUGUI>(t.GetComponent<CommandPanelControl>(), "skillName").text).ToArray();
        Assert.Equal(new[] { "ジャブ", "ストレート", "ローキック", "ガード", "気合い" }, Panels("NormalSkills"));
        Assert.Equal(new[] { "旋風拳", "鉄拳制裁" }, Panels("SpecialSkills"));

        // Building the list again (without the third) replaces the panels.
        Find<CommandManager>("CommandManager").InitializeCommands();
        Host.Step(Frame);
        Assert.Equal(new[] { "ジャブ", "ストレート", "ローキック", "ガード", "気合い" }, Panels("NormalSkills"));
        Assert.Equal(new[] { "旋風拳", "鉄拳制裁" }, Panels("SpecialSkills"));
    }

    [Fact]
    public void SpecialWithGaugeStaysACandidateUntilItMissesToo()
    {
        StartRound();
        Find<PlayerAttackControll>("Player").IncreaseSpecialGauge(100);
        Host.Step(Frame);

        Type(KeyCode.UpArrow, KeyCode.UpArrow); // 気合い misses; 旋風拳 (paid for) goes on
        Assert.Equal(new[] { true, true, true, true, true, false, true }, GreyedAll());
        Assert.DoesNotContain("Shippai", Audio.PlayedSfx);
        Assert.True(InputActive);

        Type(KeyCode.UpArrow); // 旋風拳 misses too; 鉄拳制裁, short of gauge, is no candidate
        Assert.Contains("Shippai", Audio.PlayedSfx);
        Assert.False(InputActive);
    }

    [Fact]
    public void SpecialPanelFollowsGaugeAfterDropAndCooldown()
    {
        StartRound();
        var player = Find<PlayerAttackControll>("Player");
        player.IncreaseSpecialGauge(200);
        Host.Step(Frame);
        Assert.False(Greyed(5) || Greyed(6));

        player.ConsumeSpecialGauge(1); // the gauge drops below 鉄拳制裁's cost
        Host.Step(Frame);
        Assert.False(Greyed(5));
        Assert.True(Greyed(6));

        Type(KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow); // 旋風拳: last stock, 5 s cooldown
        Host.Run(5.1f);
        Assert.Equal(0, Get<List<CommandState>>(Find<CommandManager>("CommandManager"), "commandStates")[5].cooldownTimer);
        Assert.True(Greyed(5)); // cooled down, but no stock to pay with

        player.IncreaseSpecialGauge(100);
        Host.Step(Frame);
        Assert.False(Greyed(5));
    }

    [Fact]
    public void CharacterAndSkillLookups()
    {
        StartBattle();
        var data = Get<BattleCharacterDataList>(Find<GameController>("GameController"), "characterDataList");
        Assert.Equal("番長", data.GetCharacterById(102).characterName);
        Assert.Null(data.GetCharacterById(999));
        Assert.Equal(101, data.GetCharacterByName("モヒカン").characterId);
        Assert.Null(data.GetCharacterByName("nobody"));

        CharacterSkillSet bancho = data.GetCharacterById(102).skillSet; // [0]=2 [1]=3 [2]=6 [3]=7
        Assert.True(bancho.CanUseSkill(6));
        Assert.False(bancho.CanUseSkill(1));
        Assert.True(bancho.TryGetIndexBySkillId(6, out int index));
        Assert.Equal(2, index);
        Assert.False(bancho.TryGetIndexBySkillId(1, out index));
        Assert.Equal(-1, index);
        Assert.True(bancho.TryGetSkillIdByIndex(3, out int id));
        Assert.Equal(7, id);
        Assert.False(bancho.TryGetSkillIdByIndex(4, out id));
        Assert.Equal(-1, id);
        Assert.Equal(new[] { 2, 3, 6, 7 }, bancho.GetAvailableSkillIds());
    }
}
