public enum AIObjectiveType
{
    Map = 0,
    Character = 1,
    Leader = 2,
    Pickup = 3,
    Assist = 4,
    // The older name of Character, as WeightedAction.GetOpponent still reads it.
    Head = Character
}
