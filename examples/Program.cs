using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A scene that the example builds in code, as a Unity scene would hold it.
/// </summary>
public interface IExampleScene
{
    /// <summary>Creates the scene's objects, components and inspector values.</summary>
    void Build();

    /// <summary>Carries out a typed command; false when the scene does not know it.</summary>
    bool Command(string[] words);

    /// <summary>Prints what the screen shows.</summary>
    void Print(TextWriter output);
}

/// <summary>
/// Does the engine's part: builds the scene named by the first argument, runs frames, feeds the
/// commands typed on stdin and prints what the screen would show after each.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        IExampleScene scene = null;
        switch (args.Length > 0 ? args[0] : "")
        {
            case "catapult": scene = new CatapultScene(); break;
            case "ui": scene = new UiScene(); break;
            case "idle": scene = new IdleScene(); break;
            case "standalone": scene = new StandaloneScene(); break;
        }

        if (scene == null)
        {
            Console.Error.WriteLine("usage: dotnet run --project examples -- catapult|ui|idle|standalone");
            return 2;
        }

        Run(scene, Console.In, Console.Out);
        return 0;
    }

    /// <summary>
    /// Builds the scene, runs its first frame, then reads commands until "quit" or the end of the
    /// input. "wait SECONDS" runs frames for that much game time; every other command goes to the
    /// scene. The log of each step is printed after the screen.
    /// </summary>
    public static void Run(IExampleScene scene, TextReader input, TextWriter output)
    {
        scene.Build();
        Engine.Frame();
        Show(scene, output);

        string line;
        while ((line = input.ReadLine()) != null)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }
            output.WriteLine("> " + line.Trim());
            if (words[0] == "quit")
            {
                break;
            }
            if (words[0] == "wait" && words.Length > 1)
            {
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
            }
            else if (!scene.Command(words))
            {
                output.WriteLine("unknown command: " + line.Trim());
                continue;
            }
            Show(scene, output);
        }
        Engine.Quit();
    }

    /// <summary>Sets a private [SerializeField] field, as the inspector does.</summary>
    public static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    private static void Show(IExampleScene scene, TextWriter output)
    {
        scene.Print(output);
        foreach (var entry in Engine.Log)
        {
            output.WriteLine("  log: " + entry);
        }
        Engine.Log.Clear();
    }
}
