// One test per battle job, through the Battle scene that example/ builds (player 1 vs enemy 101 unless
// the story variables say otherwise), stepping frames and typing arrows as the host does.
using System.Linq;
using UnityEngine;
using Xunit;
using static Inspector;
using static Play;
using static TestGame;

public class BattleJobTests
{
    private static int Count(string sfx) => Audio.PlayedSfx.Count(s => s == sfx);

    /// <summary>The cooldown a panel shows, or null while its timer is hidden.</summary>
    private static string Recast(string title) => PanelPart(title, "RecastTime") is GameObject t && t.activeSelf
        ? t.GetComponent<TMPro.TextMeshProUGUI>().text : null;

    [Theory]
    // The story names both fighters: player 102 (番長's skill set 2, 3, 6, 7), enemy 1.
    [InlineData(102, 1, "bancho", 30, "aoi", 20, "ストレート ローキック", "旋風拳 鉄拳制裁")]
    // No story variables: the inspector's defaults, player 1 (skills 1-7) against enemy 101.
    [InlineData(null, null, "aoi", 20, "mohican", 16, "ジャブ ストレート ローキック ガード 気合い", "旋風拳 鉄拳制裁")]
    public void BattleStartAppliesTheStoryCharactersAndOpensRoundOne(int? playerNo, int? enemyNo,
        string player, int playerHp, string enemy, int enemyHp, string normalPanels, string specialPanels)
    {
        StartBattle(playerNo == null ? new object[0] : new object[] { "BattlePlayerNo", playerNo, "BattleEnemyNo", enemyNo });
        Host.Step(Frame);

        Assert.Equal((playerHp, playerHp), (Hero.GetMaxHP(), Hero.GetCurrentHP()));
        Assert.Equal((enemyHp, enemyHp), (Rival.GetMaxHP(), Rival.GetCurrentHP()));
        Assert.Equal(new[] { player + "_normal", "name_" + player, "face_" + player },
            new[] { Sprite("PlayerPortrait"), Sprite("PlayerName"), Sprite("PlayerFace") });
        Assert.Equal(new[] { enemy + "_normal", "name_" + enemy, "face_" + enemy },
            new[] { Sprite("EnemyPortrait"), Sprite("EnemyName"), Sprite("EnemyFace") });
        Assert.Equal(normalPanels, Panels("NormalSkills"));
        Assert.Equal(specialPanels, Panels("SpecialSkills"));

        // The fence opens (0.5 s), then the intro plays (1.5 s) with its title.
        Assert.Equal("open", Get<Animator>("HensenFence").CurrentState);
        Host.Run(0.8f);
        Assert.Equal("Start", Get<Animator>("KenkaJoutou").CurrentState);
        Assert.Contains("KenkaJoutou", Audio.PlayedSfx);
        Assert.Equal(0, Count("GONG"));

        // The intro's end hides the title and starts round 1: GONG, the command area comes in, and
        // input opens when it is in place.
        Host.Run(1.3f);
        Assert.False(Shown("KenkaJoutou"));
        Assert.Equal(1, Count("GONG"));
        Assert.Equal("toujou", Get<Animator>("CommandAreaPlayer").CurrentState);
        Assert.False(InputActive);
        Host.Run(0.5f);
        Assert.True(InputActive);
    }

