using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine is static state, so the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts a scene as the player does, in a data folder emptied for each test, runs frames and
// carries out the player's commands; the console is kept so tests can read what the game logged
public static class Play
{
    public static readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
    public static StringWriter console;

    public static void Start(string scene, Action before = null, int width = 1920, int height = 1080)
    {
        if (Directory.Exists(dataFolder))
        {
            Directory.Delete(dataFolder, true);
        }
        Directory.CreateDirectory(dataFolder);
        // after the folder is emptied, so the last test's PlayerPrefs are not read back
        Host.Reset();
        console = new StringWriter();
        Console.SetOut(console);
        // the data folder is set before the test's own PlayerPrefs are written
        Host.Start(dataFolder, width, height);
        before?.Invoke();
        Program.Start(dataFolder, width, height, scene);
        Frames(0.1f);
    }

    public static void Frames(float seconds)
    {
        for (float t = 0; t < seconds; t += Host.frameSeconds)
        {
            Host.RunFrame();
        }
    }

    // Frames in real time until the condition holds, for replies from the stand-in servers
    public static void Until(Func<bool> condition, float timeoutSeconds = 10f)
    {
        DateTime end = DateTime.Now.AddSeconds(timeoutSeconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < end, "timed out; console:\n" + console);
            Host.RunFrame();
            Thread.Sleep(5);
        }
    }

    public static void Do(params string[] lines)
    {
        var commands = new Commands();
        foreach (string line in lines)
        {
            foreach (bool step in commands.Run(line))
            {
                Host.RunFrame();
            }
            Host.RunFrame();
        }
    }

    public static GameObject Find(string path)
    {
        return Commands.Find(path);
    }

    public static string Text(string path)
    {
        GameObject go = Find(path);
        return go.GetComponent<TMPro.TMP_InputField>()?.text ?? go.GetComponent<TMPro.TMP_Text>().text;
    }
}
