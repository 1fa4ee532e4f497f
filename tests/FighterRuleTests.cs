// Rules of a fighter (special gauge, held death, portrait by HP band) and of the HUD gauges, on the
// Battle scene's own objects before round 1 starts (player 1 アオイ: 20 HP, three-stage portraits).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Inspector;
using static TestGame;

public class FighterRuleTests
{
    /// <summary>
    /// Starts Battle with player 1 against enemy 101 and steps one frame, so the scene's objects
    /// have set themselves up before the test uses the player it returns.
    /// </summary>
    private static PlayerAttackControll BootPlayer()
    {
        StartBattle("BattlePlayerNo", 1, "BattleEnemyNo", 101);
        Host.Step(Frame);
        return Find<PlayerAttackControll>("Player");
    }

    [Fact]
    public void SpecialGaugeStocksCapsSpendsAndGainsFromDamage()
    {
        var player = BootPlayer();

        player.TakeDamage(8); // 12/20 left: gain = 8 * (0.5 + 1.5 * 0.4) = 8.8 -> 9
        Assert.Equal((0, 9), (player.GetSpecialGaugeStock(), player.GetSpecialGaugeValue()));

        player.IncreaseSpecialGauge(200); // 209: two stocks from one gain
        Assert.Equal((2, 9), (player.GetSpecialGaugeStock(), player.GetSpecialGaugeValue()));

        player.IncreaseSpecialGauge(500); // capped at 3 stocks, bar pinned full
        Assert.Equal((3, 100), (player.GetSpecialGaugeStock(), player.GetSpecialGaugeValue()));

        // Asking for more stocks than the 3 held fails and spends nothing: the next spend of 1
        // still starts from 3 and leaves 2.
        Assert.False(player.ConsumeSpecialGauge(4));
        Assert.True(player.ConsumeSpecialGauge(1)); // spending from full empties the bar
        Assert.Equal((2, 0), (player.GetSpecialGaugeStock(), player.GetSpecialGaugeValue()));
    }

    [Fact]
    public void DeferredDeathCallbackIsHeldUntilFlushed()
    {
        var player = BootPlayer();
        GameObject loseView = Host.Find("LoseView");

        player.FlushPendingDeathCallback(); // nothing held yet
        Assert.False(loseView.activeSelf);

        // With deferral on, a lethal 20 marks the player dead but keeps the death callback back,
        // so LoseView stays hidden until the flush.
        player.SetDeferDeathCallback(true);
        player.TakeDamage(20);
        Assert.True(player.IsDead());
        Assert.False(loseView.activeSelf);

        player.FlushPendingDeathCallback();
        Assert.True(loseView.activeSelf);
    }

    [Fact]
    public void DoubleKnockoutAtRoundEndIsAWin()
    {
        StartRound();
        var player = Find<PlayerAttackControll>("Player");
        var enemy = Find<YankeeAttackCycle>("Enemy");
        // The enemy is held still and loses its revive stock, so its HP can really reach 0 at the
        // round's end.
        enemy.SetActionActive(false);
        enemy.SetKonjouStock(0);
        // 20 - 19 and the enemy's 16 - 15 leave both sides on 1 HP, so each needs only one more
        // point.
        player.TakeDamage(19);
        enemy.TakeDamage(15);
        player.AccumulateSkillValues(3, 0); // the enemy guarded 2 as the round opened
        // Attack 1 against the player's guard 0 takes the player's last point, and attack 3 less
        // the enemy's guard 2 takes the enemy's.
        enemy.AccumulateSkillValues(1, 0);

        // Both last hits land while the deaths are held; the round end then judges the enemy's first.
        Host.Run(Scenes.BattleDuration + 5f);
        // Both are dead, yet WinView shows and LoseView does not.
        Assert.True(player.IsDead() && enemy.IsDead());
        Assert.True(Host.Find("WinView").activeSelf);
        Assert.False(Host.Find("LoseView").activeSelf);
    }

    [Theory]
    [InlineData(false, "aoi_low_damage", "aoi_low_normal", "aoi_low_damage")]
    [InlineData(true, "aoi_middle_damage", "aoi_middle_normal", "aoi_low_damage")]
    public void PortraitFollowsHpBand(bool threeStage, string halfDamaged, string halfIdle, string zeroDamaged)
    {
        StartBattle("BattlePlayerNo", 1, "BattleEnemyNo", 101);
        var gc = Find<GameController>("GameController");
        // The flag is set on the character data before the first frame, so the player reads it
        // when it sets up.
        Get<BattleCharacterDataList>(gc, "characterDataList").GetCharacterById(1).useThreeStageHpSprite = threeStage;
        Host.Step(Frame);
        var player = Find<PlayerAttackControll>("Player");
        Image portrait = Find<Image>("PlayerPortrait");

        player.TakeDamage(9); // 11/20
        Assert.Equal("aoi_damage", portrait.sprite.name);
        player.TakeDamage(1); // 10/20: exactly half is already the lower band
        Assert.Equal(halfDamaged, portrait.sprite.name);
        // Ending the damage animation keeps the HP band and swaps the damaged face for the idle
        // one.
        player.OnDamageAnimationEnd();
        Assert.Equal(halfIdle, portrait.sprite.name);
        player.TakeDamage(10); // 0/20
        Assert.Equal(zeroDamaged, portrait.sprite.name);
    }

