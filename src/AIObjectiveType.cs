public enum AIObjectiveType
{
    Map = 0,
    Character = 1,
    Leader = 2,
    Pickup = 3,
    Assist = 4,
    Head = 5
}
