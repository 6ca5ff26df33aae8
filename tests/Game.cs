using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Boots the game as the host does, runs typed commands, and watches the log: a test fails on a
/// logged exception.
/// </summary>
public static class Game
{
    static readonly List<string> exceptions = new List<string>();

    public static void WatchLog()
    {
        Application.logMessageReceived += (condition, stackTrace, type) =>
        {
            if (type == LogType.Exception)
            {
                exceptions.Add(condition);
            }
        };
    }

    public static void Boot()
    {
        WatchLog();
        Host.LoadBootScene();
        Engine.RunUntilIdle(Host.IdleSeconds);
    }

    public static void Run(string command)
    {
        Host.Command(command);
        Engine.RunUntilIdle(Host.IdleSeconds);
    }

    public static bool SceneLoaded(string name)
    {
        return SceneManager.GetSceneByName(name).isLoaded;
    }

    public static void AssertNoException()
    {
        Assert.Empty(exceptions);
    }
}
