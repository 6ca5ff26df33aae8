/*
 * Drives a character's model. It loads the body rig, head, hair and held items through coroutines,
 * bakes meshes, and feeds the Animator movement speed, random idle choices, attack triggers,
 * weapon layers and left-hand IK. Held item visuals are stored in itemVisuals, indexed by
 * ItemVisual. Attack, taunt and climb calls change which visuals are shown and set refreshVisuals;
 * ResetItemVisibility later restores the resting arrangement from the same array. LoadModels
 * instantiates the head before calling LoadItemModels, because hair prefabs are read from the head
 * visual. Sounds, footstep dust and the finished callback are triggered through public methods
 * such as FootstepLeft and Finished.
 */
using UnityEngine;
using System.Collections;


using UnityEngine.AI;

public delegate void AnimationFinishedDelegate();

public class AnimatedCharacter : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance; the first Awake creates it, and it is used for idle choices and
    /// sound pitch.
    /// </summary>
    static GameRandom rand;
    private Animator anim;

    public GameObject headJoint;
    public GameObject backJoint;
    public GameObject leftHandJoint;
    public GameObject rightHandJoint;
    public GameObject leftHandPrefab;
    public GameObject rightHandPrefab;

    public GameObject leftItem;
    public GameObject rightItem;
    public GameObject headItem;
    public GameObject backItem;

    public GameObject leftHand;
    public GameObject rightHand;

    public GameObject mainModel;
    AudioSource source;

    #region Hash IDs
    /// <summary>
    /// Parameter hashes are computed once per instance, so Update and the taunt calls avoid string
    /// lookups each frame.
    /// </summary>
    int speedHash = Animator.StringToHash("speed");
    int tauntHash = Animator.StringToHash("taunt");
    int tauntTypeHash = Animator.StringToHash("tauntType");
    int idleHash = Animator.StringToHash("idleType");
    #endregion

    /// <summary>
    /// Invoked by Finished after the action flags have been cleared.
    /// </summary>
    public AnimationFinishedDelegate onFinished;

    public bool playSound = true;

    // Animation Bools
    public bool jumping, falling, climbing, mounting;

    [HideInInspector]
    public NavMeshAgent agent;

    /// <summary>
    /// Seconds since the last idle variant was chosen; Update picks a new one each time it reaches
    /// duration.
    /// </summary>
    float time;
    float duration = 1.0f;

    public bool showParticles = true;

    /// <summary>
    /// The weapon visual whose WeaponEffect children and fire sound are used; it is set by the
    /// attack methods and cleared by ResetItemVisibility.
    /// </summary>
    public GameObject currentItemVisual;

    /// <summary>
    /// Held item visuals, indexed by the ItemVisual values Primary (right hand) and Secondary (left
    /// hand).
    /// </summary>
    private GameObject[] itemVisuals = new GameObject[3];

    /// <summary>
    /// Left-hand IK target, usually a weapon grip. When it is null, OnAnimatorIK turns the
    /// left-hand IK weights off.
    /// </summary>
    public Transform leftTarget;
    /// <summary>
    /// Position and rotation weights applied to the left-hand IK goal while leftTarget is set.
    /// </summary>
    public float xWeight = 1.0f, rWeight;

    public static GameRandom GetRNG()
    {
        return rand;
    }
    public static void CreateRNG()
    {
        rand = new GameRandom();
    }

    // Use this for initialization
    void Awake () 
    {
        // Only the first instance to wake creates the shared generator, so later instances reuse
        // it.
        if (rand == null)
            CreateRNG();

        anim = GetComponent<Animator>();

        // create skin baker
        GameObject baker = Instantiate(bakerPrefab, transform, false);
        characterBake = baker.GetComponent<CharacterBake>();
    }

    void Start()
    {
        // The audio source is looked up on this object or a parent; every sound method plays
        // through it.
        source = GetComponentInParent<AudioSource>();
    }
	
    public GameObject bakerPrefab;
    private CharacterBake characterBake;

    /// <summary>
    /// Rebuilds the baker's mesh list from the main model, the head visual's mesh (if active) and
    /// the mesh of the head item's first child, then waits for the bake to finish.
    /// </summary>
    public IEnumerator Bake()
    {
        characterBake.ClearMeshes();
        characterBake.AddMesh(mainModel);
        if (headVisual && headVisual.gameObject.activeSelf)
        {
            characterBake.AddMesh(headVisual.GetComponentInChildren<MeshRenderer>().gameObject);
        }
        if (headItem.transform.childCount > 0)
        {
            characterBake.AddMesh(headItem.transform.GetChild(0).gameObject.GetComponentInChildren<MeshRenderer>().gameObject);
        }
        yield return characterBake.Bake();
    }

	// Update is called once per frame
	void Update () 
    {
        if (agent != null)
        {
            float speed = agent.velocity.magnitude;
            // Animation playback rate follows the agent's configured speed, for example
            // agent.speed 3 gives anim.speed 0.5.
            anim.speed = agent.speed / 6.0f;

            // The blend parameter uses the agent's actual velocity magnitude, so a stopped agent
            // feeds 0 even at a high configured speed.
            anim.SetFloat(speedHash, speed);
        }

	    time += Time.deltaTime;

        if (time >= duration)
        {
            // With the default duration of 1, a new idleType from Range(0, 3) is chosen about once
            // per second.
            int id = GetRNG().Range(0, 3);
            anim.SetInteger(idleHash, id);

            time = 0;
        }
    }

    public Vector3 GetVelocity()
    {
        return anim.velocity;
    }

    public void Crouch(bool value)
    {
    }

    public void TriggerTaunt(int type)
    {
        // Held items are hidden and refreshVisuals is set, so ResetItemVisibility can bring them
        // back after the taunt.
        SetItemVisibility(false, true);

        anim.SetTrigger(tauntHash);
        anim.SetInteger(tauntTypeHash, type);
    }

    public void SetTrigger(string trigger)
    {
        anim.SetTrigger(trigger);
    }

    public void Jump()
    {
        jumping = true;
    }

    public void Fall()
    {
        falling = true;
    }

    public void Climb()
    {
        // Items are hidden while climbing, and ResetItemVisibility restores them later.
        SetItemVisibility(false, true);
        climbing = true;
    }

    public void Mount()
    {
        mounting = true;
    }

    /// <summary>
    /// Returns null when no visual is current, so the effect methods below do nothing in that case.
    /// </summary>
    WeaponEffect[] GetWeaponEffects()
    {
        if (currentItemVisual != null)
        {
            return currentItemVisual.GetComponentsInChildren<WeaponEffect>();
        }
        return null;
    }

    public void ShowEffect()
    {
        WeaponEffect[] effects = GetWeaponEffects();
        if (effects != null)
        {
            for (int i = 0; i < effects.Length; i++)
            {
                effects[i].Show();
            }
        }
    }

    public void HideEffect()
    {
        WeaponEffect[] effects = GetWeaponEffects();
        if (effects != null)
        {
            for (int i = 0; i < effects.Length; i++)
            {
                effects[i].Hide();
            }
        }
    }

    public void ResetEffect()
    {
        WeaponEffect[] effects = GetWeaponEffects();
        if (effects != null)
        {
            for (int i = 0; i < effects.Length; i++)
            {
                effects[i].Reset();
            }
        }
    }

    /// <summary>
    /// Melee attack: the right-hand visual becomes current and is shown, and its attack trigger and
    /// grip are used. Without a right-hand visual, the "attack unarmed" trigger is used. A
    /// left-hand visual marked priority is hidden during the swing.
    /// </summary>
    public void PlayAttackAnimation()
    {
        GameObject LVisual = itemVisuals[(int)ItemVisual.Secondary];
        GameObject RVisual = itemVisuals[(int)ItemVisual.Primary];

        currentItemVisual = RVisual;

        // The grip is cleared first, so an unarmed attack leaves left-hand IK off.
        leftTarget = null;
        ResetEffect();
        
        if (RVisual != null)
        {
            RVisual.SetActive(true);

            WeaponVisual weapon = RVisual.GetComponent<WeaponVisual>();
            leftTarget = weapon.grip;
            SetTrigger(weapon.GetAttackAnimation());
        }
        else
        {
            SetTrigger("attack unarmed");
        }

        if (LVisual != null)
        {
            WeaponVisual lWeapon = LVisual.GetComponent<WeaponVisual>();
            if (lWeapon && lWeapon.priority)
            {
                LVisual.SetActive(false);
            }
        }

        SetHandVisuals(HandType.Normal);

        // The next ResetItemVisibility call then restores the resting visuals.
        refreshVisuals = true;
    }

    /// <summary>
    /// Finds inactive hands too, then activates only the hands whose handType matches and
    /// deactivates the rest.
    /// </summary>
    void SetHandVisuals(HandType type)
    {
        HandVisual[] hands = GetComponentsInChildren<HandVisual>(true);
        for (int i = 0; i < hands.Length; i++)
        {
            hands[i].gameObject.SetActive(hands[i].handType == type);
        }
    }

    /// <summary>
    /// Ranged attack: the left-hand visual becomes current, its bullet is aimed at the target, and
    /// its attack trigger and grip are used. If the weapon has priorityDuringAttack, the right-hand
    /// visual is hidden and the weapon's own hand type is shown.
    /// </summary>
    public void PlayRangedAttackAnimation(Vector3 target)
    {
        GameObject LVisual = itemVisuals[(int)ItemVisual.Secondary];
        GameObject RVisual = itemVisuals[(int)ItemVisual.Primary];

        currentItemVisual = LVisual;
        // Hands are reset to Normal first; SetHandVisuals(weapon.handType) below only overrides
        // this when the right visual is hidden.
        SetHandVisuals(HandType.Normal);
        ResetEffect();
        leftTarget = null;

        if (LVisual != null)
        {
            LVisual.SetActive(true);

            BulletEffect bullet = LVisual.GetComponent<BulletEffect>();
            if (bullet != null)
            {
                bullet.target = target;
            }
            WeaponVisual weapon = LVisual.GetComponent<WeaponVisual>();
            leftTarget = weapon.grip;
            anim.SetTrigger(weapon.GetAttackAnimation());

            if (RVisual != null && weapon.priorityDuringAttack)
            {
                RVisual.SetActive(false);
                SetHandVisuals(weapon.handType);
            }
        }

        refreshVisuals = true;
    }

    /// <summary>
    /// Shows or hides both held visuals, clears the IK target and restores normal hands. With
    /// refresh true, the next ResetItemVisibility call re-applies the resting layout.
    /// </summary>
    public void SetItemVisibility(bool value, bool refresh = true)
    {
        GameObject LVisual = itemVisuals[(int)ItemVisual.Secondary];
        GameObject RVisual = itemVisuals[(int)ItemVisual.Primary];

        if (RVisual != null)
        {
            RVisual.SetActive(value);
        }

        if (LVisual != null)
        {
            LVisual.SetActive(value);
        }

        leftTarget = null;
        SetHandVisuals(HandType.Normal);

        if (refresh)
        {
            refreshVisuals = true;
        }
    }

    /// <summary>
    /// Set by the attack and hiding calls; ResetItemVisibility does nothing until it is true and
    /// clears it afterwards.
    /// </summary>
    bool refreshVisuals = false;

    /// <summary>
    /// The right visual is shown first and its grip set. The left visual's hand type, grip and
    /// priority are then applied on top, so the left grip wins when both have one, and a priority
    /// left weapon hides the right visual again.
    /// </summary>
    public void ResetItemVisibility()
    {
        if (!refreshVisuals)
            return;
        // reset visibility of items
        GameObject LVisual = itemVisuals[(int)ItemVisual.Secondary];
        GameObject RVisual = itemVisuals[(int)ItemVisual.Primary];

        if (RVisual != null)
        {
            RVisual.SetActive(true);

            WeaponVisual rWeapon = RVisual.GetComponent<WeaponVisual>();
            if (rWeapon != null && rWeapon.grip)
            {
                leftTarget = rWeapon.grip;
            }
        }

        SetHandVisuals(HandType.Normal);

        if (LVisual != null)
        {
            LVisual.SetActive(true);

            WeaponVisual weapon = LVisual.GetComponent<WeaponVisual>();
            if (weapon != null)
            {
                // set visibility of hands
                SetHandVisuals(weapon.handType);
                if (weapon.grip)
                {
                    leftTarget = weapon.grip;
                }
                if (RVisual != null)
                {
                    RVisual.SetActive(!weapon.priority);
                }
            }
        }

        refreshVisuals = false;
        // No visual is current after the reset, so effect and weapon-sound calls do nothing until
        // the next attack.
        currentItemVisual = null;
    }

    public void FootstepLeft()
    {
        FootstepDust();
        PlayFootstepSound(SoundType.FootstepLeft);
    }

    public void FootstepRight()
    {
        FootstepDust();
        PlayFootstepSound(SoundType.FootstepRight);
    }

    void FootstepDust()
    {
        if (showParticles)
        {
            // A new dust particle is loaded from Resources and instantiated on each step, then
            // parented with its local transform kept.
            GameObject particle = Instantiate((GameObject)Resources.Load("ParticleSystems/FootstepDust"));
            particle.transform.SetParent(transform, false);
        }
    }

    public void PlaySound(UnityEngine.Object obj)
    {
        if (playSound)
        {
            source.clip = (AudioClip)obj;
            // Each clip gets a random pitch between 0.75 and 1.25.
            source.pitch = GetRNG().Range(0.75f, 1.25f);
            source.Play();
        }
    }

    /// <summary>
    /// Plays the fire sound of the current weapon visual. Nothing plays after ResetItemVisibility
    /// has cleared currentItemVisual.
    /// </summary>
    public void PlaySoundFromWeapon()
    {
        // get sound from current item visual
        if (currentItemVisual != null)
        {
            WeaponVisual weapon = currentItemVisual.GetComponent<WeaponVisual>();
            if (weapon && weapon.fireSound)
            {
                source.clip = weapon.fireSound;
                source.pitch = GetRNG().Range(0.75f, 1.25f);
                source.Play();
            }
        }
    }

    public void PlayHitSound()
    {
        PlaySoundEffect(SoundType.Hit);
    }

    public void PlayFallSound()
    {
        PlaySoundEffect(SoundType.Fall);
    }

    public void PlayFootstepSound(SoundType type)
    {
        PlaySoundEffect(type);
    }

    public void PlayFireSound()
    {
        PlaySoundEffect(SoundType.Fire);
    }

    public void PlayAttackSound()
    {
        PlaySoundEffect(SoundType.Attack);
    }

    /// <summary>
    /// Requests a clip for the sound type and the owning Character from SoundManager. Only
    /// footsteps get a new pitch, 1 plus or minus 0.25; other types keep whatever pitch the source
    /// was last given.
    /// </summary>
    void PlaySoundEffect(SoundType type)
    {
        if (playSound)
        {
            Character character = gameObject.GetComponentInParent<Character>();
            AudioClip effect = SoundManager.RequestSound(type, character);
            if (effect)
            {
                if (type == SoundType.FootstepLeft || type == SoundType.FootstepRight)
                {
                    source.pitch = 1.0f + rand.Range(-0.25f, 0.25f);
                }
                source.clip = effect;
                source.Play();
            }
        }
    }

    /// <summary>
    /// Callback for when an animation finishes
    /// </summary>
    public void Finished()
    {
        // All four action flags are cleared before the callback runs, so the callback sees a
        // neutral state.
        mounting = climbing = falling = jumping = false;

        if (onFinished != null)
            onFinished.Invoke();
    }

    public void SetVisible(bool visible)
    {
        // Once a baked mesh exists, its renderer is used in place of the main model's.
        SkinnedMeshRenderer skin = characterBake.BakedMesh ? characterBake.BakedMesh.GetComponent<SkinnedMeshRenderer>() : mainModel.GetComponent<SkinnedMeshRenderer>();
        if (skin != null)
        {
            skin.enabled = visible;
        }

        // Head joint and head item are only toggled separately when unbaked, because Bake merges
        // the head visual and the head item's first child into the baked mesh.
        if (!characterBake.BakedMesh)
        {
            SetPartVisible(headJoint, visible);
            SetPartVisible(headItem, visible);
        }

        SetPartVisible(leftItem, visible);
        SetPartVisible(rightItem, visible);
        SetPartVisible(backItem, visible);

        SetPartVisible(leftHand, visible);
        SetPartVisible(rightHand, visible);
    }

    void SetPartVisible(GameObject part, bool visible)
    {
        if (part != null)
        {
            MeshRenderer[] renderers = part.GetComponentsInChildren<MeshRenderer>(true);
            for (int j = 0; j < renderers.Length; j++)
            {
                renderers[j].enabled = visible;
            }
        }
    }

    /// <summary>
    /// Sets a color on every material of the skin (baked or main) and of each attached part. Using
    /// materials, not sharedMaterials, gives each renderer its own material instances, so other
    /// characters keep their colors.
    /// </summary>
    public void SetMaterialColor(string propertyName, Color color)
    {
        SkinnedMeshRenderer skin = characterBake.BakedMesh ? characterBake.BakedMesh.GetComponent<SkinnedMeshRenderer>() : mainModel.GetComponent<SkinnedMeshRenderer>();
        if (skin != null)
        {
            for (int i = 0; i < skin.materials.Length; i++)
            {
                skin.materials[i].SetColor(propertyName, color);
            }
        }

        SetMaterialColor(headJoint, propertyName, color);
        SetMaterialColor(headItem, propertyName, color);
        SetMaterialColor(leftItem, propertyName, color);
        SetMaterialColor(rightItem, propertyName, color);
        SetMaterialColor(backItem, propertyName, color);
        SetMaterialColor(leftHand, propertyName, color);
        SetMaterialColor(rightHand, propertyName, color);
    }

    void SetMaterialColor(GameObject part, string propertyName, Color color)
    {
        if (part != null)
        {
            MeshRenderer[] renderers = part.GetComponentsInChildren<MeshRenderer>(true);
            for (int j = 0; j < renderers.Length; j++)
            {
                for (int i = 0; i < renderers[j].materials.Length; i++)
                {
                    renderers[j].materials[i].SetColor(propertyName, color);
                }
            }
        }
    }

    /// <summary>
    /// Same traversal as SetMaterialColor, but it sets a float property.
    /// </summary>
    public void SetMaterialFloat(string propertyName, float value)
    {
        SkinnedMeshRenderer skin = characterBake.BakedMesh ? characterBake.BakedMesh.GetComponent<SkinnedMeshRenderer>() : mainModel.GetComponent<SkinnedMeshRenderer>();
        if (skin != null)
        {
            for (int i = 0; i < skin.materials.Length; i++)
            {
                skin.materials[i].SetFloat(propertyName, value);
            }
        }

        SetMaterialFloat(headJoint, propertyName, value);
        SetMaterialFloat(headItem, propertyName, value);
        SetMaterialFloat(leftItem, propertyName, value);
        SetMaterialFloat(rightItem, propertyName, value);
        SetMaterialFloat(backItem, propertyName, value);
        SetMaterialFloat(leftHand, propertyName, value);
        SetMaterialFloat(rightHand, propertyName, value);
    }

    void SetMaterialFloat(GameObject part, string propertyName, float value)
    {
        if (part != null)
        {
            MeshRenderer[] renderers = part.GetComponentsInChildren<MeshRenderer>(true);
            for (int j = 0; j < renderers.Length; j++)
            {
                for (int i = 0; i < renderers[j].materials.Length; i++)
                {
                    renderers[j].materials[i].SetFloat(propertyName, value);
                }
            }
        }
    }

    /// <summary>
    /// Looks up the head asset from the warband and warrior templates, loads it from its asset
    /// bundle, and waits for it frame by frame. It then parents the head under headJoint and
    /// continues with LoadItemModels. If the load cannot start, it logs an error and stops, so no
    /// items are loaded.
    /// </summary>
    public IEnumerator LoadModels(CharacterData data)
    {
        WarbandTemplateData warbandTemplate = WarbandTemplate.Instance.GetWarbandTemplate(data.warband);
        WarriorTemplateData template = warbandTemplate.GetWarriorTemplate(data.template);
        HeadData headData = template.GetHeadAsset(data.head);
        AssetBundles.AssetBundleLoadAssetOperation operation = AssetBundles.AssetBundleManager.LoadAssetAsync(headData.bundle, headData.visual, typeof(GameObject));
        if (operation == null)
        {
            Debug.LogError("failed to load " + headData.visual + " from " + headData.bundle + " bundle");
            yield break;
        }

        while (!operation.IsDone())
        {
            yield return null;
        }

        GameObject prefab = operation.GetAsset<GameObject>();
        GameObject head = Instantiate(prefab, headJoint.transform, false);
        head.name = prefab.name;
        headVisual = head.GetComponent<HeadVisual>();

        // When the nickname equals "DK", the head and head item are scaled 1.5 times on every
        // axis.
        if (data.nick == "DK")
        {
            head.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            headItem.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
        }

        yield return LoadItemModels(data);
    }
    HeadVisual headVisual;
    GameObject hairObject;

    /// <summary>
    /// Clears both held slots, adds hair when no head item is equipped, loads right, left and head
    /// items in that order, then sets grip, hand and priority from the left visual over the right.
    /// It also adds any left-item alternate model to the back, sets weapon layers and applies the
    /// two custom colors.
    /// </summary>
    public IEnumerator LoadItemModels(CharacterData data)
    {
        itemVisuals[(int)ItemVisual.Secondary] = null;
        itemVisuals[(int)ItemVisual.Primary] = null;

        SetHandVisuals(HandType.Normal);

        // Hair index -1 means no hair; hairTypes comes from the head visual, so LoadModels must
        // have run first.
        if (data.hair != -1 && string.IsNullOrEmpty(data.items.GetSlotItem(ItemSlot.Head)))
        {
            GameObject hairPrefab = headVisual.hairTypes[data.hair];
            if (hairPrefab)
            {
                hairObject = Instantiate(hairPrefab, headItem.transform, false);
                hairObject.name = hairPrefab.name;
            }
        }

        yield return LoadItemVisual(data, ItemSlot.RightHand);
        yield return LoadItemVisual(data, ItemSlot.LeftHand);
        yield return LoadItemVisual(data, ItemSlot.Head);

        GameObject RVisual = itemVisuals[(int)ItemVisual.Primary];
        GameObject LVisual = itemVisuals[(int)ItemVisual.Secondary];

        if (RVisual != null)
        {
            WeaponVisual weapon = RVisual.GetComponent<WeaponVisual>();
            if (weapon != null && weapon.grip)
            {
                leftTarget = weapon.grip;
            }
        }

        if (LVisual != null)
        {
            WeaponVisual weapon = LVisual.GetComponent<WeaponVisual>();
            if (weapon != null)
            {
                // A left weapon assigns its grip even when it has none, which replaces any grip
                // taken from the right weapon.
                leftTarget = weapon.grip;
                SetHandVisuals(weapon.handType);
                if (RVisual != null && weapon.priority)
                {
                    RVisual.SetActive(false);
                }
            }
        }

        ItemData leftItemData = Equipment.GetItemDataFromCache(data.items.GetSlotItem(ItemSlot.LeftHand));
        if (leftItemData != null && leftItemData.altModel != null)
        {
            GameObject altModel = Instantiate(leftItemData.altModel);
            altModel.transform.SetParent(backItem.transform, false);
        }

        // Layer weights are set only while the object is active in the hierarchy.
        if (gameObject.activeInHierarchy)
            SetWeaponAnimLayer();

        // Writes the primary color to "_CustomColor0" and the secondary to "_CustomColor1".
        SetMaterialColor("_CustomColor" + 0, data.customColors[(int)ColorSlot.Primary].ToColor());
        SetMaterialColor("_CustomColor" + 1, data.customColors[(int)ColorSlot.Secondary].ToColor());
    }

    public void SetLayerWeight(string layerName, float weight)
    {
        // GetLayerIndex returns -1 for an unknown name; that case is skipped.
        int id = anim.GetLayerIndex(layerName);
        if (id != -1)
        {
            anim.SetLayerWeight(id, weight);
        }
    }

    /// <summary>
    /// Zeroes the four weapon layers, then picks one layer and weight. The right visual is checked
    /// after the left, so it overrides: a left "shield" at 1 and a right "long_sword" at 0.5 end
    /// with only long_sword at 0.5. A right weapon with no layer keeps the left choice.
    /// </summary>
    public void SetWeaponAnimLayer()
    {
        anim.SetLayerWeight(anim.GetLayerIndex("double_melee"), 0.0f);
        anim.SetLayerWeight(anim.GetLayerIndex("double_ranged"), 0.0f);
        anim.SetLayerWeight(anim.GetLayerIndex("long_sword"), 0.0f);
        anim.SetLayerWeight(anim.GetLayerIndex("shield"), 0.0f);

        GameObject LVisual = itemVisuals[(int)ItemVisual.Secondary];
        GameObject RVisual = itemVisuals[(int)ItemVisual.Primary];

        string animLayer = string.Empty;
        float weight = 0.0f;

        if (LVisual != null)
        {
            WeaponVisual weapon = LVisual.GetComponent<WeaponVisual>();
            animLayer = (weapon != null && !string.IsNullOrEmpty(weapon.layer)) ? weapon.layer : animLayer;
            weight = (weapon != null && !string.IsNullOrEmpty(weapon.layer)) ? weapon.layerWeight : weight;
        }

        if (RVisual != null)
        {
            WeaponVisual weapon = RVisual.GetComponent<WeaponVisual>();
            animLayer = (weapon != null && !string.IsNullOrEmpty(weapon.layer)) ? weapon.layer : animLayer;
            weight = (weapon != null && !string.IsNullOrEmpty(weapon.layer)) ? weapon.layerWeight : weight;
        }

        if (!string.IsNullOrEmpty(animLayer))
        {
            int id = anim.GetLayerIndex(animLayer);
            anim.SetLayerWeight(id, weight);
        }
    }

    public GameObject GetItemVisual(ItemVisual index)
    {
        return itemVisuals[(int)index];
    }

    /// <summary>
    /// Waits for the item data, then instantiates the model variant chosen by template and warband
    /// name. The parent comes from the model's own ItemModel.slot, not from the requested slot.
    /// Only the hand slots are recorded in itemVisuals; a head item is just parented.
    /// </summary>
    IEnumerator LoadItemVisual(CharacterData data, ItemSlot slot)
    {
        GameObject parent = null;
        GameObject item = null;

        string name = data.items.GetSlotItem(slot);
        if (!string.IsNullOrEmpty(name))
        {
            ItemRequest itemRequest = Equipment.GetItemDataAsync(name);
            if (itemRequest == null)
            {
                Debug.LogError("failed to load item visual: " + name);
                yield break;
            }

            while (!itemRequest.isDone)
            {
                yield return null;
            }

            item = Instantiate(itemRequest.asset.GetModelVariant(new string[] { data.template, WarbandTemplate.GetWarbandStringFromType(data.warband) }));
            ItemModel itemModel = item.GetComponent<ItemModel>();
            parent = GetParent(itemModel.slot);

            switch (slot)
            {
                case ItemSlot.LeftHand:
                    itemVisuals[(int)ItemVisual.Secondary] = item;
                    break;
                case ItemSlot.RightHand:
                    itemVisuals[(int)ItemVisual.Primary] = item;
                    break;
            }

            item.transform.SetParent(parent.transform, false);
        }
    }

    public void RemoveItems()
    {
        if (backItem && backItem.transform.childCount > 0)
        {
            Destroy(backItem.transform.GetChild(0).gameObject);
        }

        // Destroy is deferred until the end of the frame, so childCount stays fixed while the loop
        // runs.
        if (headItem.transform.childCount > 0)
        {
            for (int i = 0; i < headItem.transform.childCount; i++)
            {
                Destroy(headItem.transform.GetChild(i).gameObject);
            }
        }
        // The array entries are left in place here; LoadItemModels sets them to null before
        // reloading.
        if(itemVisuals[(int)ItemVisual.Secondary] != null)
        {
            Destroy(itemVisuals[(int)ItemVisual.Secondary]);
        }

        if (itemVisuals[(int)ItemVisual.Primary] != null)
        {
            Destroy(itemVisuals[(int)ItemVisual.Primary]);
        }

        hairObject = null;
    }

    /// <summary>
    /// Maps an item slot to its attachment object; other slots return null.
    /// </summary>
    GameObject GetParent(ItemSlot slot)
    {
        switch (slot)
        {
            case ItemSlot.LeftHand:
                return leftItem;
            case ItemSlot.RightHand:
                return rightItem;
            case ItemSlot.Head:
                return headItem;
            default:
                return null;
        }
    }

    /// <summary>
    /// Loads the body rig. It uses the equipped armour's model variant when there is one, and
    /// otherwise the template body from the race bundle. It then instantiates the rig with the
    /// requested active state and parents it locally under parent when given. Load failures log and
    /// end without creating a model.
    /// </summary>
    public static IEnumerator LoadRig(CharacterData data, GameObject parent, bool active = true)
    {
        string armour = data.items.GetSlotItem(ItemSlot.Armour);

        GameObject prefab = null;
        if (!string.IsNullOrEmpty(armour))
        {
            ItemRequest itemRequest = Equipment.GetItemDataAsync(armour);
            if (itemRequest == null)
            {
                Debug.LogError("failed to load rig: " + armour);
                yield break;
            }

            while (!itemRequest.isDone)
            {
                yield return null;
            }

            prefab = itemRequest.asset.GetModelVariant(new string[] { data.template, WarbandTemplate.GetWarbandStringFromType(data.warband) });
        }
        else
        {
            WarbandTemplateData warbandTemplate = WarbandTemplate.Instance.GetWarbandTemplate(data.warband);
            WarriorTemplateData template = warbandTemplate.GetWarriorTemplate(data.template);
            AssetBundles.AssetBundleLoadAssetOperation operation = AssetBundles.AssetBundleManager.LoadAssetAsync(data.race, template.body, typeof(GameObject));
            if (operation == null)
            {
                Debug.LogError("failed to load " + template.body + " from " + data.race + " bundle");
                yield break;
            }

            while (!operation.IsDone())
            {
                yield return null;
            }

            prefab = operation.GetAsset<GameObject>();
        }

        GameObject model = Instantiate(prefab);
        model.SetActive(active);
        if (parent != null)
        {
            model.transform.SetParent(parent.transform, false);
        }
    }

    /// <summary>
    /// Pulls the left hand toward leftTarget's position and rotation with the xWeight and rWeight
    /// weights. With no target, both weights are set to 0, so the animation alone drives the hand.
    /// </summary>
    void OnAnimatorIK()
    {
        if (anim)
        {
            if (leftTarget != null)
            {
                anim.SetIKPositionWeight(AvatarIKGoal.LeftHand, xWeight);
                anim.SetIKRotationWeight(AvatarIKGoal.LeftHand, rWeight);
                anim.SetIKPosition(AvatarIKGoal.LeftHand, leftTarget.position);
                anim.SetIKRotation(AvatarIKGoal.LeftHand, leftTarget.rotation);
            }
            else
            {
                anim.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0.0f);
                anim.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0.0f);
            }
        }
    }
}
