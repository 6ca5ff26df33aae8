/*
 * Callback passing one Unity GameObject, named sender, to its handler.
 */
using UnityEngine;

public delegate void ReadyDelegate(GameObject sender);
