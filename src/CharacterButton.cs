/*
 * List button for one character. Init shows the name, the leader mark and a status of Wounded for
 * any injury above zero, otherwise Available. Click stores the data as
 * MenuSystem.SelectedCharacter and then passes this object to the MenuPanel, so SetMenuPanel must
 * be called before Click.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterButton : MonoBehaviour
{
	public Text text;
	public Image select;
	public Image image;
	public Image leader;
	public Text status;
	public Color normal;
	public Color active;
	public Color wounded;
	public CharacterData data;

	MenuPanel menuPanel;

	void Awake()
	{

	}

	public void SetMenuPanel(MenuPanel panel)
	{
		menuPanel = panel;
	}

	public void Click()
	{
		MenuSystem.SelectedCharacter = data;
		menuPanel.Select(gameObject);
	}

	public void AddToWarband()
	{

	}

	public void RemoveFromWarband()
	{

	}

	public void Init(CharacterData data)
	{
		this.data = data;
		text.text = data.GetName();

		if (image != null)
		{
			image.enabled = false;
		}

		if (leader != null)
		{
			leader.gameObject.SetActive(data.leader);
		}

		if (status != null)
		{
			if (data.injury > 0)
			{
				status.text = "Wounded";
				status.color = wounded;
			}
			else
			{
				status.text = "Available";
				status.color = normal;
			}
		}
    }

	public void Refresh()
	{
		text.text = data.name;
	}
}
