/*
 * Plain data holders for movement planning: a move cell carrying weighted actions, and a scored
 * flee position.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;

public class MoveCell {
    public float weight;
    public float length;
    public Vector3 position = Vector3.zero;
    public List<WeightedAction> actions = new List<WeightedAction> ();
}

public class FleePoint {
    public Vector3 position;
    public float score;
}
