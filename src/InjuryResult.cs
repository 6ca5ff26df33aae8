/// <summary>
/// The values appear in localisation keys and in saved stat history.
/// </summary>
public enum InjuryResult
{
    SevereHeadWound = 0,
    SevereLegWound = 1,
    SevereArmWound = 2,
    Blinded = 3,
    HandWound = 4,
    ChestWound = 5,
    Nervous = 6,
    OldWound = 7,
    DeepWound = 8,
    LightArmWound = 9,
    LightLegWound = 10,
    LightChestWound = 11,
    LightHeadWound = 12,
    Madness = 13,
    Hardened = 14,
    Scars = 15
}
