/*
 * Helmet item model that, when closed, hides the head's HeadVisual found under its grandparent
 * transform on Start.
 */
using UnityEngine;

public class HelmetVisual:ItemModel {
    public bool closed;

    void Start()
    {
        if(closed)
        {
            HeadVisual headvisual = transform.parent.parent.GetComponentInChildren<HeadVisual>();
            if(headvisual)
            {
                headvisual.gameObject.SetActive(false);
            }
        }
    }
}
