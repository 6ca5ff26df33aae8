/*
 * Makes Unity select this object when one of its children is clicked in the Scene view.
 */
using UnityEngine;

[SelectionBase]
public class SelectionScript : MonoBehaviour
{
}
