using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A game started through the host's Scene, with a fresh save folder, as a player runs it.</summary>
public sealed class Play : IDisposable
{
    public readonly List<string> Lines = new List<string>();
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "shake-test-" + Guid.NewGuid().ToString("N"));
    public Host Host;

    public Game Game { get { return Host.Game; } }
    public LevelManager Levels { get { return Host.Game.LevelManager; } }
    public Milkshake Shake { get { return Host.Game.Milkshake; } }

    /// <summary>Saves these keys (ints or strings) as an earlier session would have, before the start.</summary>
    public Play Saved(params object[] keysAndValues)
    {
        EngineHost.Reset();
        EngineHost.SaveFolder = Folder;
        for (int i = 0; i < keysAndValues.Length; i += 2)
        {
            if (keysAndValues[i + 1] is int) PlayerPrefs.SetInt((string)keysAndValues[i], (int)keysAndValues[i + 1]);
            else PlayerPrefs.SetString((string)keysAndValues[i], (string)keysAndValues[i + 1]);
        }
        return this;
    }

    public Play Start(string cloudFolder = null)
    {
        Lines.Clear();
        Host = new Host(Folder, cloudFolder, Lines.Add);
        return this;
    }

    /// <summary>Starts, ends the splash and the tutorial, and waits for the shake on the bar.</summary>
    public Play Begin(string cloudFolder = null)
    {
        Start(cloudFolder);
        Do("frames 120", "exit SplashFinish", "exit EnableGame", "frames 60");
        return this;
    }

    public Play Do(params string[] commands)
    {
        foreach (string command in commands) Host.Execute(command);
        return this;
    }

    public string State { get { return Host.State(); } }

    public bool Said(string prefix) { return Lines.Any(l => l.StartsWith(prefix)); }

    /// <summary>Frames until the condition holds (at most the given number).</summary>
    public bool Until(Func<bool> condition, int frames = 1200)
    {
        for (int i = 0; i < frames && !condition(); i++) EngineHost.Step();
        return condition();
    }

    /// <summary>Frames until the state line shows that text; the test fails if it never does.</summary>
    public void Wait(string state) { Assert.True(Until(() => State.Contains(state)), state); }

    public void Dispose()
    {
        EngineHost.Reset();
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
    }
}
