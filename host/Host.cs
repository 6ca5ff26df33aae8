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
/// The host example. It does the engine's and the device's part of starting the game: it loads a
/// build's first scene, runs the frame loop, and reads typed commands, one a line:
/// "Type.Method arg..." calls a public method of the active component of that type, as a button
/// wired in a scene would; "tap", "type" and "map" stand in for a tap on a button, typing into an
/// input field and a tap on the battlefield; "pause" and "resume" send the game to the background
/// and back; "screen" prints the loaded scenes and what is on screen; "quit" quits.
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
            Device(line);
            Engine.RunUntilIdle(IdleSeconds);
        }

        Engine.Quit();
        return 0;
    }

    /// <summary>
    /// A build's first scene, "logo": its LogoDisplay shows the logos and leads through the asset
    /// loader scene to "init". Each scene's objects are those inspector.json lists for it.
    /// </summary>
    public static void LoadBootScene()
    {
        SceneManager.LoadScene("logo");
        Engine.Step();
    }

    /// <summary>
    /// What the device does for a typed line: "tap words [#n]", "type field text", "map x z",
    /// "pause", "resume"; any other line is a command.
    /// </summary>
    public static void Device(string line)
    {
        string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 1 ? words[1].Trim() : "";
        try
        {
            switch (words[0])
            {
                case "tap":
                    Tap(rest);
                    break;
                case "type":
                    TypeText(rest);
                    break;
                case "map":
                    TapMap(rest);
                    break;
                case "pause":
                case "resume":
                    Engine.Pause(words[0] == "pause");
                    break;
                default:
                    Command(line);
                    break;
            }
        }
        catch (Exception e)
        {
            // What the game throws from a tap or a keystroke is logged, as the engine logs it, and play goes on.
            Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
        }
    }

    /// <summary>
    /// A tap on the active, interactable, visible Button whose object name or Text shows those words
    /// (else contains them): its onClick runs. Where several match, "#n" after the words picks the n-th.
    /// Where no button matches, a model of that name that takes taps (OnMouseUpAsButton) gets one.
    /// </summary>
    public static void Tap(string words)
    {
        int index = -1;
        int mark = words.LastIndexOf(" #", StringComparison.Ordinal);
        if (mark >= 0 && int.TryParse(words.Substring(mark + 2), out index))
        {
            words = words.Substring(0, mark).Trim();
        }
        List<Button> buttons = UnityEngine.Object.FindObjectsOfType<Button>()
            .Where(b => b.enabled && b.interactable && b.gameObject.activeInHierarchy && !FadedOut(b.transform)).ToList();
        List<Button> found = buttons.Where(b => Labels(b).Any(l => string.Equals(l, words, StringComparison.OrdinalIgnoreCase))).ToList();
        if (found.Count == 0)
        {
            found = buttons.Where(b => Labels(b).Any(l => l.IndexOf(words, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
        }
        if (found.Count == 0)
        {
            // A touch on a model that takes taps itself (a warrior in a diorama), by its object name.
            MonoBehaviour model = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(m => m.gameObject.activeInHierarchy
                && string.Equals(m.gameObject.name, words, StringComparison.OrdinalIgnoreCase) && m.GetType().GetMethod("OnMouseUpAsButton", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null);
            if (model != null)
            {
                model.SendMessage("OnMouseUpAsButton");
                return;
            }
        }
        if (found.Count > 1 && index < 0)
        {
            Console.WriteLine(found.Count + " buttons match, add #n to pick one: " + string.Join(", ", found.Select((b, i) => "#" + i + " " + Labels(b).Last())));
            return;
        }
        index = Math.Max(index, 0);
        if (index >= found.Count)
        {
            Console.WriteLine("no button " + words + (index > 0 ? " #" + index : ""));
            return;
        }
        found[index].onClick.Invoke();
    }

    /// <summary>A button's object name and the texts it shows.</summary>
    static IEnumerable<string> Labels(Button button)
    {
        yield return button.gameObject.name.Replace("(Clone)", "");
        foreach (Text text in button.GetComponentsInChildren<Text>())
        {
            if (!string.IsNullOrEmpty(text.text))
            {
                yield return text.text.Trim();
            }
        }
    }

    /// <summary>
    /// Typing into the active InputField of that object name: it gets the text, then its edit ends as
    /// a keyboard's would (onEndEdit).
    /// </summary>
    public static void TypeText(string line)
    {
        string[] words = line.Split(' ', 2);
        InputField field = UnityEngine.Object.FindObjectsOfType<InputField>()
            .FirstOrDefault(f => f.enabled && f.gameObject.activeInHierarchy && f.gameObject.name == words[0]);
        if (field == null)
        {
            Console.WriteLine("no input field " + words[0]);
            return;
        }
        field.text = words.Length > 1 ? words[1] : "";
        field.onEndEdit.Invoke(field.text);
    }

    /// <summary>
    /// A tap on the battlefield at x z: what a touch there hits (a warrior's collider, else the
    /// ground) reaches LocalPlayer.Pick, with the warrior's position or the ground's grid cell, as
    /// TargetPicker hands them on.
    /// </summary>
    public static void TapMap(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float x, z;
        LocalPlayer player = (LocalPlayer)FindComponent(typeof(LocalPlayer));
        if (words.Length != 2 || !float.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
            || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
        {
            Console.WriteLine("map takes a point: x z");
            return;
        }
        RaycastHit hit;
        if (player == null || !Physics.Raycast(new Ray(new Vector3(x, 100f, z), Vector3.down), out hit))
        {
            Console.WriteLine("no battlefield at " + x + " " + z);
            return;
        }
        Character character = hit.collider.gameObject.GetComponents<Character>().FirstOrDefault();
        if (character != null)
        {
            player.Pick(hit.collider, character.position);
        }
        else
        {
            player.Pick(null, Grid.GridPosition(hit.point));
        }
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
                && m.GetParameters().Skip(args.Length).All(p => p.IsOptional || typeof(Delegate).IsAssignableFrom(p.ParameterType)));
        if (method == null)
        {
            Console.WriteLine("no method " + methodName + " with " + args.Length + " arguments on " + typeName);
            return;
        }

        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        try
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : parameters[i].IsOptional ? parameters[i].DefaultValue : null;
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
        {
            Console.WriteLine("can't read the arguments of " + words[0] + ": " + e.Message);
            return;
        }

        MonoBehaviour component = method.IsStatic ? null : FindComponent(type) ?? AddToMenuScene(type);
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

    /// <summary>
    /// A new component of that type, in the menu scene loaded last (so it goes with that screen), else
    /// in the active scene.
    /// </summary>
    static MonoBehaviour AddToMenuScene(Type type)
    {
        GameObject obj = new GameObject(type.Name);
        for (int i = SceneManager.sceneCount - 1; i >= 0; i--)
        {
            if (MenuSystem.IsMenuScreen(SceneManager.GetSceneAt(i).name))
            {
                SceneManager.MoveGameObjectToScene(obj, SceneManager.GetSceneAt(i));
                break;
            }
        }
        return (MonoBehaviour)obj.AddComponent(type);
    }

    /// <summary>A typed argument: an enum by name, a colour as #RRGGBB, else by Convert.</summary>
    static object Convert(string text, Type type)
    {
        if (type.IsEnum)
        {
            return Enum.Parse(type, text, true);
        }
        if (type == typeof(Color))
        {
            if (text.Length != 7 || text[0] != '#')
            {
                throw new FormatException("a colour is typed as #RRGGBB");
            }
            int rgb = int.Parse(text.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f, 1f);
        }
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// What the screen shows: the loaded scenes, the text of every active Text not faded out, and on a
    /// map each warrior's side, name, position, wounds left and state and the loot lying there (standing in
    /// for the drawn battlefield).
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
            if (text.enabled && text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text) && !FadedOut(text.transform))
            {
                lines.Add("text: " + text.text);
            }
        }
        foreach (Character character in UnityEngine.Object.FindObjectsOfType<Character>())
        {
            if (character.gameObject.activeInHierarchy && character.player != null && character.data != null)
            {
                Vector3 p = character.position;
                // His wounds left of the health bar's full (the knock-down wounds counted in), as the bar fills them.
                StatLine stat = character.GetStatLine();
                lines.Add(string.Format(CultureInfo.InvariantCulture, "warrior: {0} {1} at {2:0.#} {3:0.#}, wounds {4}/{5}{6}{7}{8}",
                    character.player is LocalPlayer ? "yours" : "enemy", character.data.GetName(), p.x, p.z,
                    Math.Clamp(character.HitPoints + stat.KnockDownWounds, 0, stat.Wounds + stat.KnockDownWounds), stat.Wounds + stat.KnockDownWounds,
                    character.isOutOfAction() ? " (out of action)" : character.isStunned() ? " (stunned)" : "",
                    character.hiddenState != HiddenState.Visible ? " (hidden)" : "", character.player.ActivePlayer && character.player.ActiveCharacter == character ? " (acting)" : ""));
            }
        }
        foreach (Pickup pickup in UnityEngine.Object.FindObjectsOfType<Pickup>())
        {
            if (pickup.gameObject.activeInHierarchy)
            {
                Vector3 p = pickup.transform.position;
                lines.Add(string.Format(CultureInfo.InvariantCulture, "loot: {0} at {1:0.#} {2:0.#}", pickup.name.Replace("(Clone)", ""), p.x, p.z));
            }
        }
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>Whether a CanvasGroup above it has faded it out (alpha 0).</summary>
    static bool FadedOut(Transform transform)
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.gameObject.GetComponents<CanvasGroup>().FirstOrDefault();
            if (group != null && group.enabled && group.alpha <= 0f)
            {
                return true;
            }
            if (group != null && group.ignoreParentGroups)
            {
                break;
            }
        }
        return false;
    }
}
