/*
 * On Show, if the parent character has used "human_arrows", spawns the particle prefab once under
 * start and reactivates it on later calls. The character is looked up once and then cached.
 */
using UnityEngine;

public class HuntingArrowsEffect : WeaponEffect
{
	public GameObject prefab;
	public Transform start;

	private GameObject particle;
	private Character character;

	public override void Show()
	{
		if (!character)
			character = GetComponentInParent<Character>();

		if (character.usedItems.Contains("human_arrows"))
		{
			if (!particle)
			{
				particle = Instantiate(prefab, start, false);
			}

			particle.SetActive(true);
		}
	}
}