    [Fact]
    public void TypingACommandUsesItAndAWrongKeyFailsEveryCandidate()
    {
        StartRound();
        var jabArrows = PanelPart("ジャブ", "Arrows").transform;

        // The first arrow lights on the panels that expect it; the input row shows it; a panel
        // that expected another arrow drops out.
        Type(Right);
        Assert.Equal(Color.white, jabArrows.GetChild(0).GetComponent<UnityEngine.UI.Image>().color);
        Assert.NotEqual(Color.white, jabArrows.GetChild(1).GetComponent<UnityEngine.UI.Image>().color);
        Assert.Equal("arrow_right", Sprite("Slot0"));
        Assert.True(Greyed("ストレート"));

        // The second completes ジャブ (attack 1, gauge +50): the value shows, the panel greys with
        // its 2 s cooldown, which counts down and gives the panel back.
        Type(Right);
        Assert.Equal(("1", "0"), (Text("PlayerKougekichi/ATK"), Text("PlayerKougekichi/DEF")));
        Assert.Equal(1, Hero.GetAccumulatedAttack());
        Assert.True(Greyed("ジャブ"));
        Assert.Equal("01:98", Recast("ジャブ"));
        Host.Run(1.1f);
        Assert.Equal(0.5f, Get<UnityEngine.UI.Image>("PlayerHissatu/Bar").fillAmount, 3);
        Assert.True(Greyed("ジャブ"));
        Assert.False(Greyed("ストレート"));
        Assert.StartsWith("00:", Recast("ジャブ"));
        Host.Run(1f);
        Assert.False(Greyed("ジャブ"));
        Assert.Null(Recast("ジャブ"));

        // → then ↑ matches no command: Shippai, the combo resets, and input pauses for a second.
        Assert.Equal(1, Hero.GetComboCount());
        Type(Right, Up);
        Assert.Contains("Shippai", Audio.PlayedSfx);
        Assert.Equal(0, Hero.GetComboCount());
        Assert.Equal("aoi_damage", Sprite("PlayerPortrait"));
        Type(Right, Right);
        Assert.False(Shown("Slot2"));
        Assert.Equal("1", Text("PlayerKougekichi/ATK"));
        Host.Run(1f);
        Type(Right, Right);
        Assert.Equal("2", Text("PlayerKougekichi/ATK"));
    }

    [Fact]
    public void SpecialMoveWaitsForAStockAndSpendsIt()
    {
        StartRound();
        Assert.True(Greyed("旋風拳"));
        Assert.False(Get<UnityEngine.UI.Image>("PlayerHissatu/Stock").enabled);

        // ジャブ and ストレート gain 50 each: the first stock, which flashes the command area and
        // gives 旋風拳 (cost 1) its panel back; 鉄拳制裁 (cost 2) stays greyed.
        Use(Jab);
        Assert.True(Greyed("旋風拳"));
        Assert.NotEqual("SpecialFlash", Get<Animator>("SpecialFlash").CurrentState);
        Use(Straight);
        Assert.Equal("SpecialFlash", Get<Animator>("SpecialFlash").CurrentState);
        Assert.Equal(1, Hero.GetSpecialGaugeStock());
        Assert.Equal("stock_1", Sprite("PlayerHissatu/Stock"));
        Assert.True(Get<UnityEngine.UI.Image>("PlayerHissatu/Stock").enabled);
        Assert.False(Greyed("旋風拳"));
        Assert.True(Greyed("鉄拳制裁"));

        // 旋風拳 (attack 5) spends the stock.
        Use(Senpuuken);
        Assert.Contains("Hissatsu", Audio.PlayedSfx);
        Assert.Equal("8", Text("PlayerKougekichi/ATK"));
        Assert.Equal(0, Hero.GetSpecialGaugeStock());
        Assert.False(Get<UnityEngine.UI.Image>("PlayerHissatu/Stock").enabled);
        Assert.True(Greyed("旋風拳"));
    }

    [Fact]
    public void EnemyActsAtItsIntervalWithSkillsOfItsSet()
    {
        StartBattle("BattlePlayerNo", 1, "BattleEnemyNo", 102);
        CharacterSkillSet skills = Get<BattleCharacterDataList>(Find<GameController>("GameController"), "characterDataList")
            .GetCharacterById(102).skillSet;
        Transform icons = Go("EnemyKougekichi/SkillIcons").transform;
        var times = new System.Collections.Generic.List<float>();
        int attack = 0, defence = 0;

        // Round 1's clock runs out 12.5 s after the load; the enemy's values reset after it.
        for (float t = 0; t < 12f; t += Frame)
        {
            Host.Step(Frame);
            if (icons.childCount == times.Count) continue;
            times.Add(t);
            // Each action shows its skill on the enemy's panel, one the enemy's skill set allows,
            // and adds its values to the enemy's shown attack and defence.
            PlayerCommand used = PlayerCommandList.Instance.playerCommandList.Single(c => c.title == Text("CommandAreaEnemy/SkillName"));
            Assert.True(skills.CanUseSkill(used.Id), $"{used.title} is not in the enemy's skill set");
            attack += used.attack;
            defence += used.defence;
            Assert.Equal((attack.ToString(), defence.ToString()), (Text("EnemyKougekichi/ATK"), Text("EnemyKougekichi/DEF")));
            Assert.Equal((attack, defence), (Rival.GetAccumulatedAttack(), Rival.GetAccumulatedDefense()));
        }
        // It acts every 2 to 3.5 s (the scene's interval).
        Assert.InRange(times.Count, 3, 6);
        for (int i = 1; i < times.Count; i++) Assert.InRange(times[i] - times[i - 1], 2f - Frame, 3.5f + Frame);
    }

