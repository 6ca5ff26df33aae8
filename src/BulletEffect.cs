using UnityEngine;

/// <summary>
/// Projectile effect of a ranged weapon model; the target is set before the shot is triggered.
/// </summary>
public class BulletEffect : MonoBehaviour
{
    public Vector3 target;
}
