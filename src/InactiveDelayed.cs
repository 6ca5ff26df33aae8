/*
 * Switches its own GameObject off once it has stayed enabled for delay seconds. With delay zero or
 * below, it switches off in the same call that enabled it.
 */
using UnityEngine;
using System.Collections;

public class InactiveDelayed : MonoBehaviour
{
    public float delay = 0;

    /// <summary>
    /// Re-enabling fires OnEnable again, which restarts the countdown from zero.
    /// </summary>
    public void Activate()
    {
        gameObject.SetActive(true);
    }

    void OnEnable()
    {
        StopAllCoroutines();
        StartCoroutine(Animate());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator Animate()
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        gameObject.SetActive(false);
    }
}
