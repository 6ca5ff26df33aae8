/*
 * Base for menu panels; Init and Select do nothing unless overridden.
 */
using UnityEngine;

public class MenuPanel : MonoBehaviour {

    public virtual void Init()
    {
    }

    public virtual void Select(GameObject sender)
    {
    }
}
