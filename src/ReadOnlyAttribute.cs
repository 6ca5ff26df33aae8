/*
 * Data-free PropertyAttribute marker for fields, available to a property drawer.
 */
using UnityEngine;

public class ReadOnlyAttribute : PropertyAttribute
{
	public ReadOnlyAttribute ( ) {}
}
