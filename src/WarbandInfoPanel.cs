/*
 * Runs the camp menu for the active warband. Init resets the avatars, loads the save if needed,
 * dresses the first avatar as the warband's agent and refreshes the counters. It then chooses
 * between a tutorial step and the shard-selling dialog. A blocker is shown while a dialog or
 * tutorial step waits, and the dialog's callback hides it again. The tutorial moves through camp1
 * (a sequence of narrative texts), camp2 (naming the warband, then opening it) and a skill prompt,
 * each started from an earlier callback or button handler. The static current values let a new
 * panel's counters animate from the figures shown last.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class WarbandInfoPanel : MenuPanel {

    /// <summary>
    /// Last values shown by the counters; because they are static, a new panel instance animates
    /// from them to the warband's present values.
    /// </summary>
    public static int currentGold;
    public static int currentRating;
    public static int currentShards;
    public static int currentTotalShards;
    public static int currentFate;

    /// <summary>
    /// Rating at the last warband fetch; Init fetches again only when the volatile rating differs
    /// from it.
    /// </summary>
    public static int lastVolatileRating;

    public LocalisedText title;

    public WarriorSelectPanel selectPanel;

    public ShardPanel shardPanel;

    public GameObject buttonPanel;
    public GameObject infoPanel;

    public CounterText goldLabel;
    public CounterText ratingLabel;
    public CounterText shardLabel;
    public CounterText totalShardsLabel;
    public CounterText fateLabel;

    public InputField nameLabel;
    public TutorialText[] tutorialText1;

    /// <summary>
    /// Index of the next camp1 text to show; it also numbers the dismissal metric.
    /// </summary>
    int current;

    public GameObject blocker;
    public CharacterDialog npcDialog;

    public GameObject mainMenuButton;

    public Animator nameBoxAnimator;
    public Animator warbandButtonAnimator;

    public Image factionIcon;

    private WarbandData warband;

    /// <summary>
    /// Set when the camp2 step begins; only while it is true do renaming and opening the warband
    /// report tutorial progress, and only then does renaming start the next tutorial step.
    /// </summary>
    private bool tutorial2Active;

    private TutorialText currentText;

    //----------------------------------------------------------------------
    public override void Init()
    {
        base.Init();

        blocker.SetActive(false);
        shardPanel.SendMessage( "Hide" );

        GameObject fadeCanvas = GameObject.FindGameObjectWithTag( "FadeCanvas" );

        if ( fadeCanvas != null )
        {
            FadeAnim fade = fadeCanvas.GetComponent<FadeAnim>();
            // Fades the canvas from 1 to 0, and StartTutorial waits the same duration before
            // destroying it.
            fade.FadeCanvas( 1.0f, 0.0f, fade.outDuration );
            StartCoroutine( StartTutorial( fadeCanvas, fade.outDuration ) );
        }
        
        Avatar[] avatars = GameObject.FindObjectsOfType<Avatar>();

        for ( int i = 0; i < avatars.Length; i++ )
        {
            avatars[ i ].Clear();
        }

        // The save is loaded only when no warband is active yet, before the warband is read below.
        if ( GameController.GetActiveWarband() == null )
        {
            GameController.Instance.LoadSave();
        }
	
        MenuSystem.SelectedCharacter = null;

        warband = GameController.GetActiveWarband();

        UpdateInfoPanel();

        WarbandTemplateData warbandTemplate = WarbandTemplate.Instance.GetWarbandTemplate( warband.type );
        WarriorTemplateData agentTemplate = warbandTemplate.GetWarriorTemplate( "agent" );

        title.Tag = warbandTemplate.campName;

        if ( avatars.Length > 0 )
        {
            Avatar avatar = avatars[ 0 ];
            CharacterData character = warbandTemplate.GenerateCharacter( agentTemplate );

            // The agent is generated from the template, then its left hand is emptied and its
            // colours are replaced by the template's first two colours.
            character.items.SetSlotItem( ItemSlot.LeftHand, string.Empty );

            character.customColors.Clear();
            character.customColors.Add( ColorData.FromColor( agentTemplate.colours.Get( 0 ) ) );
            character.customColors.Add( ColorData.FromColor( agentTemplate.colours.Get( 1 ) ) );

            avatar.Init( character );

            StartCoroutine( LoadAgentModels( avatar ) );
        }

        int rating = warband.GetVolatileRating();

        // A fetch runs only for a positive rating that differs from the last one fetched; 150
        // after 150 does nothing, while 160 after 150 fetches and records 160.
        if ( rating > 0 )
        {
            if ( lastVolatileRating != rating )
            {
                MordheimApi api = MordheimApi.Create();
                api.FetchWarbands( warband );
                lastVolatileRating = rating;
            }
        } 
        
        nameLabel.text = warband.name;

        // The shard dialog is offered only when SetupTutorial started no tutorial step.
        if ( !SetupTutorial() )
        {
            if ( warband.canSellShards )
            {
                blocker.SetActive( true );

                npcDialog.Show( TutorialManager.GetNPCData( warband.type ), Localisation.GetString( "t.shards.npctext" ), 0.0f, 0.0f, delegate
                {
                    blocker.SetActive( false );

                    // Closing the dialog opens the shard panel and hides the button and info
                    // panels.
                    shardPanel.Open( warband );

                    if ( buttonPanel != null )
                    {
                        buttonPanel.SendMessage( "Hide" );
                    }

                    if ( infoPanel != null )
                    {
                        infoPanel.SendMessage( "Hide" );
                    }
                } );
            }
        }
    }

    private IEnumerator LoadAgentModels( Avatar avatar )
    {
        GameObject obj = GameObject.FindGameObjectWithTag( "HeadRenderer" );
        HeadRenderer headRenderer = obj.GetComponent<HeadRenderer>();
        
        // Head data is added and rendered to a texture before the model loads, and each step is
        // awaited in turn.
        yield return headRenderer.AddHeadData( avatar.GetData() );
        yield return headRenderer.RenderToTexture();
       
        yield return avatar.LoadModel();
    }

    private bool SetupTutorial()
    {
        // Every camp1 text starts invisible and moves the sequence on when acted on.
        for ( int i = 0; i < tutorialText1.Length; i++ )
        {
            tutorialText1[ i ].SetAlpha( 0.0f );
            tutorialText1[ i ].action = Tutorial1Continue;
        }

        PlayerData player = GameController.GetPlayerData();

        // Camp panels are shown when no tutorial has started or camp1 is done; otherwise they are
        // hidden, the blocker stays on and true is returned.
        if ( !player.tutorialStarted || TutorialManager.Completed( "camp1" ) )
        {
            if ( buttonPanel != null )
            {
                buttonPanel.SendMessage( "Show" );
            }

            if ( infoPanel != null )
            {
                infoPanel.SendMessage( "Show" );
            }

            // After the cryer section and before the skill tutorial is done, the skill prompt goes
            // to the first living character with unspent points.
            if ( TutorialManager.Completed( "cryer" ) && !player.TutorialCompleted( "skill" ) )
            {
                CharacterData character = warband.characters.Find( x => !x.dead && x.points > 0 );

                if ( character != null )
                {
                    Tutorial3Continue( character );
                    return true;
                }
            }
        }
        else
        {
            blocker.SetActive( true );
            mainMenuButton.SetActive( false );

            if ( buttonPanel != null )
            {
                buttonPanel.SendMessage( "Hide" );
            }

            if ( infoPanel != null )
            {
                infoPanel.SendMessage( "Hide" );
            }

            return true;
        }

        return false;
    }

    private IEnumerator StartTutorial( GameObject fadeCanvas, float duration )
    {
        mainMenuButton.SetActive( false );

        string next = TutorialManager.Instance.GetNext( TutorialManager.CurrentProgress() );

        if ( next == "camp1" )
        {
            // prevent any warbands from flashing on start
            Avatar[] avatars = GameObject.FindObjectsOfType<Avatar>();

            for ( int i = 0; i < avatars.Length; i++ )
            {
                avatars[ i ].gameObject.SetActive( false );
            }
        }

        yield return new WaitForSeconds( duration );

        Destroy( fadeCanvas );

        // Only camp1 and camp2 start anything here; any other value, or null, leaves the screen as
        // Init set it.
        if ( next != null )
        {
            if ( next == "camp1" )
            {
                Tutorial1Continue();
            }
            else if ( next == "camp2" )
            {
                tutorial2Active = true;

                blocker.SetActive( true );

                npcDialog.Show( TutorialManager.GetNPCData( warband.type ), Localisation.GetString( "t.tutorial.npctext.camp.a" ), 0.0f, 0.0f, delegate
                {
                    Metrics.TutorialProgress( "dismissCampAgent1" );

                    InstructionText.ShowInstruction( "t.tutorial.text.camp2.a", null, null );

                    // Every button in the button panel is disabled; Tutorial2Continue later
                    // re-enables only the warband button.
                    Button[] buttons = buttonPanel.GetComponentsInChildren<Button>();
            
                    for ( int j = 0; j < buttons.Length; j++ )
                    {
                        buttons[ j ].interactable = false;
                    }

                    nameBoxAnimator.SetTrigger( "Flash" );
                    blocker.SetActive( false );
                } );
            }
        }
    }

    private void Tutorial1Continue()
    {
        // The first call has nothing to hide; each later call hides the current text and reports
        // it with the already advanced count, so dismissing the first text reports 1.
        if ( currentText )
        {
            currentText.Hide();
            Metrics.TutorialProgress( "dismissCampNarrative" + current );
        }

        // After the last text the blocker is removed, camp1 is completed and the tutorial moves
        // on.
        if ( current < tutorialText1.Length )
        {
            currentText = tutorialText1[ current ];
            currentText.Show();
            current++;
        }
        else
        {
            blocker.SetActive( false );
            TutorialManager.CompleteSection( "camp1" );
            TutorialManager.Continue();
        }
    }

    private void Tutorial2Continue()
    {
        blocker.SetActive( true );

        InstructionText.Remove();

        npcDialog.Show( TutorialManager.GetNPCData( warband.type ), Localisation.GetString( "t.tutorial.npctext.camp.b", new System.Collections.Generic.Dictionary<string, object>() { { "warband", warband.name } } ), 0.0f, 0.0f, delegate
        {
            Metrics.TutorialProgress( "dismissCampAgent2" );
            InstructionText.ShowInstruction( "t.tutorial.text.camp2.b", null, null );
            Button button = warbandButtonAnimator.GetComponent<Button>();
            button.interactable = true;
            warbandButtonAnimator.SetTrigger( "Flash" );

            // The name field is locked once naming has moved the tutorial on.
            nameLabel.interactable = false;
            blocker.SetActive( false );
        } );
    }

    private void Tutorial3Continue( CharacterData character )
    {
        // This flag is set before the skill prompt opens.
        TutorialManager.SetSkillFlag();

        mainMenuButton.SetActive( false );

        blocker.SetActive( true );
        npcDialog.Show( TutorialManager.GetNPCData( warband.type ), Localisation.GetString( "t.tutorial.npctext.skill", new System.Collections.Generic.Dictionary<string, object>() { { "name", character.GetName() } } ), 0.0f, 0.0f, delegate
        {
            InstructionText.ShowInstruction( "t.tutorial.text.skill.a", null, null );
            Button button = warbandButtonAnimator.GetComponent<Button>();
            button.interactable = true;
            warbandButtonAnimator.SetTrigger( "Flash" );

            blocker.SetActive( false );
        } );
    }

    //----------------------------------------------------------------------
    public override void Select( GameObject sender )
    {
        WarriorCustomise();
    }
    //----------------------------------------------------------------------
    public void OpenWarriorSelect()
    {
        if ( selectPanel != null )
        {
            selectPanel.Open( gameObject );
        }
    }

    //----------------------------------------------------------------------
    public void WarriorCustomise()
    {
        MenuSystem.LoadMenuScreen( "equip", true );
    }
    //----------------------------------------------------------------------
    public void UpdateName()
    {
        // A name flagged by the word filter is replaced with the warband type's default name and a
        // warning is shown; the warband keeps its old name.
        if ( Crosstales.BWF.BWFManager.Contains( nameLabel.text ) )
        {
            nameLabel.text = Localisation.GetString( "t.warband.name." + warband.type );

            DialogBox.ShowDialog( Localisation.GetString( "t.dialog.title.warn" ),
                Localisation.GetString( "t.dialog.offensive" ), DialogType.Close );
        }
        else
        {
            // Punctuation is stripped before the empty check, so "!!" strips to nothing and is
            // replaced by the default name.
            if ( string.IsNullOrEmpty( GameController.StripPunctuation( nameLabel.text ) ) )
            {
                nameLabel.text = Localisation.GetString( "t.warband.name." + warband.type );
                DialogBox.ShowDialog( Localisation.GetString( "t.dialog.title.warn" ), Localisation.GetString( "t.dialog.emptyname" ), DialogType.Close );
            }
            else
            {
                nameLabel.text = GameController.StripPunctuation( nameLabel.text );
                warband.name = nameLabel.text;

                Metrics.CustomEvent( "warbandUpdated", new System.Collections.Generic.Dictionary<string, object>() { { "changeType", "Name" } } );

                // During camp2, a valid name moves the tutorial to its next dialog.
                if ( tutorial2Active )
                {
                    Metrics.TutorialProgress( "namedWarband" );
                    Tutorial2Continue();
                }
            }
        }
    }
    //----------------------------------------------------------------------
    public void OpenWarband()
    {
        // camp2 is completed whenever the warband is opened; the roster screen loads only when
        // TutorialManager.Continue returns false.
        TutorialManager.CompleteSection( "camp2" );

        InstructionText.Remove();

        if ( tutorial2Active )
        {
            Metrics.TutorialProgress( "selectedCamp" );
        }

        if ( !TutorialManager.Continue() )
        {
            MenuSystem.LoadMenuScreen( "roster", true );
        }
    }
    //----------------------------------------------------------------------
    public void OpenCampaign()
    {
        // An invalid warband gets a warning dialog instead of the campaign screen.
        if ( warband.IsValid() )
        {
            MenuSystem.LoadMenuScreen( "campaign", true );
        }
        else
        {
            DialogBox.ShowDialog(
                Localisation.GetString( "t.dialog.title.warn" ),
                Localisation.GetString( "t.warband.dialog.invalid", new System.Collections.Generic.Dictionary<string, object>() { { "warband", warband.name } } ),
                DialogType.Close );
        }
    }

    //----------------------------------------------------------------------
    public void ShowPanels()
    {
        if ( buttonPanel != null )
        {
            buttonPanel.SendMessage( "Show" );
        }

        if ( infoPanel != null )
        {
            infoPanel.SendMessage( "Show" );
        }
    }
    //----------------------------------------------------------------------
    public void UpdateInfoPanel()
    {
        StartCoroutine( UpdateInfoPanelRoutine() );
    }
    //----------------------------------------------------------------------
    private IEnumerator UpdateInfoPanelRoutine()
    {
        // Short delay before the counters start animating.
        yield return new WaitForSeconds( 0.25f );

        // Each counter animates from the last shown value to the new one, and the new values are
        // then stored for the next update.
        goldLabel.UpdateText( currentGold, warband.gold );
        ratingLabel.UpdateText( currentRating, warband.GetRating() );
        shardLabel.UpdateText( currentShards, warband.shards );
        totalShardsLabel.UpdateText( currentTotalShards, warband.totalShards );

        int fate = PlayerData.GetFate();

        fateLabel.UpdateText( currentFate, fate );

        currentGold         = warband.gold;
        currentRating       = warband.GetRating();
        currentShards       = warband.shards;
        currentTotalShards  = warband.totalShards;
        currentFate         = fate;

        factionIcon.sprite  = warband.GetTemplate().icon;
    }
    //----------------------------------------------------------------------
}
