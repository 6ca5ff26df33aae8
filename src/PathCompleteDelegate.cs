/*
 * Callback taking an error flag and the UnityEngine.AI NavMeshPath it concerns.
 */
using UnityEngine.AI;

public delegate void PathCompleteDelegate(bool error, NavMeshPath path);
