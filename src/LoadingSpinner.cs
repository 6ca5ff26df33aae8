/*
 * Pulses glowImage's alpha up and down between 0 and 1 forever, drawn with an additive material
 * loaded from Resources. Each half of the pulse takes duration seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LoadingSpinner : MonoBehaviour
{
    public Image glowImage;
    public float duration = 0.5f;

    private void Awake()
    {
        glowImage.material = Resources.Load<Material>("AdditiveMaterial");
    }

    private void Start()
    {
        StartCoroutine(Pulse());
    }

    private IEnumerator Pulse()
    {
        Color current = glowImage.color;
        // Starts fully transparent, so the first half of the pulse fades in.
        glowImage.color = new Color(current.r, current.g, current.b, 0);
        while (true)
        {
            yield return Glow(true);
            yield return Glow(false);
        }
    }

    private IEnumerator Glow(bool on)
    {
        Color current = glowImage.color;
        float alpha = current.a;
        float target = on ? 1 : 0;

        // t grows by frame time divided by duration. Example: 0.5 s at 60 fps takes about 30
        // steps. The loop ends before t reaches 1, so the assignment after it lands the exact
        // target.
        for (float t = 0; t < 1; t += Time.deltaTime / duration)
        {
            float a = Mathf.Lerp(alpha, target, t);
            glowImage.color = new Color(current.r, current.g, current.b, a);
            yield return null;
        }

        glowImage.color = new Color(current.r, current.g, current.b, target);
    }
}
