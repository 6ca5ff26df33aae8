// Stand-in for UnityEngine.AvatarIKGoal (the engine is not available here; nothing is animated).
namespace UnityEngine
{
    public enum AvatarIKGoal
    {
        LeftFoot = 0,
        RightFoot = 1,
        LeftHand = 2,
        RightHand = 3,
    }
}
