// Rules of the round-end pieces: punch mark rows and their cancelling, the sound words on a hit, and
// the command area shattering. Battle scene before round 1 starts, with the enemy held still.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Inspector;
using static TestGame;

public class MarkRuleTests
{
    private static void Boot()
    {
        StartBattle("BattlePlayerNo", 1, "BattleEnemyNo", 101);
        Host.Step(Frame);
        Find<YankeeAttackCycle>("Enemy").SetActionActive(false);
    }

    private static (int large, int small) Marks(PunchMarkLine line) => (line.LargeCount, line.SmallCount);

    [Fact]
    public void MarkLineMergesFiveSmallRebuildsOnDropAndBreaksLarge()
    {
        Boot();
        var line = Find<PunchMarkLine>("PlayerAttackLine");

        line.SetTargetValue(12);
        Assert.True(line.IsAnimating);
        Host.Run(1f);
        Assert.False(line.IsAnimating);
        Assert.Equal((2, 2), Marks(line));

        line.SetTargetValue(7); // a drop is rebuilt at once
        Assert.False(line.IsAnimating);
        Assert.Equal((1, 2), Marks(line));

        var removed = new List<PunchMarkRemoveResult>();
        line.StartCoroutine(line.ConsumeFromLargeAndCreateRemainder(2, removed));
        Host.Run(0.2f);
        Assert.Equal(5, removed.Single().value);
        Assert.Equal((0, 5), Marks(line)); // the large one's 3 left over join the 2 small
        Assert.Equal(5, Host.Find("PlayerAttackLine").transform.childCount);

        // A removal while adds are still coming lowers the target with the row: 10 asked, 1 taken
        // at once, and asking for the 9 left adds nothing more.
        line.SetTargetValue(0);
        line.SetTargetValue(10);
        line.RemoveSmallMarks(1, null);
        line.SetTargetValue(9);
        Host.Run(1f);
        Assert.Equal(9, line.CurrentValue);
    }

    [Fact]
    public void AnnihilationCancelsAttackAgainstGuard()
    {
        Boot();
        var marks = Find<PunchMarkController>("PunchMarks");
        List<PunchAttackHit> playerHits = null, enemyHits = null;

        // Player attack 3 (3 small) against enemy guard 6 (1 large, 1 small): the guard breaks its
        // large mark to cover the rest. Enemy attack 12 (2 large, 2 small) against player guard 6:
        // the guard's small mark takes one small, the large marks cancel one for one.
        marks.UpdateMarks(3, 6, 12, 6);
        marks.StartAnnihilation((p, e) => (playerHits, enemyHits) = (p, e));
        Host.Run(3f);

        Assert.Empty(playerHits);
        Assert.Equal(new[] { 1, 5 }, enemyHits.Select(h => h.damage));
        Assert.Equal((0, 3), Marks(Find<PunchMarkLine>("EnemyDefenseLine")));
        Assert.Equal(0, Find<PunchMarkLine>("PlayerDefenseLine").CurrentValue);
        Assert.Equal(3, Audio.PlayedSfx.Count(s => s == "SE_27a_015")); // two small steps, one large
    }

    [Fact]
    public void KakimojiShowsStyledWordThenHidesAndGoes()
    {
        Boot();
        var prefab = Get<GameObject>(Find<AttackEffectController>("AttackEffects"), "kakimojiPrefab");
        GameObject word = Object.Instantiate(prefab, Host.Find("EnemyHitPoint").transform);
        var effect = word.GetComponent<KakimojiEffect>();
        Image image = word.GetComponent<Image>();
        Assert.False(image.enabled);

        effect.ShowAtIndex(10, true); // out of range: the last word, large style
        Assert.True(image.enabled);
        Assert.Equal("kakimoji_boko", image.sprite.name);
        Assert.Equal(Color.red, image.color);
        Assert.Equal(1.45f, word.transform.localScale.x, 4);
        Host.Run(0.5f);
        Assert.False(image.enabled);

        effect.ShowRandomAndDestroy(false);
        Assert.True(image.enabled);
        Assert.Equal(Color.white, image.color);
        Assert.Equal(1f, word.transform.localScale.x, 4); // each show scales from the word's own size
        Host.Run(0.55f);
        Assert.True(word == null);
    }

    [Fact]
    public void ShatterHidesTargetThenCallsBack()
    {
        Boot();
        bool done = false;
        // A scaled target: the pieces still start on it (one piece's centre per cell of 6 x 4).
        var target = (RectTransform)Host.Find("CommandAreaPlayer").transform;
        target.localScale = new Vector3(0.5f, 0.5f, 1f);
        var corners = new Vector3[4];
        target.GetWorldCorners(corners);
        Find<UIShatterEffect>("CommandAreaFrame").Shatter(() => done = true);

        Host.Step(0f); // the pieces are made at the frame's end and do not move yet
        Vector3 first = Host.Find("ShatterFragments").transform.GetChild(0).position;
        Assert.Equal(corners[0].x + (corners[2].x - corners[0].x) / 12, first.x, 2);
        Assert.Equal(corners[0].y + (corners[2].y - corners[0].y) / 8, first.y, 2);
        Assert.False(Host.Find("CommandAreaPlayer").activeSelf);
        Assert.Contains("GlassBreak", Audio.PlayedSfx);
        Assert.Equal(24, Host.Find("ShatterFragments").transform.childCount);
        Assert.False(done);

        Host.Run(1.25f);
        Assert.True(done);
        Assert.Null(Host.Find("ShatterFragments"));
    }
}