    [Fact]
    public void RoundEndsAtTheTimeLimitWithMarksCancellingAndHitsLanding()
    {
        StartRound();
        // Input opened 2.48 s after the load; the round's 10 s run from there.
        float timeUp = Time.time - ToRoundStart + 2.48f + Scenes.BattleDuration;
        Use(Jab);
        Use(Straight);
        Use(Senpuuken);
        Use(Guard);
        Assert.Equal(("8", "2"), (Text("PlayerKougekichi/ATK"), Text("PlayerKougekichi/DEF")));

        Host.Run(timeUp - 0.05f - Time.time);
        Assert.True(InputActive);
        Host.Run(0.1f);
        Assert.False(InputActive);
        Type(Right, Right);
        Assert.Equal(8, Hero.GetAccumulatedAttack());
        Assert.Equal("TIMEUP", Audio.PlayedSfx.Last());
        Assert.Equal("TimeUp", Get<Animator>("TimeGuage").CurrentState);
        Assert.False(Shown("CommandInput"));
        Assert.False(Shown("CommandAreaEnemy"));
        // The enemy's seeded round: three guards and a kick.
        Assert.Equal(("3", "6"), (Text("EnemyKougekichi/ATK"), Text("EnemyKougekichi/DEF")));

        // A second later the command area shatters.
        Host.Run(1.1f);
        Assert.False(Shown("CommandAreaPlayer"));
        Assert.NotNull(Host.Find("ShatterFragments"));
        Assert.Contains("GlassBreak", Audio.PlayedSfx);

        // Attack marks cancel against the other side's guard marks: 8 - 6 and 3 - 2 are left.
        Host.Run(2f);
        int[] marks = new[] { "PlayerAttackLine", "PlayerDefenseLine", "EnemyAttackLine", "EnemyDefenseLine" }
            .Select(line => Get<PunchMarkLine>(line).CurrentValue).ToArray();
        Assert.Equal(new[] { 2, 0, 1, 0 }, marks);
        Assert.Equal((20, 16), (Hero.GetCurrentHP(), Rival.GetCurrentHP()));

        // What is left lands as hits, each taking its damage off the HP.
        Host.Run(1.1f);
        Assert.Equal((19, 14), (Hero.GetCurrentHP(), Rival.GetCurrentHP()));
        Assert.Equal(14f / 16, Get<HpGuage>("EnemyHP").GetParam(), 3);
        Assert.Equal(19f / 20, Get<HpGuage>("PlayerHP").GetParam(), 3);

        // Round 2: GONG, values and marks back to zero, the command area back, input open again.
        RunUntil(() => Count("GONG") == 2, 2f, "round 2");
        Assert.Equal(("0", "0", "0", "0"), (Text("PlayerKougekichi/ATK"), Text("PlayerKougekichi/DEF"),
            Text("EnemyKougekichi/ATK"), Text("EnemyKougekichi/DEF")));
        Assert.Equal((0, 0, 0, 0), (Hero.GetAccumulatedAttack(), Hero.GetAccumulatedDefense(),
            Rival.GetAccumulatedAttack(), Rival.GetAccumulatedDefense()));
        Assert.Equal(0, Get<PunchMarkLine>("PlayerAttackLine").CurrentValue);
        Assert.True(Shown("CommandAreaPlayer"));
        Host.Run(0.5f);
        Assert.True(InputActive);
    }
}
