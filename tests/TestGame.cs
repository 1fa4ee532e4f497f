// Shared helpers for the tests: boot the game as example/ does, load a scene, step frames, type keys
// and read what the game shows or logs. Host state is static, so tests run one at a time.
using System;
using System.IO;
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

    /// <summary>Whether CommandManager takes the player's arrow keys.</summary>
    public static bool InputActive => Inspector.Get<bool>(Find<CommandManager>("CommandManager"), "inputActive");
}

/// <summary>Shared steps and screen reads of the job tests (tests/*JobTests.cs).</summary>
public static class Play
{
    /// <summary>An object by path: the first name anywhere, each next name anywhere under the one before.</summary>
    public static GameObject Go(string path)
    {
        string[] names = path.Split('/');
        GameObject go = Host.Find(names[0]);
        for (int i = 1; i < names.Length && go is not null; i++) go = Below(go.transform, names[i]);
        return go ?? throw new ArgumentException($"no object '{path}'");
    }

    /// <summary>The first object of that name under t, at any depth.</summary>
    public static GameObject Below(Transform t, string name)
    {
        foreach (Transform child in t)
            if (child.gameObject.name == name) return child.gameObject;
        foreach (Transform child in t)
            if (Below(child, name) is GameObject found) return found;
        return null;
    }

    public const KeyCode Up = KeyCode.UpArrow, Down = KeyCode.DownArrow, Left = KeyCode.LeftArrow, Right = KeyCode.RightArrow;

    // The arrows of player 1's commands (PlayerCommandList.json).
    public static readonly KeyCode[] Jab = { Right, Right }, Straight = { Left, Right, Right },
        LowKick = { Down, Right, Down, Right }, Guard = { Down, Down }, Kiai = { Up, Down, Up },
        Senpuuken = { Up, Up, Down, Down }, Tekken = { Left, Right, Left, Right, Up };

    public static T Get<T>(string path) where T : Component => Go(path).GetComponent<T>();
    public static bool Shown(string path) => Go(path).activeInHierarchy;
    public static string Sprite(string path) => Get<UnityEngine.UI.Image>(path).sprite?.name;
    public static string Text(string path) => Get<TMPro.TextMeshProUGUI>(path).text;

    public static PlayerAttackControll Hero => TestGame.Find<PlayerAttackControll>("Player");
    public static YankeeAttackCycle Rival => TestGame.Find<YankeeAttackCycle>("Enemy");

    /// <summary>The player's command panel that shows the skill of that title.</summary>
    public static GameObject Panel(string title)
    {
        foreach (string area in new[] { "NormalSkills", "SpecialSkills" })
            foreach (Transform panel in Go(area).transform)
                if (Title(panel) == title) return panel.gameObject;
        throw new ArgumentException($"no panel '{title}'");
    }

    /// <summary>Titles of the panels under NormalSkills or SpecialSkills, in order, space-separated.</summary>
    public static string Panels(string area)
    {
        var titles = new System.Collections.Generic.List<string>();
        foreach (Transform panel in Go(area).transform) titles.Add(Title(panel));
        return string.Join(" ", titles);
    }

    private static string Title(Transform panel) => Below(panel, "SkillName").GetComponent<TMPro.TextMeshProUGUI>().text;

    /// <summary>A part of the player's command panel of that title (SkillName, RecastTime, Arrows, NotActive...).</summary>
    public static GameObject PanelPart(string title, string part) => Below(Panel(title).transform, part);

    /// <summary>The panel is greyed out (its NotActive cover shows).</summary>
    public static bool Greyed(string title) => PanelPart(title, "NotActive").activeSelf;

    /// <summary>Types a command's arrows, then waits out the 1 s pause that follows a success.</summary>
    public static void Use(params KeyCode[] keys)
    {
        TestGame.Type(keys);
        Host.Run(1.1f);
    }

    /// <summary>Steps frames until done() holds; fails after maxSeconds.</summary>
    public static void RunUntil(Func<bool> done, float maxSeconds, string what)
    {
        for (float t = 0; !done(); t += TestGame.Frame)
        {
            Assert.True(t < maxSeconds, $"{what} did not happen within {maxSeconds} s");
            Host.Step(TestGame.Frame);
        }
    }
}
