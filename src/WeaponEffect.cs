/*
 * Base weapon effect whose Show, Hide and Reset do nothing, so subclasses override only what they
 * need.
 */
using UnityEngine;

public class WeaponEffect : MonoBehaviour
{
	public virtual void Show() { }
	public virtual void Hide() { }
	public virtual void Reset() { }
}
