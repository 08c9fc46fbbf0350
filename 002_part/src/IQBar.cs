/*
 * Drives the combat HUD bar by listening to M3Model events, subscribing in Start and unsubscribing
 * in OnDestroy. Each combat state change picks a routine. When the player waits for a match, the
 * red bar slides in, the blue bar slides out, and the turn banner and consumables appear. At the
 * player's end, the bars swap back and the NPC icons fill. m_bBlue records which bar is up and is
 * read and flipped by both bar coroutines. m_iNumNPCIcons counts used icon slots and is shared by
 * per-turn setup and tower spawns.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

[System.Serializable]
public class IQBar : MonoBehaviour {

    public Transform kConsumables = null;
    public Transform kRedBar = null;
    public Transform kBlueBar = null;
    public FatPrincessButton kFatPrincess = null;
    public UILabel kYourTurnTxt = null;

    // Consumables.
    public ConsumableButton consumable1 = null;
    public ConsumableButton consumable2 = null;
    public ConsumableButton consumable3 = null;
    public ConsumableButton consumable4 = null;

    public CombatAttackQueueDisplay attackQueue = null;

    // The IQBar holds a collection of NPCIcons.
    public Transform kNPCMarker = null;
    public Transform kNPCIcon1 = null;
    public Transform kNPCIcon2 = null;
    public Transform kNPCIcon3 = null;
    public Transform kNPCIcon4 = null;
    public Transform kNPCIcon5 = null;
    public Transform kNPCIcon6 = null;
    /// <summary>
    /// Filled in Start in the order kNPCIcon1 to kNPCIcon6, so it holds six slots; m_iNumNPCIcons
    /// is the index of the next free one.
    /// </summary>
    protected List<Transform> m_aAllNPCIcons = null;
    protected int m_iNumNPCIcons = 0;

    // Positions.
    protected float m_kfHiddenY;

    /// <summary>
    /// True while the blue bar sits at y 0 and the red bar is hidden; starts false.
    /// </summary>
    protected bool m_bBlue;

    /// <summary>
    /// Set to false in Start and to true by SetUpNPCForTower.
    /// </summary>
    protected bool m_bTowerLevel;

    // When showing the consumables we pop them in with a delay, so we need
    // to count the buttons popping in to make the delay for each.
    protected int m_iPopInConsumableCounter;

    // Localized text.
    protected string m_textRetryTurn = null;
    protected string m_textExtraTurn = null;
    protected string m_textFPModeTurn = null;

    /// <summary>
    /// Start this instance.
    /// </summary>
    protected virtual void Start() {
        //add to events
        M3Model.instance.eventCombatState   += OnCombatState;
        // Every handler added here is removed in OnDestroy, so a new subscription needs a matching
        // removal there.
        M3Model.instance.eventLevelCompleted += ShowLevelOver;
        M3Model.instance.eventSetup += OnSetup;
        M3Model.instance.eventSpawnNpc += SetUpNPCForTower;

        // Y values.
        m_kfHiddenY = -100;

        // Bars.
        kRedBar.transform.localPosition = new Vector3( kRedBar.transform.localPosition.x, 0, kRedBar.transform.localPosition.z );
        // The red bar starts shown and the blue bar hidden, which matches m_bBlue starting false.
        kBlueBar.transform.localPosition = new Vector3( kBlueBar.transform.localPosition.x, m_kfHiddenY, kBlueBar.transform.localPosition.z );
        m_bBlue = false;

        m_bTowerLevel = false;

        kYourTurnTxt.text = "";
        // Starting at -1 means the first ShowConsumables call raises it to 0 and plays the pop-in.
        m_iPopInConsumableCounter = -1;

        // Add the NPC icons to a list.
        m_aAllNPCIcons = new List<Transform>();
        // Slot order matters: the first timed mob lands in icon 1 with the shortest delay.
        m_aAllNPCIcons.Add( kNPCIcon1 );
        m_aAllNPCIcons.Add( kNPCIcon2 );
        m_aAllNPCIcons.Add( kNPCIcon3 );
        m_aAllNPCIcons.Add( kNPCIcon4 );
        m_aAllNPCIcons.Add( kNPCIcon5 );
        m_aAllNPCIcons.Add( kNPCIcon6 );
        m_iNumNPCIcons = 0;

		// The three turn strings are looked up once here; JobShowYourTurnText picks among them
		// each turn.
		m_textRetryTurn = Mgr<LocalizationMgr>.inst.StringLookup("RetryTurn");
        m_textExtraTurn = Mgr<LocalizationMgr>.inst.StringLookup("ExtraTurn");
        m_textFPModeTurn = Mgr<LocalizationMgr>.inst.StringLookup("FPModeTurn");
    }

    protected virtual void OnDestroy() {
        //remove from events
        M3Model.instance.eventCombatState -= OnCombatState;
        M3Model.instance.eventLevelCompleted -= ShowLevelOver;
        M3Model.instance.eventSetup -= OnSetup;
        M3Model.instance.eventSpawnNpc -= SetUpNPCForTower;
    }

    /// <summary>
    /// Raises the board of load events.
    /// </summary>
    protected virtual void OnSetup( EventData kEvent ) {
        string setup = kEvent.data[ "setup" ] as string;
        // Only TUTORIAL01 hides the consumables; any other value shows them, including null from a
        // non-string entry.
        if( setup == "TUTORIAL01" )
            kConsumables.gameObject.SetActive(false);
        else
            kConsumables.gameObject.SetActive(true);
    }

    /// <summary>
    /// Raises the combat state event.
    /// </summary>
    protected virtual void OnCombatState( EventData kEvent ) {
        M3CombatStateEvent evt = kEvent as M3CombatStateEvent;
        M3CombatState state = evt.m_state;

        if( state == M3CombatState.Start ) {

            HideConsumables();

        } else if( state == M3CombatState.PlayerWaitMatch ) {
            // Coming back from Pause skips the turn banner, so unpausing does not replay it.
            if( evt.m_previous != M3CombatState.Pause )
                ShowYourTurn();

        } else if( state == M3CombatState.PlayerEnd ) {
            // The bar swap and icon fill happen only if the model wants the blue bar or NPCs
            // attack this turn; otherwise the red bar stays up.
            if( M3Model.instance.ShowBlueBar() || M3Model.instance.GetNPCAttacksThisTurn() > 0 ) {
                HideShowYourTurn();
                // SetUpNPCIcons never reads its argument, so null is passed.
                SetUpNPCIcons( null );
            }

        } else if( state == M3CombatState.NPCUpdateDelay ) {
            // NPCUpdateDelay passes true and NPCPick passes false to each icon's UpdateCounter.
            UpdateNPCIcons( true );

        } else if( state == M3CombatState.NPCPick ) {
            UpdateNPCIcons( false );

        } else if( state == M3CombatState.PlayerStart ) {
            // Clearing here lets the next PlayerEnd refill the slots from index 0.
            RemoveNPCIcons();

        } else if( state == M3CombatState.PlayerTurn ) {
            HideConsumables();
        }

    }

    /// <summary>
    /// Sets up NPC icons.
    /// </summary>
    protected virtual void SetUpNPCIcons( EventData kEvent ) {
        // Each call restarts from slot 0, overwriting icons shown earlier.
        m_iNumNPCIcons = 0;

        M3Combat combat = M3Model.instance.GetCombat();

        if( combat != null ) {
            // The scan stops at the first index where GetActiveMob returns null.
            for( int nMobIdx = 0; combat.GetActiveMob( nMobIdx ) != null; nMobIdx ++ ) {

                M3Mob mob = combat.GetActiveMob( nMobIdx );

                // Only mobs with a timer get an icon, and mobs beyond the six slots are skipped.
                if( mob != null && mob.HasTimer() && m_iNumNPCIcons < m_aAllNPCIcons.Count ) {

                    Transform kNPCIcon = m_aAllNPCIcons[ m_iNumNPCIcons ];
                    // Staggers the icons: the third icon (index 2) waits 0.2 s.
                    float fDelay = m_iNumNPCIcons * 0.1f;

                    NPCIcon iconScript = kNPCIcon.GetComponent<NPCIcon>();
                    iconScript.ShowNPCIcon( mob, fDelay, false );
                    m_iNumNPCIcons ++;
                }
            }
        }
    }

    /// <summary>
    /// Takes the next free slot for a spawned mob without resetting the count, so it stacks after
    /// icons already shown.
    /// </summary>
    protected virtual void SetUpNPCForTower( EventData kEvent ) {

        M3Mob mob = kEvent.data[ "mob" ] as M3Mob;

        // Set up boring tower icon.
        m_bTowerLevel = true;

        if( mob != null && m_iNumNPCIcons < m_aAllNPCIcons.Count ) {
            Transform kNPCIcon = m_aAllNPCIcons[ m_iNumNPCIcons ];
            NPCIcon iconScript = kNPCIcon.GetComponent<NPCIcon>();
            m_iNumNPCIcons ++;

            // With the red bar up, the icon is set up with true and hidden at once; with the blue
            // bar up, it shows normally.
            if( !m_bBlue ) {
                iconScript.ShowNPCIcon( mob, 0, true );
                iconScript.HideIcon();
            }
            else
                iconScript.ShowNPCIcon( mob, 0, false );
        }
    }

    protected virtual void UpdateNPCIcons( bool bPunch ) {
        // Updates all six slots, not just the first m_iNumNPCIcons.
        foreach( Transform kNPCIcon in m_aAllNPCIcons ) {
            NPCIcon iconScript = kNPCIcon.GetComponent<NPCIcon>();
            iconScript.UpdateCounter( bPunch );
        }
    }

    /// <summary>
    /// Removes the NPC icons.
    /// </summary>
    protected virtual void RemoveNPCIcons() {
        // Walks the children of kNPCMarker rather than the list, so every child needs an NPCIcon
        // component.
        foreach( Transform child in kNPCMarker ) {
            child.GetComponent<NPCIcon>().RemoveIcon();
        }
        m_iNumNPCIcons = 0;
    }

    protected virtual void ShowLevelOver( EventData kEvent ) {
        HideConsumables();
        HideYourTurnText();
    }

    protected virtual void ShowConsumables() {
        // Move consumables menu on screen.
        kConsumables.transform.localPosition = new Vector3( 0 , kConsumables.transform.localPosition.y, kConsumables.transform.localPosition.z );

        kFatPrincess.Show();

        // Pop each consumable into place with a delay.
        m_iPopInConsumableCounter ++;
        // The counter cycles 0 to 4, so only calls 1, 6, 11 and so on replay the staggered pop-in;
        // other calls just move the menu on screen.
        if( m_iPopInConsumableCounter > 4 )
            m_iPopInConsumableCounter = 0;
        if( m_iPopInConsumableCounter == 0 ) {
            consumable1.PopIn( 0.1f, true );
            consumable2.PopIn( 0.2f, true );
            consumable3.PopIn( 0.3f, true );
            consumable4.PopIn( 0.4f, true );
            // The princess button pops last, 0.1 s after the fourth consumable.
            kFatPrincess.PopIn( 0.5f );
        }
    }

    /// <summary>
    /// Hides the consumables.
    /// </summary>
    protected virtual void HideConsumables() {

        // Unity's object test skips the move when kConsumables is missing or destroyed; the turn
        // text is hidden either way.
        if( kConsumables && kConsumables.transform ) {
            // Move consumables menu off screen.
            kConsumables.transform.localPosition = new Vector3( -1000, kConsumables.transform.localPosition.y, kConsumables.transform.localPosition.z );

            kFatPrincess.ResetPopping();
        }
        HideYourTurnText();
    }

    /// <summary>
    /// Shows your turn.
    /// </summary>
    protected virtual void ShowYourTurn() {
        StartCoroutine( JobShowYourTurn() );
    }

    protected virtual IEnumerator JobShowYourTurn() {
        // The sound and bar swap run only when the blue bar is up; otherwise it goes straight to
        // the attack queue and text.
        if( m_bBlue ) {
            // Single-frame yields spread the steps over successive frames.
            yield return null;
            Mgr<SoundMgr>.inst.PlayFx( "HeroTurn" );
            yield return null;
            // Hide the enemy bar with an ease.
            iTween.MoveTo( kRedBar.gameObject, iTween.Hash( "y", 0, "islocal", true, "time", 0.3f, "easeType", "easeInOutQuad" ) );
            iTween.MoveTo( kBlueBar.gameObject, iTween.Hash( "y", m_kfHiddenY, "islocal", true, "time", 0.3f, "easeType", "easeInOutQuad" ) );

            m_bBlue = false;
        }
        yield return null;
        ShowAttackQueue();
        // Waits until the text coroutine has started both scale tweens.
        yield return StartCoroutine( JobShowYourTurnText( false ) );
    }

    protected virtual void ShowAttackQueue() {
        attackQueue.OnShowQueue();
    }

    protected virtual IEnumerator JobShowYourTurnText( bool bEnemyTurn ) {
        // On the enemy turn the text is blank, but the banner still scales in and out below.
        if( bEnemyTurn )
            kYourTurnTxt.text = "";
        else {
            yield return null;
            ShowConsumables();
            // Priority is retry, then extra turn, then FP mode; if none applies, the text is
            // empty.
            if( M3Model.instance.GetCombat().IsRetryTurn() )
                kYourTurnTxt.text = m_textRetryTurn;
            else if( M3Model.instance.GetCombat().IsExtraTurn() )
                kYourTurnTxt.text = m_textExtraTurn;
            else if( M3Model.instance.GetCombat().IsFPMode() )
                kYourTurnTxt.text = m_textFPModeTurn;
            else
                kYourTurnTxt.text = "";
        }

        // Starts from 0.01 rather than zero and overshoots to 1.1 for the elastic pop.
        Vector3 vStartScale = new Vector3( 0.01f, 0.01f, 0.01f );
        Vector3 vEndScale = new Vector3( 1.1f, 1.1f, 1.1f );

        yield return null;

        kYourTurnTxt.gameObject.SetActive( true );

        yield return null;

        kYourTurnTxt.gameObject.transform.localScale = vStartScale;

        yield return null;

        // Grows to 1.1 over 0.9 s.
        iTween.ScaleTo( kYourTurnTxt.gameObject, iTween.Hash( "scale", vEndScale,
                "time", 0.9f,
                "easeType", "easeOutElastic" ) );

        // After 2 s it shrinks back over 0.5 s, then iTween calls HideYourTurnText by name, so
        // renaming that method breaks the hide.
        iTween.ScaleTo( kYourTurnTxt.gameObject, iTween.Hash( "scale", vStartScale,
                "delay", 2,
                "time", 0.5f,
                "easeType", "easeOutElastic",
                "oncompletetarget", gameObject,
                "oncomplete", "HideYourTurnText" ) );

    }

    protected virtual void HideYourTurnText() {
        // Hide the 'Your Turn' text.
        kYourTurnTxt.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the and show your turn.
    /// </summary>
    protected virtual void HideShowYourTurn() {
        StartCoroutine( JobHideShowYourTurn() );
    }

    /// <summary>
    /// Mirrors JobShowYourTurn but runs unconditionally: the blue bar goes to y 0 and the red bar
    /// is hidden.
    /// </summary>
    protected virtual IEnumerator JobHideShowYourTurn() {
        yield return null;
        Mgr<SoundMgr>.inst.PlayFx( "EnemyTurn" );
        yield return null;
        // Hide the hero bar with an ease.
        iTween.MoveTo( kBlueBar.gameObject, iTween.Hash( "y", 0, "islocal", true, "time", 0.3f, "easeType", "easeInOutQuad" ) );
        iTween.MoveTo( kRedBar.gameObject, iTween.Hash( "y", m_kfHiddenY, "islocal", true, "time", 0.3f, "easeType", "easeInOutQuad" ) );

        m_bBlue = true;
        yield return null;
        // The attack queue is hidden before the enemy-turn banner runs.
        attackQueue.OnHideQueue();
        yield return StartCoroutine( JobShowYourTurnText( true ) );
    }

}
