/*
 * Ruleset asset of integer and float tuning values; meleeBase and rangedBase default to 50, and
 * every other field starts at zero until set in the asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName="Data", menuName="Core/Ruleset", order=1)]
public class RulesetData : ScriptableObject {
    public int meleeBase = 50;
    public int rangedBase = 50;
    public float hpThreshold;
    public int coverMod;
    public int moveMod;
    public int defMoveMod;
    public int defRunMod;
    public int parryHitsReduction;
    public int friendlyRange;
    public int multipleShotMod;
    public int BaseRecoverChance;
    public int BaseInjuryChance;
    public int BaseDeadChance;
    public int UnderdogRecoverChance;
    public int UnderdogInjuryChance;
    public int UnderdogDeadChance;
    public int UnderdogInjuryMod;
    public int UnderdogXPMod;
    public int OverdogXPMod;
}
