using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host example. It does the engine's part of starting the game: it loads the boot scene with
/// the scripts that scene holds, runs the frame loop, and reads typed commands, one a line:
/// "Type.Method arg..." calls a public method of the active component of that type, as a button
/// wired in a scene would; "screen" prints the loaded scenes and the text on screen; "quit" quits.
/// </summary>
public static class Host
{
    /// <summary>
    /// Simulated seconds the frame loop may run after a command before it gives up waiting for the
    /// game to go idle.
    /// </summary>
    public const float IdleSeconds = 120f;

    public static int Main(string[] args)
    {
        LoadBootScene();
        Engine.RunUntilIdle(IdleSeconds);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0)
            {
                continue;
            }
            if (line == "quit")
            {
                break;
            }
            if (line == "screen")
            {
                Console.WriteLine(Screen());
                continue;
            }
            Command(line);
            Engine.RunUntilIdle(IdleSeconds);
        }

        Engine.Quit();
        return 0;
    }

    /// <summary>
    /// The boot scene "init" and the scripts it holds: Init starts the game; TutorialManager,
    /// deltaDNA, FacebookIntegration and RateRequest sit beside it, as no code creates them.
    /// </summary>
    public static void LoadBootScene()
    {
        SceneManager.LoadScene("init");
        Engine.Step();

        new GameObject("Init").AddComponent<Init>();
        new GameObject("TutorialManager").AddComponent<TutorialManager>();
        new GameObject("deltaDNA").AddComponent<deltaDNA>();
        new GameObject("FacebookIntegration").AddComponent<FacebookIntegration>();
        new GameObject("RateRequest").AddComponent<RateRequest>();
    }

    /// <summary>
    /// Runs "Type.Method arg..." on the active component of that type (a static method needs none);
    /// when the scene holds none, one is added on a new GameObject, as the scene would have held it.
    /// </summary>
    public static void Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        int dot = words[0].LastIndexOf('.');
        if (dot < 0)
        {
            Console.WriteLine("unknown command: " + line);
            return;
        }

        string typeName = words[0].Substring(0, dot);
        string methodName = words[0].Substring(dot + 1);
        Type type = typeof(Init).Assembly.GetType(typeName);
        if (type == null || !typeof(MonoBehaviour).IsAssignableFrom(type))
        {
            Console.WriteLine("no component type " + typeName);
            return;
        }

        string[] args = words.Skip(1).ToArray();
        MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length >= args.Length
                && m.GetParameters().Skip(args.Length).All(p => p.IsOptional));
        if (method == null)
        {
            Console.WriteLine("no method " + methodName + " with " + args.Length + " arguments on " + typeName);
            return;
        }

        MonoBehaviour component = method.IsStatic ? null : FindComponent(type) ?? (MonoBehaviour)new GameObject(typeName).AddComponent(type);
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
        }

        try
        {
            object result = method.Invoke(component, values);
            if (result is IEnumerator routine && component != null)
            {
                component.StartCoroutine(routine);
            }
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }

    /// <summary>
    /// The first active component of that type in the loaded scenes, or null.
    /// </summary>
    public static MonoBehaviour FindComponent(Type type)
    {
        MethodInfo find = typeof(UnityEngine.Object).GetMethods(BindingFlags.Public | BindingFlags.Static)
            .First(m => m.Name == "FindObjectsOfType" && m.IsGenericMethod && m.GetParameters().Length == 0);
        Array found = (Array)find.MakeGenericMethod(type).Invoke(null, null);
        foreach (MonoBehaviour component in found)
        {
            if (component.enabled && component.gameObject.activeInHierarchy)
            {
                return component;
            }
        }
        return null;
    }

    static object Convert(string text, Type type)
    {
        if (type.IsEnum)
        {
            return Enum.Parse(type, text, true);
        }
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// What the screen shows: the loaded scenes, then the text of every active Text.
    /// </summary>
    public static string Screen()
    {
        List<string> scenes = new List<string>();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            scenes.Add(SceneManager.GetSceneAt(i).name);
        }

        List<string> lines = new List<string> { "scenes: " + string.Join(", ", scenes) };
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            if (text.enabled && text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text))
            {
                lines.Add("text: " + text.text);
            }
        }
        return string.Join(Environment.NewLine, lines);
    }
}
