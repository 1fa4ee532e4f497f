// Shared helpers for the tests: boot the game as example/ does, load a scene, step frames, type keys
// and read what the game shows or logs. Host state is static, so tests run one at a time.
using System;
using System.IO;
using System.Reflection;
using Naninovel;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    public const float Frame = 1f / 60;

    /// <summary>Seconds from loading Battle until round 1's input opens (fence, intro, command area).</summary>
    public const float ToRoundStart = 2.6f;

    private static StringWriter log;

    /// <summary>Boots as example/ does (fresh host and Naninovel, seeded Random) and starts capturing the log.</summary>
    public static void Boot()
    {
        log = new StringWriter();
        Console.SetOut(log);
        Scenes.Boot();
    }

    /// <summary>Boots, sets the story variables (name, value pairs) and loads Battle.</summary>
    public static void StartBattle(params object[] variables)
    {
        Boot();
        for (int i = 0; i + 1 < variables.Length; i += 2) Vars.TrySetVariableValue((string)variables[i], variables[i + 1]);
        Host.LoadSceneNow(Scenes.Battle);
    }

    /// <summary>Boots into Battle with player 1 against enemy 101 and runs until round 1's input opens.</summary>
    public static void StartRound(params object[] variables)
    {
        StartBattle(variables.Length > 0 ? variables : new object[] { "BattlePlayerNo", 1, "BattleEnemyNo", 101 });
        Host.Run(ToRoundStart);
    }

    /// <summary>Presses each key for one frame, in order.</summary>
    public static void Type(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
        {
            Host.PressKey(key);
            Host.Step(Frame);
        }
    }

    public static T Find<T>(string name) where T : Component => Host.Find(name).GetComponent<T>();

    public static ICustomVariableManager Vars => Engine.GetService<ICustomVariableManager>();
    public static IAudioManager Audio => Engine.GetService<IAudioManager>();
    public static IScriptPlayer Player => Engine.GetService<IScriptPlayer>();

    /// <summary>Everything logged since Boot.</summary>
    public static string Log => log.ToString();

    /// <summary>A private field's value, read as the inspector shows it.</summary>
    public static T Get<T>(object target, string fieldName)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new ArgumentException($"{target.GetType().Name} has no field '{fieldName}'");
    }
}
