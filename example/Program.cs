// The host: boots the game (Scenes.Boot) and plays it from input lines on standard input, stepping
// the stand-in player loop at 60 frames per second of game time. Each line is echoed with the game
// time before it runs. '#' starts a comment; the end of input ends the program.
//   wait SECONDS | key KEYCODE | mouse X Y | click | show | set NAME VALUE | adv SCRIPT
//   auto on|off | skip on|off | scene NAME
using System;
using System.Globalization;
using Naninovel;
using UnityEngine;

public static class Program
{
    private const float Frame = 1f / 60;

    public static int Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Scenes.Boot();
        string line;
        int lineNo = 0;
        while ((line = Console.In.ReadLine()) != null)
        {
            lineNo++;
            int hash = line.IndexOf('#');
            string text = (hash >= 0 ? line.Substring(0, hash) : line).Trim();
            if (text.Length == 0) continue;
            Console.Out.WriteLine(string.Format(CultureInfo.InvariantCulture, "> [{0:F2}s] {1}", Time.time, text));
            try
            {
                Run(text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            }
            catch (FormatException e)
            {
                Console.Error.WriteLine($"line {lineNo}: {e.Message}");
                return 1;
            }
        }
        return 0;
    }

    private static void Run(string[] words)
    {
        string arg = words.Length > 1 ? words[1] : null;
        switch (words[0])
        {
            case "wait":
                Host.Run(Number(arg), Frame);
                break;
            case "key":
                if (!Enum.TryParse(arg, true, out KeyCode key)) throw new FormatException($"unknown key '{arg}'");
                Host.PressKey(key);
                Host.Step(Frame);
                break;
            case "mouse":
                if (words.Length < 3) throw new FormatException("mouse needs X and Y");
                Host.SetMousePosition(Number(words[1]), Number(words[2]));
                Host.Step(Frame);
                break;
            case "click":
                Host.Click();
                Host.Step(Frame);
                break;
            case "show":
                Console.Out.Write(Host.Dump());
                break;
            case "set":
                if (words.Length < 3) throw new FormatException("set needs NAME and VALUE");
                Engine.GetService<ICustomVariableManager>().TrySetVariableValue(words[1], Value(string.Join(" ", words, 2, words.Length - 2)));
                break;
            case "adv":
                AdvController.Instance.ReqestAdv(arg ?? throw new FormatException("adv needs a script name"));
                break;
            case "auto":
                Engine.GetService<IScriptPlayer>().SetAutoPlayEnabled(OnOff(arg));
                break;
            case "skip":
                Engine.GetService<IScriptPlayer>().SetSkipEnabled(OnOff(arg));
                break;
            case "scene":
                Host.LoadSceneNow(arg ?? throw new FormatException("scene needs a name"));
                break;
            default:
                throw new FormatException($"unknown command '{words[0]}'");
        }
    }

    private static float Number(string s)
    {
        if (s == null || !float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            throw new FormatException($"'{s}' is not a number");
        return value;
    }

    private static bool OnOff(string s) => s == "on" ? true : s == "off" ? false : throw new FormatException("expected on or off");

    /// <summary>A value as @set would give it: a number, true/false, or else the text (quotes removed).</summary>
    private static object Value(string s)
    {
        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
        if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
        if (bool.TryParse(s, out bool b)) return b;
        return s.Trim('"');
    }
}
