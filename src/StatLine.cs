/*
 * A character's stat block, kept as a list of ints. The position of each name in statStrings is
 * both the list index and the Characteristic number. The named properties read fixed indices. Load
 * copies values from a StatLineData, history adjustments included.
 */
using System.Collections.Generic;
using UnityEngine;

/*	Name:	StatLine
 *	Desc:	A list of stats implemented by all characters
 */

public class StatLine : MonoBehaviour
{
    /// <summary>
    /// Its length matches statStrings (11 entries). The properties and the Characteristic casts
    /// depend on the two keeping the same order.
    /// </summary>
    public List<int> _stats = new List<int>();

    public static List<string> statStrings = new List<string>()
    {
        "move",
        "weaponskill",
        "ballisticskill",
        "strength",
        "wounds",
        "initiative",
        "attacks",
        "leadership",
        "defence",
        "critical",
        "parry",
    };

    public bool CanRun = true;

    /// <summary>
    /// The constructor fills zeros so that every property index is valid before Load runs.
    /// </summary>
    public StatLine()
    {
        for (int i = 0; i < statStrings.Count; i++)
        {
            _stats.Add(0);
        }
    }

    public static Characteristic GetStatFromString(string val)
    {
        // IndexOf gives -1 for an unknown name, so an unknown string becomes (Characteristic)-1.
        // "move" gives 0 and "parry" gives 10.
        return (Characteristic)statStrings.IndexOf(val);
    }

    public static string GetStringFromStat(Characteristic id)
    {
        return statStrings[(int)id];
    }

    public int Move
    {
        get { return _stats[0]; }
        set { _stats[0] = value; }
    }

    public int WeaponSkill
    {
        get { return _stats[1]; }
        set { _stats[1] = value; }
    }

    public int BallisticSkill
    {
        get { return _stats[2]; }
        set { _stats[2] = value; }
    }

    public int Strength
    {
        get { return _stats[3]; }
        set { _stats[3] = value; }
    }

    public int Wounds
    {
        get { return _stats[4]; }
        set { _stats[4] = value; }
    }

    public int Initiative
    {
        get { return _stats[5]; }
        set { _stats[5] = value; }
    }

    public int Attacks
    {
        get { return _stats[6]; }
        set { _stats[6] = value; }
    }

    public int Leadership
    {
        get { return _stats[7]; }
        set { _stats[7] = value; }
    }

    public int Defence
    {
        get { return _stats[8]; }
        set { _stats[8] = value; }
    }

    public int CriticalHit
    {
        get { return _stats[9]; }
        set { _stats[9] = value; }
    }

    /// <summary>
    /// Integer division: 5 wounds give 2, and 1 wound gives 0.
    /// </summary>
    public int KnockDownWounds
    {
        get { return Wounds / 2; }
    }

    public void Load(StatLineData data)
    {
        // Each value includes the sum of its history entries, not just the base stat. Parry, the
        // last entry, is loaded too, though it has no named property.
        for (int i = 0; i < _stats.Count; i++)
        {
            _stats[i] = data.Get((Characteristic)i);
        }

        CanRun = data.CanRun;
    }
}
