/*
 * Keeps one sound library alive across scene loads and answers clip requests by sound type and
 * character. RequestSound passes the request to the surviving instance. FindSound sends each type
 * to its own lookup, which builds a match test from the character's armour, weapon, held item or
 * movement state. The shared matcher then filters the inspector list and picks one match at
 * random. A missing manager, an unhandled type or no match gives null.
 */
using System.Collections.Generic;
using UnityEngine;


public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// The first Awake claims this slot. Any later copy, such as one in a reloaded scene, destroys
    /// itself, so the inspector list of the first copy is the one that is used.
    /// </summary>
    private static SoundManager instance;

    [SerializeField]
    public List<SoundEffect> effects;

	// Use this for initialization
	void Awake ()
    {
        // Unity's object-to-bool test also treats a destroyed instance as absent, so a new manager
        // can take over after one is destroyed.
        if (!instance)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
            Destroy(gameObject);
	}

    /// <summary>
    /// Only Fall can be requested without a character. The hit, footstep, fire and attack lookups
    /// all read fields of the character they are given.
    /// </summary>
    public static AudioClip RequestSound(SoundType type, Character character = null)
    {
        if (instance)
            return instance.FindSound(type, character);

        return null;
    }

    private AudioClip FindSound(SoundType type, Character character)
    {
        switch(type)
        {
            case SoundType.Hit:
                return FindHitSound(character);
            case SoundType.Fall:
                return FindFallSound(character);
            case SoundType.FootstepLeft:
                return FindFootstepSound(character, SoundType.FootstepLeft);
            case SoundType.FootstepRight:
                return FindFootstepSound(character, SoundType.FootstepRight);
            case SoundType.Fire:
                return FindFireSound(character);
            case SoundType.Attack:
                return FindAttackSound(character);
            default:
                return null;
        }
    }

    private AudioClip FindHitSound(Character character)
    {
        string armourTag = GetArmourType(character);
        // The armour tag comes from the character being hit, and the weapon tag from the active
        // item of its enemy. A hit clip must carry both tags, for example "medium" plus the
        // attacker's weapon type.
        string weaponTag = character.enemy.ActiveItem.GetItemType();

        return FindSound(x => x.type == SoundType.Hit && x.tags.Contains(armourTag) && x.tags.Contains(weaponTag));
    }

    private AudioClip FindFallSound(Character character)
    {
        return FindSound(x => x.type == SoundType.Fall);
    }

    private AudioClip FindFootstepSound(Character character, SoundType type)
    {
        // A charging character, or one whose last move was at Run rate, gets "run" clips; any
        // other gets "walk".
        string tag = character.charging || character.lastMoveRate == MoveRate.Run ? "run" : "walk";

        return FindSound(x => x.type == type && x.tags.Contains(tag));
    }

    private AudioClip FindFireSound(Character character)
    {
        // The fire clip is chosen by the type of the ranged item in the left-hand slot.
        RangedItem item = character.GetSlotRangeItem(ItemSlot.LeftHand);
        return FindSound(x => x.type == SoundType.Fire && x.tags.Contains(item.GetItemType()));
    }

    private AudioClip FindAttackSound(Character character)
    {
        string weaponTag = character.ActiveItem.GetItemType();
        return FindSound(x => x.type == SoundType.Attack && x.tags.Contains(weaponTag));
    }

    private AudioClip FindSound(System.Predicate<SoundEffect> match)
    {
        List<SoundEffect> list = effects.FindAll(match);

        // If the match list is empty, or the random index equals the count, the bounds check below
        // returns null instead of throwing.
        int random = RandomUtil.Range(0, list.Count);

        // A null entry at the chosen index gives null; no other entry is tried.
        if(random < list.Count && list[random])
            return list[random].clip;

        return null;
    }

    /// <summary>
    /// Armour item types map to "light", "medium" or "heavy". No character, an empty armour slot or
    /// an unknown type gives "unarmoured".
    /// </summary>
    private string GetArmourType(Character character)
    {
        if(character && character.GetSlotItem(ItemSlot.Armour) != null)
        {
            Item armourItem = character.GetSlotItem(ItemSlot.Armour);

            switch (armourItem.GetItemType())
            {
                case "lightarmour":
                    return "light";
                case "mediumarmour":
                    return "medium";
                case "heavyarmour":
                    return "heavy";
            }
        }

        return "unarmoured";
    }
}
