// Host stand-in (Unity's part): the program that starts the game. It sets the data folder and the
// screen, calls the game's [RuntimeInitializeOnLoadMethod] methods, loads the first scene (Login,
// or --scene NAME), then runs frames at a fixed step in real time and carries out the commands
// typed on stdin, or read from a file given as an argument.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string scene = "Login";
        string data = Environment.GetEnvironmentVariable("PLAYER_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".arithmetic-cards");
        string script = null;
        int width = 1920;
        int height = 1080;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--scene":
                    scene = args[++i];
                    break;
                case "--data":
                    data = args[++i];
                    break;
                case "--url":
                    // Unity's Application.absoluteURL is read-only; this stub lets the --url
                    // option set it.
                    Application.absoluteURL = args[++i];
                    break;
                case "--screen":
                    string[] size = args[++i].Split('x');
                    width = int.Parse(size[0]);
                    height = int.Parse(size[1]);
                    break;
                default:
                    script = args[i];
                    break;
            }
        }

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            TextReader reader = script == null ? Console.In : File.OpenText(script);
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        Start(data, width, height, scene);
        var commands = new Commands();
        IEnumerator<bool> running = null;
        Stopwatch clock = Stopwatch.StartNew();
        for (long frame = 1; !Host.quitRequested; frame++)
        {
            if (running == null && lines.TryTake(out string line))
            {
                running = commands.Run(line).GetEnumerator();
            }
            else if (running == null && lines.IsCompleted)
            {
                break;
            }
            try
            {
                if (running != null && !running.MoveNext())
                {
                    running = null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("player: " + e.Message);
                running = null;
            }
            Host.RunFrame();
            int ahead = (int)(frame * Host.frameSeconds * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0)
            {
                Thread.Sleep(ahead);
            }
        }
        Host.Quit();
        return 0;
    }

    // What Unity does before the first frame: the assets, the early initializers, the first scene
    public static void Start(string dataFolder, int width, int height, string scene)
    {
        Host.Start(dataFolder, width, height);
        Host.sceneBuilder = Scenes.Build;
        Assets.Make();
        RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
        Host.LoadScene(scene);
        RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
    }

    /// <summary>
    /// Only the BeforeSceneLoad and AfterSceneLoad passes run, both from Start. Unity also has the
    /// SubsystemRegistration, AfterAssembliesLoaded and BeforeSplashScreen load types, whose
    /// methods this stub never calls.
    /// </summary>
    private static void RunInitializers(RuntimeInitializeLoadType when)
    {
        foreach (Type type in typeof(GameManager).Assembly.GetTypes())
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                if (attribute != null && attribute.loadType == when)
                {
                    method.Invoke(null, null);
                }
            }
        }
    }
}