    [Fact]
    public void HpGaugeEasesTowardStackedTarget()
    {
        BootPlayer();
        var gauge = Find<HpGuage>("PlayerHP");
        Image fill = Get<Image>(gauge, "guage");
        // Lets the gauge settle full before the hits.
        Host.Run(1.1f);
        Assert.Equal(1f, fill.fillAmount);

        gauge.Damage(0.3f);
        gauge.Damage(0.3f); // hits stack on the target, not on what is drawn
        Assert.Equal(0.4f, gauge.GetParam(), 4);
        Host.Run(0.25f);
        // After 0.25 s the drawn fill has fallen 0.25; the next 0.5 s brings it to 0.4, and it
        // stops there rather than passing the target.
        Assert.Equal(0.75f, fill.fillAmount, 3);
        Host.Run(0.5f);
        Assert.Equal(0.4f, fill.fillAmount, 4);

        // A hit larger than what is left clamps the target at 0.
        gauge.Damage(1f);
        Assert.Equal(0f, gauge.GetParam());
    }

    [Theory]
    [InlineData(0, 50, false, "stock_1", "gauge_0", 0.5f)]
    [InlineData(2, 30, true, "stock_2", "gauge_2", 0.3f)]
    [InlineData(3, 40, true, "stock_3", "gauge_2", 1f)]
    public void HissatuGaugeShowsStocks(int stocks, int value, bool lit, string number, string bar, float fill)
    {
        BootPlayer();
        var gauge = Find<HissatuGuage>("PlayerHissatu");
        gauge.SetGuage(value, stocks);

        Assert.Equal(lit, Find<Image>("Canvas/HUD/PlayerHissatu/Fire").enabled);
        Image stock = Find<Image>("Canvas/HUD/PlayerHissatu/Stock");
        Assert.Equal(lit, stock.enabled);
        Assert.Equal(number, stock.sprite.name);
        Image barImage = Find<Image>("Canvas/HUD/PlayerHissatu/Bar");
        Assert.Equal(bar, barImage.sprite.name);
        Assert.Equal(fill, barImage.fillAmount, 4);
    }

    [Fact]
    public void TimedFaceChangeGoesBackToTheFirstSprite()
    {
        BootPlayer();
        // Index 2 shows stock_3; it is still there at 0.4 s, and by 0.6 s the image is back on its
        // first sprite, stock_1.
        Get<ImageChange>(Find<HissatuGuage>("PlayerHissatu"), "numberImage").ChangeFace(2);
        Host.Run(0.4f);
        Assert.Equal("stock_3", Play.Sprite("Canvas/HUD/PlayerHissatu/Stock"));
        Host.Run(0.2f);
        Assert.Equal("stock_1", Play.Sprite("Canvas/HUD/PlayerHissatu/Stock"));
    }

    [Fact]
    public void TimeGaugeFillsLineSegmentsAndCircle()
    {
        BootPlayer();
        var time = Find<TimeGuageController>("TimeGuage");
        float[] Fills() => new[] { "TimeLine/Down", "TimeLine/Side", "TimeLine/Up", "Circle/Fill" }
            .Select(n => Find<Image>("Canvas/HUD/TimeGuage/" + n).fillAmount).ToArray();

        // The expected values fit a line split into Down over 0–0.2, Side over 0.2–0.8 and Up over
        // 0.8–1, with a circle of 0.25 + 0.75 × param (0.1 gives 0.325).
        time.SetParam(0.1f);
        Assert.Equal(new[] { 0.5f, 0f, 0f, 0.325f }, Fills(), new Near());
        time.SetParam(0.5f);
        Assert.Equal(new[] { 1f, 0.5f, 0f, 0.625f }, Fills(), new Near());
        time.SetParam(0.9f);
        Assert.Equal(new[] { 1f, 1f, 0.5f, 0.925f }, Fills(), new Near());
    }

    /// <summary>
    /// Two floats match when they differ by less than 1e-4; every hash is 0, so only Equals
    /// decides.
    /// </summary>
    private sealed class Near : System.Collections.Generic.IEqualityComparer<float>
    {
        public bool Equals(float a, float b) => System.Math.Abs(a - b) < 1e-4f;
        public int GetHashCode(float f) => 0;
    }
}
