/*
 * Data-free PropertyAttribute marker that a property drawer can key on.
 */
using UnityEngine;

public class EnumFlagsAttribute : PropertyAttribute
{
	public EnumFlagsAttribute() {}
}
