using UnityEngine;
using Xunit;

public class SmokeTest
{
    [Fact]
    public void RoundOneOpensInput()
    {
        TestGame.StartRound();
        Assert.Contains("GONG", TestGame.Audio.PlayedSfx);
        Assert.True(TestGame.Get<bool>(TestGame.Find<CommandManager>("CommandManager"), "inputActive"));
    }
}
