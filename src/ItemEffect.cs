using UnityEngine;

public class ItemEffect : MonoBehaviour
{
	public GameObject consumePrefab;
	public GameObject activePrefab;

	private GameObject activeEffect;

	public void Consume(Character character)
	{
		var start = character.transform;
		var owner = character.player;

		// show consume effects on other players if they are seen
		if (consumePrefab)
		{
			// The consume burst plays once and is never stored, so Show and Hide do not affect it.
			if (owner.IsLocal || character.hiddenState == HiddenState.Visible)
			{
				Instantiate(consumePrefab, start, false);
			}
		}

		// show active effects on other players if they are seen
		if (activePrefab)
		{
			// Each Consume replaces the stored reference, so Show and Hide reach only the most
			// recent active effect.
			activeEffect = Instantiate(activePrefab, start, false);
			// Still created when unseen so a later Show can reveal it without instantiating again.
			activeEffect.SetActive(owner.IsLocal || character.hiddenState == HiddenState.Visible);
		}
	}

	public void Show()
	{
		if (activeEffect)
			activeEffect.SetActive(true);
	}

	public void Hide()
	{
		if (activeEffect)
			activeEffect.SetActive(false);
	}
}
