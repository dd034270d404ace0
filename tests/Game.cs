using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One run of the game from the start, as the host runs it, in an empty save folder of its own;
/// Run types host commands and returns what they printed.
/// </summary>
public sealed class Game : IDisposable
{
    readonly string folder = Path.Combine(Path.GetTempPath(), "flipper-test-" + Guid.NewGuid().ToString("N"));
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();

    /// <summary>prepare runs in the empty save folder before the scene is built (PlayerPrefs, a save).</summary>
    public Game(int seed = 1, Action prepare = null)
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
        UnityEngine.Random.InitState(seed);
        prepare?.Invoke();
        Console.SetOut(output);
        Host.Start();
    }

    public static Gameplay G => Gameplay.instance;

    public string Run(params string[] lines)
    {
        output.GetStringBuilder().Clear();
        foreach (var line in lines) Host.Execute(line);
        return output.ToString();
    }

    public static GameObject Find(string path) => Host.Find(path);

    public static T Get<T>(string path) => Host.Find(path).GetComponent<T>();

    public static int Count(string tag) => GameObject.FindGameObjectsWithTag(tag).Length;

    /// <summary>Plays level 1 until its ball is in play.</summary>
    public string Play() => Run("click Canvas/MainMenu/Button_Play", "wait 3");

    public void Dispose()
    {
        Console.SetOut(console);
        if (Directory.Exists(folder)) Directory.Delete(folder, true);
    }
}
