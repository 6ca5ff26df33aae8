/*
 * Shows how one warrior's value for a single characteristic is built up, one row per source: a
 * base value, the recorded history, equipped item bonuses, ability bonuses and, for Move, a weight
 * penalty. Init hides the label, description and row group, then starts Load. Load first fetches
 * the four equipment slots one after another. It then builds abilities against those items, sets
 * the localisation tags and creates the rows, and only then shows the hidden objects again. The
 * slot dictionary, ability list and total weight are filled by the loading steps and read by the
 * row-building steps, so those steps must run in that order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class StatInfoPanel : MonoBehaviour {

    public Text labelText;
    public Text descriptionText;

    public Color neutral;
    public Color positive;
    public Color negative;

    public GameObject historyGroup;

    /// <summary>
    /// When false, equipped items add no bonus rows, though their weight still counts toward the
    /// Move reduction.
    /// </summary>
    public bool applyItemBonus = true;
    /// <summary>
    /// When true and the right hand is still empty after loading, a Fist is put there so its level,
    /// weight and bonuses count like any other item.
    /// </summary>
    public bool loadFist = true;

    /// <summary>
    /// Sum of GetWeight over every non-null slot item, rebuilt on each load and used only for the
    /// Move weight row.
    /// </summary>
    private int totalWeight;

    /// <summary>
    /// Every row object this panel created, kept so the next Init can destroy them.
    /// </summary>
    private List<GameObject> historyItems = new List<GameObject>();

    /// <summary>
    /// Rebuilt on each load with exactly four keys, each null until its item loads; later steps
    /// index it directly, so all four keys must be present.
    /// </summary>
    private Dictionary<ItemSlot, Item> slots = new Dictionary<ItemSlot, Item>();
    private List<Ability> abilities = new List<Ability>();

    /// <summary>
    /// Stops any earlier load, clears rows from any earlier warrior and hides the panel until the
    /// asynchronous load has filled it, so stale or half-built rows are never shown.
    /// </summary>
    public void Init( CharacterData data, Characteristic characteristic )
    {
        StopAllCoroutines();
        ClearHistoryItems();

        labelText.gameObject.SetActive( false );
        descriptionText.gameObject.SetActive( false );
        historyGroup.SetActive( false );

        StartCoroutine( Load( data, characteristic ) );
    }

    private IEnumerator Load( CharacterData data, Characteristic characteristic )
    {   
        // Items must be in place first, because abilities take the right-hand item and the rows
        // read item bonuses and total weight.
        yield return LoadItems( data );

        abilities.Clear();
        LoadAbilities( data );

        SetupText( characteristic );
        SetupHistory( data, characteristic );
        
        labelText.gameObject.SetActive( true );
        descriptionText.gameObject.SetActive( true );
        historyGroup.SetActive( true );
    }
    
    private IEnumerator LoadItems( CharacterData data )
    {
        slots.Clear();
        slots.Add( ItemSlot.Head, null );
        slots.Add( ItemSlot.Armour, null );
        slots.Add( ItemSlot.RightHand, null );
        slots.Add( ItemSlot.LeftHand, null );

        // Slots load in turn; a slot whose name is empty or whose request is null stays null.
        yield return LoadSlot( data, ItemSlot.Head );
        yield return LoadSlot( data, ItemSlot.Armour );
        yield return LoadSlot( data, ItemSlot.RightHand );
        yield return LoadSlot( data, ItemSlot.LeftHand );

        // The Fist is added after all requests, so it only fills a right hand that ended up with
        // no item.
        if ( slots[ ItemSlot.RightHand ] == null && loadFist )
        {
            slots[ ItemSlot.RightHand ] = new Fist( null );
        }

        totalWeight = 0;

        // Each item's level is set from the character's level for that item type, then its weight
        // is added; for example, items reporting weights 2 and 3 give a total of 5.
        foreach ( Item item in slots.Values )
        {
            if ( item != null )
            {
                item.Level      = data.GetItemLevel( item.GetItemType() );
                totalWeight += item.GetWeight();
            }
        }
    }

    private IEnumerator LoadSlot( CharacterData character, ItemSlot slot )
    {
        string name = character.items.GetSlotItem( slot );

        if ( !string.IsNullOrEmpty( name ) )
        {
            ItemRequest request = Equipment.GetItemDataAsync( name );

            if ( request == null )
            {
                yield break;
            }

            // Polls once per frame until the asynchronous request completes.
            while ( !request.isDone )
            {
                yield return null;
            }

            Item item = Equipment.GetItem( request.asset );
            slots[ slot ] = item;
        }
    }

    private void LoadAbilities( CharacterData data )
    {
        // Replaces the list with new instances built from the character's ability entries.
        abilities = AbilityManager.InstantiateAbilities( data.abilities );

        for ( int i = 0; i < abilities.Count; i++ )
        {
            // The type check is an exact match, so subclasses are not handled; the matching
            // ability receives the right-hand item cast to CombatItem.
            if ( abilities[ i ].GetType() == typeof( IgnoreTwoHandedPenaltyAbility ) )
            {
                IgnoreTwoHandedPenaltyAbility ability = ( IgnoreTwoHandedPenaltyAbility ) abilities[ i ];
                ability.rightItem = ( CombatItem )slots[ ItemSlot.RightHand ];
            }
        }
    }

    private void SetupText( Characteristic characteristic )
    {
        LocalisedText locText = labelText.GetComponent<LocalisedText>();

        if ( locText != null )
        {
            // Label and description keys share the stat's string form as their suffix, each under
            // its own prefix.
            locText.Tag = "t.stat.label." + StatLine.GetStringFromStat( characteristic );
        }

        locText = descriptionText.GetComponent<LocalisedText>();

        if ( locText != null )
        {
            locText.Tag = "t.stat.desc." + StatLine.GetStringFromStat( characteristic );
        }
    }

    private void SetupHistory( CharacterData data, Characteristic characteristic )
    {
        StatLineData stats = data.stats;
        // The characteristic's enum value indexes the character's stat array directly.
        int baseValue = stats.stat[ ( int )characteristic ];

        List<StatHistoryData> history   = stats.GetHistory( characteristic );

        // Move's base row shows the value twice, as 4/4 for a base of 4, matching the two-part
        // weight row added at the end.
        if ( characteristic == Characteristic.Move )
        {
            historyItems.Add( AddBaseMoveStat( baseValue ) );
        }
        else
        {
            historyItems.Add( AddBaseStat( baseValue ) );
        }

        // Recorded history rows follow the base row in stored order.
        for ( int i = 0; i < history.Count; i++ )
        {
            historyItems.Add( AddHistoryItem( history[ i ] ) );
        }

        if ( applyItemBonus )
        {
            foreach ( Item source in slots.Values )
            {
                if ( source != null )
                {
                    // Weapons in the hand slots never add to Defence here; armour held in a hand, such as a shield, can.
                    if ( source.GetSlot() == ItemSlot.RightHand || source.GetSlot() == ItemSlot.LeftHand )
                    {
                        if ( characteristic == Characteristic.Defence && !Equipment.CompareBaseItemType( source, typeof( ArmourItem ) ) )
                        {
                            continue;
                        }
                    }

                    // Only a nonzero bonus gets a row, recorded as a Weapon entry whose data is
                    // the item type.
                    int bonus = source.GetStatBonus( characteristic );

                    if ( bonus != 0 )
                    {
                        StatHistoryData historyItem = new StatHistoryData();

                        historyItem.type = StatHistoryType.Weapon;
                        historyItem.data = source.GetItemType();
                        historyItem.stat = ( int )characteristic;
                        historyItem.amount = bonus;

                        historyItems.Add( AddHistoryItem( historyItem ) );
                    }
                }
            }
        }

        foreach ( Ability ability in abilities )
        {
            // Applying an ability to 0 yields just its change to this stat; an ability adding 1
            // gives 1 and a "+1" skill row.
            int bonus   = ability.ApplyToStat( characteristic, 0 );

            if ( bonus != 0 )
            {
                StatHistoryData historyItem = new StatHistoryData();

                historyItem.type   = StatHistoryType.Skill;
                historyItem.data   = "skill";
                historyItem.stat   = ( int )characteristic;
                historyItem.amount = bonus;

                historyItems.Add( AddHistoryItem( historyItem ) );
            }
        }

        if ( characteristic == Characteristic.Move )
        {
            // The reduction has two parts shown as "a/b", and a row is added only if either part
            // is nonzero; 1 and 2 give "1/2 (weight)" in the negative colour.
            int[] result = Equipment.GetMoveReduction( totalWeight );

            if ( result[ 0 ] != 0 || result[ 1 ] != 0 )
            {
                string reduction = string.Empty + result[ 0 ] + "/" + result[ 1 ];

                historyItems.Add( AddWeightItem( reduction ) );
            }
        }
    }

    private GameObject AddBaseStat( int value )
    {
        // Each row is a new instance of the HistoryItem resource; a row without a Text component
        // is still parented and tracked, only left blank.
        GameObject item = Instantiate( ( GameObject )Resources.Load( "HistoryItem" ) );
        Text text = item.GetComponent<Text>();

        if ( text != null )
        {
            text.text = value.ToString();
            text.color = neutral;
        }

        // Passing false keeps the row's own local layout values instead of its world position when
        // it joins the group.
        item.transform.SetParent( historyGroup.transform, false );
        return item;
    }

    private GameObject AddBaseMoveStat( int value )
    {
        GameObject item = Instantiate( ( GameObject )Resources.Load( "HistoryItem" ) );
        Text text = item.GetComponent<Text>();

        if ( text != null )
        {
            text.text = string.Empty + value + "/" + value;
            text.color = neutral;
        }

        item.transform.SetParent( historyGroup.transform, false );
        return item;
    }

    private GameObject AddWeightItem( string str )
    {
        GameObject item = Instantiate( ( GameObject )Resources.Load( "HistoryItem" ) );
        Text text = item.GetComponent<Text>();

        if ( text != null )
        {
            text.text = str + " (weight)";
            text.color = negative;
        }

        item.transform.SetParent( historyGroup.transform, false );
        return item;
    }

    private GameObject AddHistoryItem( StatHistoryData data )
    {
        GameObject item = Instantiate( ( GameObject )Resources.Load( "HistoryItem" ) );
        Text text = item.GetComponent<Text>();

        if ( text != null )
        {
            // Positive amounts get an explicit plus and negatives keep their own minus, so 2 shows
            // as "+2" and -1 as "-1".
            text.text = data.amount > 0 ? "+" : string.Empty;
            text.text += data.amount;

            string suffix = string.Empty;

            if ( data.type == StatHistoryType.Injury )
            {
                // For injuries the data's last character is dropped and the rest is parsed as the
                // injury result number, so "31" becomes 3.
                string injuryResult = data.data.Substring( 0, data.data.Length - 1 );
                suffix = " (" + InjuryResolver.InjuryResultToString( ( InjuryResult )int.Parse( injuryResult ) ) + ")";
            }
            else if ( data.type == StatHistoryType.SkillIncrease )
            {
                suffix = " (" + Localisation.GetString( "t.stat.label.info.skillincrease" ) + ")";
            }
            else if ( data.type == StatHistoryType.Weapon )
            {
                suffix = " (" + Localisation.GetString( "t.stat.label.info.item" ) + ")";
            }
            else if ( data.type == StatHistoryType.Potion )
            {
                suffix = " (potion)";
            }
            else if ( data.type == StatHistoryType.Skill )
            {
                suffix = " (" + Localisation.GetString( "t.stat.label.info.skill" ) + ")";
            }

            text.text += suffix;
            // Amounts above zero use the positive colour and every other amount uses the negative
            // one.
            text.color = data.amount > 0 ? positive : negative;
        }

        item.transform.SetParent( historyGroup.transform, false );
        return item;
    }

    private void ClearHistoryItems()
    {
        for ( int i = 0; i < historyItems.Count; i++ )
        {
            Destroy( historyItems[ i ].gameObject );
        }

        // The list is emptied after the objects are destroyed so the next history starts with no
        // entries.
        historyItems.Clear();
    }

    //----------------------------------------------------------------------
    public void Close()
    {
        // Hiding goes through SendMessage, so any component on this object with a Hide method
        // handles it.
        gameObject.SendMessage( "Hide" );
    }
    //----------------------------------------------------------------------
}
