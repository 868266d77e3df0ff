// The start program: one player. It registers the scenes, loads "Menu" and runs the engine
// stand-in's frame loop at 25 frames a second, taking one typed command between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public const float FrameTime = 0.04f;

    public static void Main(string[] args)
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Start();
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        long frames = 0;
        float waitUntil = 0;
        while (!Engine.quit)
        {
            string line;
            if (Time.time >= waitUntil)
            {
                if (lines.TryTake(out line))
                    waitUntil = Time.time + Commands.Run(line);
                else if (lines.IsCompleted)
                    break;
            }
            Engine.Frame(FrameTime);
            frames++;
            int ahead = (int)(frames * FrameTime * 1000 - clock.ElapsedMilliseconds);
            if (ahead > 0)
                Thread.Sleep(ahead);
        }
        PhotonNetwork.Disconnect();
    }

    /// <summary>Registers the scenes and prefabs, loads the first scene (index 0) and runs the frame its Start methods run in.</summary>
    public static void Start()
    {
        Scenes.Register();
        Application.LoadLevel(0);
        Engine.Frame(FrameTime);
        Engine.Frame(FrameTime);
    }
}
