/*
 * Represents one warband member in battle: it holds stats, equipment, abilities, hit points,
 * cover, stealth state and navigation, and drives its animations. Load must be called first to set
 * data, template and base stats. The StartLoad coroutine then loads items, abilities, the model
 * and the marker, and sets loaded, which Update checks before doing anything. Each stat getter
 * starts from the StatLine, passes the value through abilities and pouch consumables via
 * ApplyAbilities/ApplyAbilitiesToStat, and adds item bonuses. Moving between NavMeshObstacle and
 * NavMeshAgent mode happens in coroutines that end in SetReady, and callers chain follow-up steps
 * onto readyCallback.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Character : MonoBehaviour {
    /// <summary>
    /// Base melee range, multiplied by the right-hand weapon's reach in GetAttackRange; a reach of
    /// 1.5 gives 3.0.
    /// </summary>
    public const float MAX_ATTACK_RANGE = 2.0f;

    // required
    private StatLine stat;
    /// <summary>
    /// Cached in Awake; Move and StartRun hand their destinations to it.
    /// </summary>
    private MoveController move;

    /// <summary>
    /// The agent and obstacle are switched on and off in turn by the obstacle coroutines, never
    /// both on at once; Blocking reports the obstacle.
    /// </summary>
    private UnityEngine.AI.NavMeshAgent agent;
    private UnityEngine.AI.NavMeshObstacle obstacle;
    [HideInInspector]
    public Player player                = null;

    // General
    [HideInInspector]
    public Actions availableActions     = Actions.All;
    /// <summary>
    /// Only read by the coverType setter, so crouching in cover happens only while in combat.
    /// </summary>
    public bool inCombat                = false;

    // Actions
    public MoveRate lastMoveRate        = MoveRate.None;
    public int lastMoveDistance         = 0;

    [HideInInspector]
    public bool attackedLastTurn        = false;
    /// <summary>
    /// Per-turn counter, cleared in StartTurn.
    /// </summary>
    public int shotsTaken               = 0;
    /// <summary>
    /// Set by CheckNoisyAction; NoisyAction needs both this and attackedLastTurn.
    /// </summary>
    bool noisyAction                    = false;


    // Attack
    [HideInInspector]
    public int availableAttacks;
    [HideInInspector]
    public bool charging = false;

    // Runaway
    public bool fleeing                 = false;

    /// <summary>
    /// Position saved by UpdateObstacle; DisableObstacleRoutine moves the character back here and
    /// warps the re-enabled agent to it.
    /// </summary>
    private Vector3 pos;
    /// <summary>
    /// Invoked by SetReady with this gameObject once an obstacle or agent switch has finished;
    /// handlers such as SetInactive and StartRun remove themselves so they fire once.
    /// </summary>
    public ReadyDelegate readyCallback;

    // Data
    private AnimatedCharacter anim;
    /// <summary>
    /// Raised by OnAnimFinished, which is hooked to the animator's onFinished in LoadModel;
    /// TraverseLinkFinished subscribes to it once per link.
    /// </summary>
    public AnimationFinishedDelegate animFinished;

    /// <summary>
    /// Set by Load; StartLoad and all the loaders read from it.
    /// </summary>
    public CharacterData data;                 // the data for this character
    /// <summary>
    /// Found by data.template in the warband template; EnableBehaviour reads the AI behaviour from
    /// it.
    /// </summary>
    private WarriorTemplateData template;


    /// <summary>
    /// Agent speed and radius as set up in the prefab; StopMove restores the speed after the 1.33x
    /// run boost, and TraverseLinkFinished restores the radius after it is zeroed for a link.
    /// </summary>
    private float agentSpeed;
    private float agentRadius;

    /// <summary>
    /// End point of the current off-mesh link; the jump lerps toward it and TraverseLinkFinished
    /// snaps to it.
    /// </summary>
    private Vector3 linkEnd;

    public DamageType lastDamage        = DamageType.None;
    public Actions lastAction           = Actions.None;

    /// <summary>
    /// The three fog-of-war view objects are toggled by AffectFogOfWar and scaled in StartLoad from
    /// the visual and awareness ranges.
    /// </summary>
    public GameObject awarenessView;
    public GameObject halfVisibilityView;
    public GameObject visibilityView;

    /// <summary>
    /// Bit flags built in ApplyMentalState; Frenzy doubles attacks and also counts as fear
    /// immunity.
    /// </summary>
    private MentalState mentalState     = MentalState.None;

    private CharacterMarker marker;

    /// <summary>
    /// Sum of the weights of equipped slot items, passed through "weight" abilities; it picks
    /// moveReductionTable.
    /// </summary>
    private int totalWeight             = 0;
    /// <summary>
    /// Null until StartLoad, so GetMove and GetRun need loading to have finished; element 0 adjusts
    /// move and element 1 adjusts the run part.
    /// </summary>
    private int[] moveReductionTable;

    private AIBehaviour behaviour;

    public Character enemy = null;

    /// <summary>
    /// Starts at Wounds. Between 0 and -KnockDownWounds (exclusive) a stunnable character is
    /// stunned, and at -KnockDownWounds it is out of action; with KnockDownWounds 2, hp 0 and -1
    /// are stunned and -2 is out.
    /// </summary>
    public int hp;

    public GameObject shadow;

    private CapsuleCollider collider;

    /// <summary>
    /// True while a link animation plays, so Update starts each link traversal only once.
    /// </summary>
    private bool animateOffMesh         = false;

    /// <summary>
    /// The four equipment slot keys are added in LoadItems; a null value means the slot is empty.
    /// </summary>
    private Dictionary<ItemSlot, Item> slots = new Dictionary<ItemSlot, Item>();
    /// <summary>
    /// Holds POUCH_COUNT entries, null for empty; the consumables in it also adjust every
    /// ApplyAbilities result.
    /// </summary>
    private List<Item> pouchSlots   = new List<Item>();
    /// <summary>
    /// -1 means no item used this turn; reset in StartTurn.
    /// </summary>
    public int lastUsedItem         = -1;

    // link traversal
    public float jumpSpeed          = 1.0f;
    public float jumpFallSpeed      = 1.0f;
    public float climbSpeed         = 1.0f;
    public float climbMountSpeed    = 1.0f;

    [ReadOnly]
    [SerializeField]
    private List<Pickup> collectedItems = new List<Pickup>();

    private List<Ability> abilities     = new List<Ability>();

    public List<string> usedItems           = new List<string>();
    public List<ItemEffect> usedItemEffects = new List<ItemEffect>();

    /// <summary>
    /// Base value that CanStun passes through "stun" abilities.
    /// </summary>
    private bool canStun                = true;

    /// <summary>
    /// Set only at the very end of StartLoad.
    /// </summary>
    private bool loaded                 = false;
    public bool DataLoaded {
        get { return loaded; }
    }

    /// <summary>
    /// Goes false when UpdateObstacle starts a switch and true again in SetReady.
    /// </summary>
    public bool Ready {
        get; private set;
    }

    public Vector3 position {
        get { return gameObject.transform.position; }
        set { gameObject.transform.position = value; }
    }

    public bool Blocking {
        get { return obstacle.enabled; }
    }

    public int HitPoints {
        get { return hp; }
        set { hp = value; }
    }

    private bool hidden = false;
    public bool Hidden {
        get { return hidden; } 
        // The old value is stored before the new one so that UpdateHiddenVisual only touches
        // materials when the value actually changes.
        set { lastHidden = hidden; hidden = value; UpdateHiddenVisual(); }
    }

    private bool lastHidden = false;
    public bool LastHidden { get { return lastHidden; } } 

    public HiddenState hiddenState = HiddenState.Visible;

    CoverType _coverType = CoverType.None;
    public CoverType coverType {
        get { return _coverType; }
        set {
            _coverType = value;
            // anim is null until LoadModel finishes; crouching needs both combat and cover, so
            // leaving either makes the character stand.
            if (anim != null) {
                anim.Crouch(inCombat ? InCover : false);
            }
        }
    }
    public bool InCover {
        get { return coverType != CoverType.None; }
    }

    public int kills = 0;


    /// CHARACTER STATUS

    public bool Wounded() {
        // Compares against starting Wounds; a non-stunnable character starts KnockDownWounds
        // higher, so it counts as wounded only after losing more than that extra amount.
        return hp < stat.Wounds;
    }
    public bool isStunned() {
        // Stunned means the character can be stunned and -KnockDownWounds < hp <= 0; with
        // KnockDownWounds 2, hp -1 is stunned but hp -2 is out of action instead.
        return (CanStun && (hp <= -stat.KnockDownWounds) == false && hp <= 0);
    }
    public bool CanStun {
        get {
            return ApplyAbilities("stun", canStun);
        }
    }
    public bool isOutOfAction() {
        return hp <= -stat.KnockDownWounds;
    }

    public BaseResult injuryResult;

    public Item ActiveItem {
        get; set;
    }

    public float GetChargeRange() {
        // A charge may cover the full run distance.
        return GetRun();
    }

    public StatLine GetStatLine() {
        return stat;
    }
    public MoveController GetMoveController() {
        return move;
    }

    public AnimatedCharacter GetAnimator() {
        return anim;
    }

    public void SetSlotItem(ItemSlot slot, Item item) {
        slots[slot] = item;
    }

    public Item GetSlotItem(ItemSlot slot) {
        // Compares the dictionary's entry count with the slot's integer value, so before LoadItems
        // adds the keys it returns null instead of throwing.
        return slots.Count > (int)slot ? slots[slot] : null;
    }

    public Item GetPouchSlotItem(int index) {
        // An index at or past the list size returns null.
        return pouchSlots.Count > index ? pouchSlots[index] : null;
    }

    public RangedItem GetSlotRangeItem(ItemSlot slot) {
        // Indexes the dictionary directly, so the slot key must already have been added by
        // LoadItems.
        if (slots[slot] != null && Equipment.CompareBaseItemType(slots[slot], typeof(RangedItem))) {
            return (RangedItem)slots[slot];
        }
        return null;
    }

    public bool HasRangedWeapon() {
        // Only the left hand is checked for a ranged weapon.
        return GetSlotRangeItem(ItemSlot.LeftHand) == null ? false : true;
    }

    /// <summary>
    /// Example: Move 4, no abilities or item bonuses, moveReductionTable[0] = -1 gives (4 - 1) * 2
    /// = 6.
    /// </summary>
    public int GetMove() {
        int move = stat.Move;
        move = ApplyAbilitiesToStat(Characteristic.Move, move);
        foreach (Item item in slots.Values) {
            if (item != null) {
                move += item.GetStatBonus(Characteristic.Move);
            }
        }
        move += moveReductionTable[0];
        return move * 2;
    }

    /// <summary>
    /// Adds twice the run-adjusted move to GetMove; with Move 4 and a table of [0, -1], that is 8 +
    /// (4 - 1) * 2 = 14.
    /// </summary>
    public int GetRun() {
        int move = stat.Move;
        move = ApplyAbilitiesToStat(Characteristic.Move, move);
        foreach (Item item in slots.Values) {
            if (item != null) {
                move += item.GetStatBonus(Characteristic.Move);
            }
        }
        move += moveReductionTable[1];
        return GetMove() + (move * 2);
    }

    /// <summary>
    /// Points the attacker's active item at this character before asking for its defence bonus, so
    /// the bonus can depend on the target; the target stays set afterwards.
    /// </summary>
    public int GetDefence(Character attacker) {
        int def = GetDefence();
        if (attacker.ActiveItem != null) {
            attacker.ActiveItem.target = this;
            def += attacker.ActiveItem.GetStatBonus(Characteristic.Defence);
        }
        return def;
    }

    /// <summary>
    /// Only armour items add their Defence bonus, unlike GetInitiative and GetLeadership, which sum
    /// every slot.
    /// </summary>
    public int GetDefence() {
        int def = stat.Defence;
        def = ApplyAbilitiesToStat(Characteristic.Defence, def);
        foreach (Item item in slots.Values) {
            if (item != null && Equipment.CompareBaseItemType(item, typeof(ArmourItem))) {
                def += item.GetStatBonus(Characteristic.Defence);
            }
        }
        return def;
    }

    public int Defence {
        get { return GetDefence(); }
    }

    /// <summary>
    /// Halving happens before abilities apply, and Mathf.RoundToInt rounds halves to even, so 7
    /// becomes 4 and 5 becomes 2.
    /// </summary>
    public int GetWeaponSkill() {
        int skill = stat.WeaponSkill;
        if (isStunned()) {
            skill = Mathf.RoundToInt(skill * 0.5f);
        }
        return ApplyAbilitiesToStat(Characteristic.WeaponSkill, skill);
    }

    /// <summary>
    /// Only the active item adds a bonus, not every equipped slot.
    /// </summary>
    public int GetStrength() {
        int strength = stat.Strength;
        strength = ApplyAbilitiesToStat(Characteristic.Strength, strength);
        if (ActiveItem != null) {
            strength += ActiveItem.GetStatBonus(Characteristic.Strength);
        }
        return strength;
    }

    public int GetInitiative() {
        int ini = stat.Initiative;
        ini = ApplyAbilitiesToStat(Characteristic.Initiative, ini);
        foreach (Item item in slots.Values) {
            if (item != null) {
                ini += item.GetStatBonus(Characteristic.Initiative);
            }
        }

        return ini;
    }

    /// <summary>
    /// Frenzy doubles the value after abilities have changed it.
    /// </summary>
    public int GetAttacks() {
        int attacks = stat.Attacks;
        attacks = ApplyAbilitiesToStat(Characteristic.Attacks, attacks);
        if ((mentalState & MentalState.Frenzy) != 0) {
            attacks = attacks * 2;
        }
        return attacks;
    }

    /// <summary>
    /// Parry has no base stat, so it comes only from abilities, consumables and items.
    /// </summary>
    public int GetParryChance() {
        int chance = 0;
        chance = ApplyAbilitiesToStat(Characteristic.Parry, chance);
        foreach (Item item in slots.Values) {
            if (item != null) {
                chance += item.GetStatBonus(Characteristic.Parry);
            }
        }
        return chance;
    }

    public int GetCriticalHitChance() {
        int chance = stat.CriticalHit;
        chance = ApplyAbilitiesToStat(Characteristic.CriticalHit, chance);
        if (ActiveItem != null) {
            chance += ActiveItem.GetStatBonus(Characteristic.CriticalHit);
        }
        return chance;
    }

    public int GetLeadership() {
        int leadership = stat.Leadership;
        leadership = ApplyAbilitiesToStat(Characteristic.Leadership, leadership);
        foreach (Item item in slots.Values) {
            if (item != null) {
                leadership += item.GetStatBonus(Characteristic.Leadership);
            }
        }
        return leadership;
    }

    public int GetAwarenessRange() {
        // Integer division happens first: initiative 35 gives 3, and doubling gives an awareness
        // range of 6.
        return ApplyAbilities("awareness", GetInitiative() / 10) * 2;
    }
    public int GetVisualRange() {
        // Initiative 35 with no "visual" abilities gives 70.
        return ApplyAbilities("visual", GetInitiative()) * 2;
    }

    public bool Leader {
        get; protected set;
    }

    public UnityEngine.AI.NavMeshAgent NavAgent {
        get { return agent; }
    }

    public UnityEngine.AI.NavMeshObstacle Obstacle {
        get { return obstacle; }
    }

    public void AffectFogOfWar(bool value) {
        if (awarenessView) {
            awarenessView.SetActive(value);
        }
        if (halfVisibilityView) {
            halfVisibilityView.SetActive(value);
        }
        if (visibilityView) {
            visibilityView.SetActive(value);
        }
    }

    public float GetAttackRange() {
        float reach = 1.0f;
        Item item = GetSlotItem(ItemSlot.RightHand);
        if (item != null && Equipment.CompareBaseItemType(item, typeof(CombatItem))) {
            CombatItem combatItem = (CombatItem)item;
            reach = combatItem.Reach;
        }
        // With no CombatItem in the right hand the reach stays 1.0, giving MAX_ATTACK_RANGE.
        return Character.MAX_ATTACK_RANGE * reach;
    }

    public float GetReach(float value) {
        float reach = 1.0f;
        Item item = GetSlotItem(ItemSlot.RightHand);
        if (item != null && Equipment.CompareBaseItemType(item, typeof(CombatItem))) {
            CombatItem combatItem = (CombatItem)item;
            reach = combatItem.Reach;
        }
        // Scales any given distance by the same right-hand reach that GetAttackRange uses.
        return value * reach;
    }

    public float GetRadius() {
        return this.collider.radius;
    }

    /// <summary>
    /// hp is set here from the StatLine before Load fills its stats; StartLoad sets it again once
    /// stats and abilities are known.
    /// </summary>
    void Awake() {

        stat = GetComponent<StatLine>();
        move = GetComponent<MoveController>();

        // navigation
        agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        // Original radius and speed are kept so that temporary changes can be undone later.
        agentRadius = agent.radius;
        agentSpeed = agent.speed;
        obstacle = GetComponent<UnityEngine.AI.NavMeshObstacle>();

        // collider
        collider = GetComponent<CapsuleCollider>();

        // start hit points
        hp = stat.Wounds;

        // testing
        hiddenState = HiddenState.Visible;
    }

    void Start() {

    }

    /// <summary>
    /// Must run before StartLoad; the object is named by its nick if one is set, otherwise by its
    /// name.
    /// </summary>
    public void Load(WarbandTemplateData warbandTemplate, CharacterData data) {
        // the character's data
        this.data = data;
        this.template = warbandTemplate.GetWarriorTemplate(data.template);

        // we named this character
        gameObject.name = String.IsNullOrEmpty(data.nick) ? data.name : data.nick;

        // leader?
        Leader = data.leader;

        // load it
        stat.Load(data.stats);
    }

    /// <summary>
    /// The order of steps matters. Items give totalWeight, which "weight" abilities then adjust
    /// before the move reduction lookup. Abilities must be loaded before the mental state, hp and
    /// CanStun because those go through ApplyAbilities. player must be assigned before the marker
    /// is initialised, and loaded is set last so Update waits for everything.
    /// </summary>
    public IEnumerator StartLoad() {

        // load items
        yield return LoadItems(data);

        // load abilities
        LoadAbilities(data);

        // set the armour mod
        totalWeight = ApplyAbilities("weight", totalWeight);

        // look up the move reduced array
        moveReductionTable = Equipment.GetMoveReduction(totalWeight);

        // mental state
        ApplyMentalState();

        // reset hp
        hp = stat.Wounds;

        // if we can't stun this character, we don't use the knock down wounds
        if (CanStun == false) {
            // Example: Wounds 1 and KnockDownWounds 2 gives a starting hp of 3.
            hp += stat.KnockDownWounds;
        }

        // load the model and customize it
        yield return LoadModel();

        // no fog of war rendering
        if (GameController.flag_show_fog_of_war == false) {
            // Turns off all three view objects when the global fog-of-war flag is false.
            AffectFogOfWar(false);
        }

        if (visibilityView) {
            // With a visual range of 70, the visibility view is scaled to 140 across and the half
            // view to 70; the awareness view uses twice the awareness range.
            visibilityView.transform.localScale = new Vector3(GetVisualRange() * 2, 1.0f, GetVisualRange() * 2);
        }
        if (halfVisibilityView) {
            halfVisibilityView.transform.localScale = new Vector3(GetVisualRange(), 2.0f, GetVisualRange());
        }
        if (awarenessView) {
            awarenessView.transform.localScale = new Vector3(GetAwarenessRange() * 2, 3.0f, GetAwarenessRange() * 2);
        }

        // find the marker
        marker = GetComponentInChildren<CharacterMarker>();
        // Reads player.Team, so player must be set before StartLoad reaches this point.
        marker.Init(this, player.Team);

        // no longer expecting any data
        this.loaded = true;
    }

    /// <summary>
    /// The rig is loaded first and the AnimatedCharacter is looked up in the children. Models are
    /// loaded and baked before the two custom colours are set, so data.customColors needs at least
    /// two entries. The onFinished hook is what drives animFinished.
    /// </summary>
    IEnumerator LoadModel() {

        yield return AnimatedCharacter.LoadRig(data, this.gameObject, true);

        // get the anim component
        anim = GetComponentInChildren<AnimatedCharacter>();

        if ( anim != null ) {
            anim.agent = agent;
            yield return anim.LoadModels(data);
            yield return anim.Bake();

            // customize the model a bit - via the oven!
            anim.SetMaterialColor("_CustomColor" + 0, data.customColors[0].ToColor());
            anim.SetMaterialColor("_CustomColor" + 1, data.customColors[1].ToColor());

            // it finished animating
            anim.onFinished += new AnimationFinishedDelegate(OnAnimFinished);
        }
    }

    /// <summary>
    /// Adds the four keys with Add, so it runs once per character. Slots load one after another.
    /// The right hand falls back to a Fist, and only slot items get a level and add weight; pouch
    /// items only get an owner.
    /// </summary>
    IEnumerator LoadItems(CharacterData data) {

        slots.Add(ItemSlot.Head, null);
        slots.Add(ItemSlot.Armour, null);
        slots.Add(ItemSlot.RightHand, null);
        slots.Add(ItemSlot.LeftHand, null);

        yield return LoadSlot(ItemSlot.Head);
        yield return LoadSlot(ItemSlot.Armour);
        yield return LoadSlot(ItemSlot.RightHand);
        yield return LoadSlot(ItemSlot.LeftHand);

        // add a fist if nothing else there to attack with!
        if (slots[ItemSlot.RightHand] == null) {
            slots[ItemSlot.RightHand] = new Fist(null);
        }

        // setup all in slots
        foreach (Item item in slots.Values) {
            if (item != null) {
                item.SetOwner(this);
                item.Level = data.GetItemLevel(item.GetItemType());
                totalWeight += item.GetWeight();
            }
        }

        // load up the pouch for consumables
        for (int i = 0; i < EquipmentData.POUCH_COUNT; ++i) {
            // A null placeholder is added first so that LoadPouchSlot can assign by index.
            pouchSlots.Add(null);
            yield return LoadPouchSlot(i);
        }

        // setup any items in those slots
        foreach (Item item in pouchSlots) {
            if (item != null) {
                item.SetOwner(this);
            }
        }
    }

    /// <summary>
    /// An empty name leaves the slot null. A null request logs an error and also leaves it empty,
    /// and otherwise the routine polls once per frame until the asset is ready.
    /// </summary>
    IEnumerator LoadSlot(ItemSlot slot) {

        string name = data.items.GetSlotItem(slot);
        if (String.IsNullOrEmpty(name) == false) {

            ItemRequest request = Equipment.GetItemDataAsync(name);
            if (request == null) {
                Debug.LogError("failed to load item visual: " + name);
                yield break;
            }

            while (request.isDone == false) {
                yield return null;
            }

            Item item = Equipment.GetItem(request.asset);
            slots[slot] = item;
        }

    }

    /// <summary>
    /// Same flow as LoadSlot, but it fills one pouch index.
    /// </summary>
    IEnumerator LoadPouchSlot(int index) {

        string name = data.items.GetPouchItem(index);
        if (String.IsNullOrEmpty(name) == false) {

            ItemRequest request = Equipment.GetItemDataAsync(name);
            if (request == null) {
                Debug.LogError("failed to load item visual: " + name);
                yield break;
            }

            while (request.isDone == false) {
                yield return null;
            }

            Item item = Equipment.GetItem(request.asset);
            pouchSlots[index] = item;
        }
    }

    // Update is called once per frame
    void Update() {

        // we don't want to run logic if not being "used"
        if (loaded == false) {
            // Before StartLoad completes, anim and the item data may not exist yet.
            return;
        }

        // off link navigation?
        if (agent.nextOffMeshLinkData.valid) {
            // Radius is zeroed as soon as a link lies ahead and is restored in
            // TraverseLinkFinished.
            agent.radius = 0;
        }

        // Only one traversal starts per link; animateOffMesh blocks further starts until
        // TraverseLinkFinished clears it.
        if (agent.isOnOffMeshLink && animateOffMesh == false) {

            UnityEngine.AI.OffMeshLinkData data = agent.currentOffMeshLinkData;
            Link link = Link.GetLinkFromOffMesh(data.offMeshLink);

            // add a callback
            animFinished += TraverseLinkFinished;

            animateOffMesh = true;
            linkEnd = data.endPos;

            // if we should rotate to face like for jump links
            if (link.ApplyRotation(this.transform)) {
                // When the link turns the character to face its direction, the agent stops
                // steering rotation until the link is finished.
                agent.updateRotation = false;
            }

            // Only jump and ladder links start an animation here.
            switch (link.type) {
                case LinkType.Jump:
                    anim.SetTrigger("jump");
                    break;
                case LinkType.Ladder:
                    anim.SetTrigger("climb");
                    break;
            }

        }

        {
            // Lerp with t = jumpSpeed * deltaTime moves a fixed share of the remaining gap each
            // frame, about 1/60 at jumpSpeed 1 and 60 fps; height stays fixed until the animator
            // reports falling.
            if (anim.jumping) {
                float x = Mathf.Lerp(position.x, linkEnd.x, jumpSpeed * Time.deltaTime);
                float z = Mathf.Lerp(position.z, linkEnd.z, jumpSpeed * Time.deltaTime);
                float y = position.y;
                if (anim.falling) {
                    y = Mathf.Lerp(position.y, linkEnd.y, jumpFallSpeed * Time.deltaTime);
                }
                position = new Vector3(x, y, z);
            }
            // Integrates the animator's velocity, using climbSpeed on the vertical axis and
            // climbMountSpeed on the horizontal ones.
            if (anim.climbing) {
                float x = position.x + anim.GetVelocity().x * climbMountSpeed * Time.deltaTime;
                float y = position.y + anim.GetVelocity().y * climbSpeed * Time.deltaTime;
                float z = position.z + anim.GetVelocity().z * climbMountSpeed * Time.deltaTime;
                position = new Vector3(x, y, z);
            }
        }
    }

    #region Move Controller

    /// <summary>
    /// Snaps to the link end and completes the link so the agent resumes its path. It restores
    /// radius and rotation, then unsubscribes so that later animation ends do not trigger it again.
    /// </summary>
    public void TraverseLinkFinished() {
        position = linkEnd;
        agent.CompleteOffMeshLink();
        agent.radius = agentRadius;
        agent.updateRotation = true;
        animateOffMesh = false;

        // remove my callback
        animFinished -= TraverseLinkFinished;
    }

    /// <summary>
    /// The switch runs in a coroutine over frames; Ready stays false until SetReady runs at the
    /// end.
    /// </summary>
    public void UpdateObstacle(bool enable = true) {
        pos = position;
        // mark the character as no longer ready
        Ready = false;
        if (enable) {
            StartCoroutine("EnableObstacleRoutine");
        } else {
            StartCoroutine("DisableObstacleRoutine");
        }
    }

    /// <summary>
    /// Any one-shot handlers on readyCallback run here.
    /// </summary>
    void SetReady() {
        Ready = true;
        if (readyCallback != null) {
            readyCallback(gameObject);
        }
    }

    /// <summary>
    /// Turns the agent off first, waits until the end of the frame, then turns the obstacle on, so
    /// the two are never active together.
    /// </summary>
    IEnumerator EnableObstacleRoutine() {

        // if the nav agent is active, disable it
        if (agent.enabled) {
            agent.enabled = false;
            agent.updatePosition = false;
        }

        // wait a frame
        yield return new WaitForEndOfFrame();

        // if the obstacle is NOT enabled, enable it
        if (obstacle.enabled == false) {
            obstacle.enabled = true;
        }

        // we ready
        SetReady();
    }

    /// <summary>
    /// The reverse of enabling. The obstacle is turned off, then the agent on, each followed by a
    /// wait until the end of the frame. The saved position is then restored and the agent warped
    /// there if it is on a NavMesh.
    /// </summary>
    IEnumerator DisableObstacleRoutine() {

        // if the obstract is enabled, disable it
        if (obstacle.enabled) {
            obstacle.enabled = false;
        }

        // wait a frame
        yield return new WaitForEndOfFrame();

        // renable updates
        if (agent.enabled == false) {
            agent.enabled = true;
        }

        yield return new WaitForEndOfFrame();

        position = pos;
        if(agent.isOnNavMesh) {
            agent.Warp(position);
        }

        // we ready
        SetReady();
    }
#endregion
    #region Actions

    /// <summary>
    /// Clears all per-turn action state and refills the available attacks.
    /// </summary>
    public void StartTurn() {

        lastMoveRate = MoveRate.None;
        lastMoveDistance = 0;
        fleeing = false;
        attackedLastTurn = false;
        noisyAction = false;
        lastAction = Actions.None;
        shotsTaken = 0;
        availableAttacks = GetAttacks();
        charging = false;
        lastUsedItem = -1;
    }

    /// out of action

    public void SetOutOfAction() {
        // Leadership is removed before the player picks a new leader, so this character is no
        // longer counted as leader.
        if (Leader) {
            Leader = false;
            player.AssignNewLeader();
        }

        CapsuleCollider collider = GetComponent<CapsuleCollider>();
        if (collider != null) {
            collider.enabled = false;
        }

        // release any collected items
        if (collectedItems.Count > 0) {
            // All collected gold is summed and all contents are merged into a single "bag" pickup
            // at the current position.
            Pickup bag = Pickup.Spawn("bag", position, 0.0f);
            for (int i = 0; i < collectedItems.Count; ++i) {
                bag.gold += collectedItems[i].gold;
                for (int j = 0; j < collectedItems[i].contents.Count; ++j) {
                    bag.AddToContents(collectedItems[i].contents[j]);
                }
            }
            collectedItems.Clear();
        }

        // Switches to agent mode; once ready, SetInactive turns the agent off too, leaving neither
        // obstacle nor agent. The subscription takes effect in time because the coroutine yields
        // before SetReady.
        UpdateObstacle(false);
        readyCallback += SetInactive;
    }

    public void SetLeader() {
        Leader = true;
    }

    void SetInactive(GameObject sender) {
        readyCallback -= SetInactive;
        agent.enabled = false;
    }

    /// Move
    public void Move(Vector3 position) {
        // A charge or a run uses 1.33 times the base speed, so 3.0 becomes 3.99; StopMove restores
        // it. Cover is dropped when the move starts.
        agent.updatePosition = true;
        if (charging || lastMoveRate == MoveRate.Run) {
            agent.speed = agentSpeed * 1.33f;
        }
        move.StartMove(position);
        coverType = CoverType.None;
    }

    /// <summary>
    /// Cover is recomputed at the point where the move stopped.
    /// </summary>
    public void StopMove() {
        // reset the speed back
        agent.speed = agentSpeed;
        RefreshCoverState();
    }

    /// Attack
    ///
    public void Attack() {
        anim.PlayAttackAnimation();
    }
    public void Fire(Vector3 target) {
        anim.PlayRangedAttackAnimation(target);
    }

    /// Attacked
    ///
    public void Attacked() {
        anim.SetTrigger("attacked 0");
    }

    /// Stunned
    ///
    public void Stunned() {
        anim.SetTrigger("stunned");
    }

    public void Recover() {
        anim.SetTrigger("recover");
    }

    /// Die
    ///
    public void Die() {
        // Hides the marker and the held items before the death animation.
        marker.Hide();
        anim.SetItemVisibility(false, true);
        anim.SetTrigger("die");
    }

    /// Taunt
    ///
    public void Taunt() {
        // Taunt and Rally both play a taunt variant picked at random.
        anim.TriggerTaunt(AnimatedCharacter.GetRNG().Range(0, 2));
    }

    public void Rally() {
        anim.TriggerTaunt(AnimatedCharacter.GetRNG().Range(0, 2));
    }

    /// Run Away
    ///
    Vector3 runTo;
    /// <summary>
    /// Running away happens in two steps: switch to agent mode, then StartRun once ready. runTo is
    /// set before the coroutine reaches SetReady.
    /// </summary>
    public void RunAway(Vector3 destination) {
        UpdateObstacle(false);
        readyCallback += StartRun;

        runTo = destination;
    }

    /// <summary>
    /// Unsubscribes first so it runs once, then moves to runTo and waits for the target to be
    /// reached.
    /// </summary>
    void StartRun(GameObject sender) {
        agent.updatePosition = true;

        readyCallback -= StartRun;

        move.StartMove(runTo);
        move.targetReachedCallback += RunFinished;

        // stand up
        anim.Crouch(false);
    }

    /// <summary>
    /// StopMove restores the speed and refreshes cover at the end point.
    /// </summary>
    void RunFinished(GameObject sender) {
        move.targetReachedCallback -= RunFinished;

        StopMove();
    }

    #endregion

    #region Animation

    public void OnAnimFinished() {
        if (animFinished != null) {
            animFinished();
        }
    }
    /// <summary>
    /// Sound is muted along with the model when the character is not visible.
    /// </summary>
    public void SetVisible(bool visible) {
        anim.SetVisible(visible);
        anim.playSound = visible;
    }
    #endregion

    #region Selection

    public void Select(bool enable, bool target = false) {
        marker.ShowHighlight(enable, target);
    }

    /// <summary>
    /// Hidden characters get greyscale factor 1 and a 0.75 grey tint; visible ones return to 0 and
    /// white.
    /// </summary>
    void UpdateHiddenVisual() {
        if (lastHidden != hidden) {
            float greyscale = hidden ? 1.0f : 0.0f;
            Color tintColor = hidden ? new Color(0.75f, 0.75f, 0.75f) : new Color(1, 1, 1);

            anim.SetMaterialFloat("_GreyscaleFactor", greyscale);
            anim.SetMaterialColor("_Color", tintColor);
        }
    }

    #endregion

    #region Draw

    /// <summary>
    /// Red sphere shows the obstacle radius plus 0.5, and cyan wire sphere shows GetAttackRange.
    /// </summary>
    void OnDrawGizmos() {
        if (obstacle) {
            Gizmos.color = new Color(1, 0, 0, 0.5f);
            Gizmos.DrawSphere(position, obstacle.radius + 0.5f);
        }

        // attack range
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(position, GetAttackRange());
    }

#endregion

#region Stats

    // Loot
    public void AddCollectedItem(Pickup item) {
        collectedItems.Add(item);
    }
    public List<Pickup> GetCollectedItems() {
        return collectedItems;
    }

    // bonus from cover
    public int GetCoverMod(int mod) {
        // Expects a ranged weapon in the left hand, because GetSlotRangeItem returns null
        // otherwise.
        RangedItem item = GetSlotRangeItem(ItemSlot.LeftHand);
        return ApplyAbilities("cover", item.GetCoverMod(mod));
    }


    // distance
    public int GetDistanceToTarget(Character target) {
        // Distance is halved and rounded half to even, so 7 units gives 4 and 5 units gives 2,
        // then passed through "range" abilities.
        int distance = Mathf.RoundToInt(Mathf.Abs(Vector3.Distance(position, target.position) / 2.0f));
        return ApplyAbilities("range", distance);
    }

    public MoveRate GetWeaponMoveRate() {
        RangedItem item = GetSlotRangeItem(ItemSlot.LeftHand);
        if (item != null) {
            // The weapon's move rate goes through "moveandfire" abilities as an int and is cast
            // back; without a ranged weapon the result is Run.
            return (MoveRate)ApplyAbilities("moveandfire", (int)item.moveRate);
        }
        return MoveRate.Run;
    }

    public int GetShotCount() {
        RangedItem item = GetSlotRangeItem(ItemSlot.LeftHand);
        if (item != null) {
            // Without a ranged weapon the shot count is 0.
            return ApplyAbilities("shots", item.GetShots());
        }
        return 0;
    }

    #endregion

    #region Abilities

    /// <summary>
    /// Each ability gets this character as its owner.
    /// </summary>
    private void LoadAbilities(CharacterData data) {
        abilities = AbilityManager.InstantiateAbilities(data.abilities);
        for (int i = 0; i < abilities.Count; ++i) {
            abilities[i].owner = this;
        }
    }

    /// <summary>
    /// The value is passed through each ability in list order and then each pouch consumable, each
    /// one seeing the previous result. Every non-null pouch entry must be a ConsumableItem for the
    /// cast to succeed.
    /// </summary>
    public int ApplyAbilitiesToStat(Characteristic stat, int val) {
        int chaVal = val;
        for (int i = 0; i < abilities.Count; ++i) {
            chaVal = abilities[i].ApplyToStat(stat, chaVal);
        }

        // pouch
        for (int i = 0; i < EquipmentData.POUCH_COUNT; ++i) {
            ConsumableItem item = (ConsumableItem)GetPouchSlotItem(i);
            if (item != null) {
                chaVal = item.ApplyToStat(stat, chaVal);
            }
        }

        return chaVal;
    }
    /// <summary>
    /// Same chain as ApplyAbilitiesToStat, but it is keyed by a string such as "range", "shots" or
    /// "weight" instead of a Characteristic.
    /// </summary>
    public int ApplyAbilities(string type, int val) {
        int result = val;
        for (int i = 0; i < abilities.Count; ++i) {
            result = abilities[i].Apply(type, result);
        }

        // pouch
        for (int i = 0; i < EquipmentData.POUCH_COUNT; ++i) {
            ConsumableItem item = (ConsumableItem)GetPouchSlotItem(i);
            if (item != null) {
                result = item.Apply(type, result);
            }
        }

        return result;
    }

    /// <summary>
    /// Float version of the same chain.
    /// </summary>
    public float ApplyAbilities(string type, float val) {
        float result = val;
        for (int i = 0; i < abilities.Count; ++i) {
            result = abilities[i].Apply(type, result);
        }

        // pouch
        for (int i = 0; i < EquipmentData.POUCH_COUNT; ++i) {
            ConsumableItem item = (ConsumableItem)GetPouchSlotItem(i);
            if (item != null) {
                result = item.Apply(type, result);
            }
        }
        return result;
    }

    /// <summary>
    /// Bool version; CanStun uses it with "stun".
    /// </summary>
    public bool ApplyAbilities(string type, bool val) {
        bool result = val;
        for (int i = 0; i < abilities.Count; ++i) {
            result = abilities[i].Apply(type, result);
        }

        // pouch
        for (int i = 0; i < EquipmentData.POUCH_COUNT; ++i) {
            ConsumableItem item = (ConsumableItem)GetPouchSlotItem(i);
            if (item != null) {
                result = item.Apply(type, result);
            }
        }
        return result;
    }

    /* Stealth */
    public void RefreshHiddenState() {
        // Characters of the local player, and any playback mode other than Normal, are not
        // affected.
        if (player.IsLocal || BattleController.playbackMode != PlaybackMode.Normal) {
            return;
        }

        // The model is not rendered at or below Invisible, particles show only above Visible, and
        // the marker, shadow and item effects show only at exactly Visible.
        SetVisible(hiddenState <= HiddenState.Invisible ? false : true);
        anim.showParticles = hiddenState <= HiddenState.Visible ? false : true;

        if (hiddenState == HiddenState.Visible) {
            marker.Show();
            shadow.SetActive(true);
            for (int i = 0; i < usedItemEffects.Count; ++i) {
                usedItemEffects[i].Show();
            }
        } else {
            marker.Hide();
            shadow.SetActive(false);
            for (int i = 0; i < usedItemEffects.Count; ++i) {
                usedItemEffects[i].Hide();
            }
        }
    }

    #endregion

    /* Testing */
    public void LookAt(Vector3 target) {
        // Keeps the look target at the character's own height so only its facing turns.
        Vector3 pos = target;
        pos.y = position.y;
        transform.LookAt(pos);
    }

    // mental

    void ApplyMentalState() {
        // Flags from the data are ORed into the current state, and Fear also grants FearImmune.
        // The whole bitmask is then passed through "mental" abilities as an int.
        MentalState state = data.GetMentalState();
        if ((state & MentalState.Fear) != 0) {
            mentalState |= MentalState.Fear | MentalState.FearImmune;
        }
        if ((state & MentalState.FearImmune) != 0) {
            mentalState |= MentalState.FearImmune;
        }
        if ((state & MentalState.Hatred) != 0) {
            mentalState |= MentalState.Hatred;
        }
        if ((state & MentalState.Stupid) != 0) {
            mentalState |= MentalState.Stupid;
        }
        if ((state & MentalState.Frenzy) != 0) {
            mentalState |= MentalState.Frenzy;
        }

        int stateValue = (int)mentalState;
        stateValue = ApplyAbilities("mental", stateValue);
        mentalState = (MentalState)stateValue;
    }


    public void UpdateMentalState(MentalState state) {
        // Replaces every flag at once rather than adding to them.
        mentalState = state;
    }

    public MentalState GetMentalState() {
        return mentalState;
    }

    public bool FearCausing() {
        return (mentalState & MentalState.Fear) != 0 ? true : false;
    }
    public bool ImmuneToFear() {
        // Frenzy counts as immunity even without the FearImmune flag.
        return ((mentalState & MentalState.FearImmune) != 0 
            || (mentalState & MentalState.Frenzy) != 0) ? true : false;
    }

    public void UpdateMarker() {
        if (marker) {
            marker.Refresh();
        }
    }

    public float GetHealth() {
        // Measured over the full range from out of action to full health; with Wounds 2 and
        // KnockDownWounds 2, hp 0 gives 2/4 = 0.5 and hp -2 gives 0.
        float hp = HitPoints + stat.KnockDownWounds;
        float max = (stat.Wounds + stat.KnockDownWounds);
        return hp/max;
    }

    public bool NoisyAction() {
        return attackedLastTurn && noisyAction;
    }
    public void CheckNoisyAction() {
        // A ranged item asks the weapon whether it is noisy, and any other item is always noisy;
        // with no active item the flag is left as it was.
        if (ActiveItem != null) {
            if (Equipment.CompareBaseItemType(ActiveItem, typeof(RangedItem))) {
                RangedItem range = (RangedItem)ActiveItem;
                noisyAction = range.IsNoisy();
            } else {
                noisyAction = true;
            }
        }
    }

    public void RefreshCoverState() {
        // Only FullCover or None is ever set here.
        coverType = Map.PointInCover(position) == true ? CoverType.FullCover : CoverType.None;
    }

    public MoveRate GetMoveRate(float distance) {
        // With GetMove 8, a distance of 5 gives Move, 9 gives Run and 0 gives None; distances
        // beyond the run range also give Run.
        if (distance > GetMove()) {
            return MoveRate.Run;
        }
        else if (distance > 0.0f) {
            return MoveRate.Move;
        }
        return MoveRate.None;
    }

    public void EnableBehaviour(BattleController battleController) {
        // Uses Unity's object-to-bool check, so the behaviour is added only once and later calls
        // do nothing; the template must have come from Load.
        if (behaviour == false) {
            behaviour = AIBehaviour.AddBehaviour(this.gameObject, template.behaviour);
            behaviour.Init(battleController);
        }
    }

    public AIBehaviour GetBehaviour() {
        return behaviour;
    }
}
