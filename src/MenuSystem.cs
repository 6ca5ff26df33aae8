/*
 * Maps each menu screen name to the diorama loaded with it and keeps one persistent MenuSystem
 * holding a back stack and the selected character. LoadMenuScreen records the currently loaded
 * menu scene before loading another, and PreviousScreen pops that record, falling back to the main
 * menu when the stack is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MenuScreenSettings
{
	public string name;
	public string diorama;
}

public class MenuSystem : MonoBehaviour {

	/// <summary>
	/// Screen names have to match scene names, since GetActiveMenuScreen compares them with loaded
	/// scenes.
	/// </summary>
	private static List<MenuScreenSettings> menuScreens = new List<MenuScreenSettings>()
	{
		new MenuScreenSettings()
		{
			name = "start",
			diorama = "road_to_mordheim_diorama"
		},
		new MenuScreenSettings()
		{
			name = "menu",
			diorama = "road_to_mordheim_diorama"
		},
		new MenuScreenSettings()
		{
			name = "load",
			diorama = "road_to_mordheim_diorama"
		},
		new MenuScreenSettings()
		{
			name = "options",
			diorama = "road_to_mordheim_diorama"
		},
		new MenuScreenSettings()
		{
			name = "credits",
			diorama = "road_to_mordheim_diorama"
		},
		new MenuScreenSettings()
		{
			name = "faction",
			diorama = "road_to_mordheim_diorama"
		},
		new MenuScreenSettings()
		{
			name = "warband",
			diorama = "sigmar_haven_diorama"
		},
		new MenuScreenSettings()
		{
			name = "roster",
			diorama = "woodland_hideout"
		},
		new MenuScreenSettings()
		{
			name = "campaign",
			diorama = "town_crier_diorama"
		},
		new MenuScreenSettings()
		{
			name = "equip",
			diorama = "woodland_hideout"
		},
		new MenuScreenSettings()
		{
			name = "shop",
			diorama = "store"
		},
		new MenuScreenSettings()
		{
			name = "hire",
			diorama = "inn"
		},
		new MenuScreenSettings()
		{
			name = "results",
			diorama = "woodland_hideout"
		},
		new MenuScreenSettings()
		{
			name = "history",
			diorama = "road_to_mordheim_diorama"
		},
		new MenuScreenSettings()
		{
			name = "intro",
			diorama = "road_to_mordheim_diorama"
		},
        // Hidden
        new MenuScreenSettings()
		{
			name = "iap_store",
			diorama = "fate_temple"
		}
    };

	private static MenuSystem instance;
	private Stack<string> menuStack = new Stack<string>();
	[HideInInspector]
	private CharacterData selectedCharacter;
    private bool initialised;

	public static CharacterData SelectedCharacter
	{
		get
		{
			return Instance.selectedCharacter;
		}
		set
		{
			Instance.selectedCharacter = value;
		}
	}

	/// <summary>
	/// Created on first access as a new GameObject; Init then keeps it across scene loads.
	/// </summary>
	public static MenuSystem Instance
    {
		get {
            return instance ?? (instance = new GameObject("MenuSystem").AddComponent<MenuSystem>());
		}
	}
	
	public void Init()
	{
		// The guard limits DontDestroyOnLoad to a single call.
		if (!initialised)
		{
			DontDestroyOnLoad(this.gameObject);
			initialised = true;
		}
	}

	private static MenuScreenSettings GetMenuScreen(string name)
	{
		for (int i = 0; i < menuScreens.Count; i++)
		{
			if (menuScreens[i].name == name)
			{
				return menuScreens[i];
			}
		}

		return null;
	}
	
	public static bool IsMenuScreen(string name)
	{
		for (int i = 0; i < menuScreens.Count; i++)
		{
			if (menuScreens[i].name == name)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Returns the first loaded scene listed in menuScreens, or an empty string when none is.
	/// </summary>
	public static string GetActiveMenuScreen()
	{
		for (int i = 0; i < SceneManager.sceneCount; i++)
		{
			Scene scene = SceneManager.GetSceneAt(i);

			if (IsMenuScreen(scene.name))
			{
				return scene.name;
			}
		}

		return string.Empty;
	}

	/// <summary>
	/// These static members read the instance field, not Instance, so they depend on Instance
	/// having been accessed first, as MenuScreen.Start does.
	/// </summary>
	public static void ClearMenuStack()
	{
		instance.menuStack.Clear();
	}

	public static void LoadMenuScreen(string name, bool record = true)
	{
		// With record false nothing is pushed, so PreviousScreen cannot return to the screen being
		// left.
		if (record)
		{
			string active = GetActiveMenuScreen();

			if (!string.IsNullOrEmpty(active))
			{
				instance.menuStack.Push(active);
			}
		}

		// GetMenuScreen returns null for a name not in menuScreens.
		MenuScreenSettings settings = GetMenuScreen( name );
		LevelManager.LoadMenu(settings.name, settings.diorama);
	}

    public static void PreviousScreen()
    {
        // For example, going from menu to load pushes menu; PreviousScreen pops it and reloads
        // menu with its diorama.
        MenuScreenSettings settings = GetMenuScreen(instance.menuStack.Count > 0 ? instance.menuStack.Pop() : "menu");
        LevelManager.LoadMenu(settings.name, settings.diorama);
    }

    /// <summary>
    /// Returns the top of the back stack without removing it, or an empty string when it is empty.
    /// </summary>
    public static string PeekMenuStack()
	{
		return (instance.menuStack.Count > 0 ? instance.menuStack.Peek() : string.Empty);
	}
}
