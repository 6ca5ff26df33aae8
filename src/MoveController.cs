/*
 * Moves a NavMeshAgent along a path taken from the scene object tagged Pathfinder and fires a
 * one-shot callback when the agent comes within its stopping distance. StartMove sets the path,
 * and a coroutine arms arrival checking one physics step later. LateUpdate then detects arrival,
 * while a second coroutine logs each second in which the object has barely moved.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

public class MoveController : MonoBehaviour {
    public TargetReachedDelegate targetReachedCallback;
    protected bool targetReached = true;

    NavMeshAgent agent;
    Vector3 lastPos;
    Coroutine routine;

    void Awake() {
        agent = GetComponent<NavMeshAgent>();
    }

    void OnTargetReached() {
        if (targetReachedCallback != null) {
            targetReachedCallback(gameObject);
            // Cleared after the call, so each callback fires for one arrival at most.
            targetReachedCallback = null;
        }
    }

    public void StartMove(Vector3 target) {
        lastPos = transform.position;
        GameObject go = GameObject.FindGameObjectWithTag("Pathfinder");
        if (go) {
            Pathfinder finder = go.GetComponent<Pathfinder>();
            agent.SetPath(finder.GetPathFromDestination(agent, target));
            agent.isStopped = false;
            StartCoroutine(ResetMove());
        } else {
            Debug.LogError("cannot find pathfinder!");
        }
    }

    IEnumerator ResetMove() {
        // targetReached stays true until this fixed step has passed, so LateUpdate makes no
        // arrival check in between. Any earlier stuck check is replaced.
        yield return new WaitForFixedUpdate();
        targetReached = false;
        if (routine != null) {
            StopCoroutine(routine);
        }
        routine = StartCoroutine(CheckForStuck());
    }

    IEnumerator CheckForStuck() {
        while (true) {
            yield return new WaitForSecondsRealtime(1.0f);
            // Moving less than 0.5 units in one real-time second is only logged. The move carries
            // on.
            if (0.5f > Vector3.Distance(lastPos, transform.position)) {
                Debug.LogError("potentially jigging?");
            }
            lastPos = transform.position;
        }
    }

    void LateUpdate() {
        if (agent.isOnNavMesh && !targetReached) {
            if (agent.remainingDistance <= agent.stoppingDistance) {
                // Arrival stops the agent, fires the callback and ends the stuck check.
                agent.isStopped = true;
                targetReached = true;
                OnTargetReached();
                if (routine != null) {
                    StopCoroutine(routine);
                }
            }
        }
    }
}
