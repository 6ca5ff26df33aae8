/*
 * Callback handing over a GameObject sender; it has the same shape as ReadyDelegate but is a
 * separate type.
 */
using UnityEngine;

public delegate void TargetReachedDelegate(GameObject sender);
