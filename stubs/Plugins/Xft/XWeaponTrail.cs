// Stand-in for Xft.XWeaponTrail (weapon trail effect plugin; the real plugin is not available here). Draws nothing.
using UnityEngine;

namespace Xft
{
    /// <summary>
    /// A weapon trail: Activate shows the trail's object, StopSmoothly hides it (the fade is over
    /// at once).
    /// </summary>
    public class XWeaponTrail : MonoBehaviour
    {
        public void Init()
        {
        }

        public void Activate()
        {
            gameObject.SetActive(true);
        }

        public void StopSmoothly(float fadeTime)
        {
            gameObject.SetActive(false);
        }
    }
}
