/*
 * Places one of two particle objects at the start transform when shown, and deactivates both when
 * hidden. Both objects are instantiated once in Awake, so Show and Hide rely on Awake having run.
 */
using UnityEngine;

public class BlackpowderEffect : WeaponEffect {
    public GameObject prefab;
    public GameObject specialPrefab;
    public Transform start;
    private GameObject particle;
    private GameObject specialParticle;
    private Character character;

    void Awake() {
        particle = Instantiate(prefab);
        specialParticle = Instantiate(specialPrefab);
        particle.SetActive(false);
        specialParticle.SetActive(false);
    }

    public override void Show() {
        // The owning Character is found among the parents on the first Show and cached for later
        // calls.
        if (!this.character) {
            this.character = GetComponentInParent<Character>();
        }

        // Only one of the two particles is activated per call; the other keeps whatever state it
        // already had.
        if (character.usedItems.Contains("human_powder")) {
            specialParticle.SetActive(true);
            specialParticle.transform.rotation = start.rotation;
            specialParticle.transform.position = start.position;
        }
        else {
            particle.SetActive(true);
            particle.transform.rotation = start.rotation;
            particle.transform.position = start.position;
        }
    }

    public override void Hide() {
        particle.SetActive(false);
        specialParticle.SetActive(false);
    }

    public override void Reset() {
    }
}
