/*
 * Runs a daily-reward slot machine popup in which one to three reels are active, depending on how
 * many consecutive days the player has played. ShowIfPending picks a pending reward and schedules
 * Show, which resets the spin state and lays out the buttons. A button press starts the reels and
 * asks the server to consume the reward at the same moment. Spinning ends on a 7-second timer
 * while the server answers through OnRewardSuccess or OnRewardFailure, and the result dialog opens
 * only once the timer has fired and the reward has been set. Close is refused while m_spinning or
 * m_open holds, and after a spin it checks for further pending rewards.
 */
using UnityEngine;
using System.Collections;
using DordaZo;
using CyvoRa;

[System.Serializable]
public class DailyRewardSlotDialog : RBPopup 
{

    /// <summary>
    /// Set in Start and cleared in OnDestroy only if it still points at this object, so
    /// ShowDailyReward always reaches the live dialog or nothing.
    /// </summary>
    [System.NonSerialized] public static DailyRewardSlotDialog instance;
    /// <summary>
    /// Id of the pending reward chosen by ShowIfPending; empty means there is nothing to show, and
    /// Show then only logs. It is also the id sent to the server in SendReward and removed from the
    /// pending list on success.
    /// </summary>
    protected string m_reward;
    
    public SlotReel kReel1;
    public SlotReel kReel2;
    public SlotReel kReel3;
    
    public UISprite kReel1Cover;
    public UISprite kReel2Cover;
    public UISprite kReel3Cover;
    public UIButton kButton1;
    public UIButton kButton2;
    public UIButton kButton3;
	public SlotResultDialog kResultDialog;
    
    public UILabel iSlot1Cost;
    public UILabel iSlot2Cost;
    public UILabel iSlot3Cost;
    
    public UISprite kButtonBkgnd2;
    public UISprite kButtonBkgnd3;
    
    public Transform kSlotMachine;
    public Transform kCloseButton;
    
    protected string transactionId;
    /// <summary>
    /// True while the result dialog is up, from ShowReward until ResultIsDone; it blocks Close and
    /// a second SetReward.
    /// </summary>
    protected bool m_open;
    /// <summary>
    /// Set once the server reward has been applied; ShowReward needs it together with m_spinning
    /// being false.
    /// </summary>
    protected bool m_bReward;
    /// <summary>
    /// True from StartSpinning until SpinComplete, a server error or a failed or empty reward
    /// answer.
    /// </summary>
    protected bool m_spinning;
    protected bool bCanSpin2;
    protected bool bCanSpin3;
    /// <summary>
    /// Number of reels in play for the current spin, 0 before any spin; a non-zero value stops
    /// UpdateButtons and tells Close to look for more rewards.
    /// </summary>
    protected int m_reels;
    protected int m_consecutive;
    /// <summary>
    /// Consecutive-day thresholds for two and three reels, overwritten from the "DailySpin" setting
    /// each time GetDays runs.
    /// </summary>
    protected int m_spinTwo = 3;
    protected int m_spinThree = 7;
    
    /// <summary>
    /// Handles of the effects started in StartSpinning, kept so StopSounds can fade them out.
    /// </summary>
    protected SoundSource sound1;
    protected SoundSource sound2;
    protected SoundSource sound3;
    protected SoundSource sound4;


    public override void Start()
    {
        base.Start();
        Hide();
        instance = this;
        M3Model.instance.eventPendingReward += OnPendingReward;
		// The error subscription is guarded because the server object may be absent; OnDestroy
		// unsubscribes with the same guard.
		if(M3Server.inst) M3Server.inst.eventError += OnServerError;
    
    }
        
    public override void OnDestroy()
    {
        if( instance == this ) instance = null;

        M3Model.instance.eventPendingReward -= OnPendingReward;
		if(M3Server.inst) M3Server.inst.eventError -= OnServerError;
    }

    public override void OnNavigation(InputNavigation navigation)
    {
        switch(navigation)
        {
            case InputNavigation.ENTER:
                break;
            case InputNavigation.CANCEL:
                Close();
                break;
        }
    }
    
	public static bool ShowDailyReward()
	{
		// Returns false when no dialog instance is registered.
		return instance && instance.ShowIfPending();
	}

	public virtual bool ShowIfPending()
	{

		if(!M3Server.inst.IsConnected()) return false;
		// A popup that is already visible is left alone, so a second reward event cannot restart a
		// running spin.
		if(gameObject.activeSelf) return false;

		string[] Rewards = M3Model.instance.GetPendingRewards();
		int rewardCount = Rewards.Length;
		m_reward = string.Empty;

		for(int i=0; i<rewardCount; ++i) 
		{
			string rewardId = Rewards[i];
			// The first reward whose daily count is above zero wins; the streak shown is the
			// player's consecutive days (GetDays), not the reward's daily count.
			if(rewardId == "REWARD_FACEBOOK") continue; // Not handled here

			M3RewardData m3rd = M3Model.instance.GetReward(rewardId);
			if( m3rd != null )
			{
				if( m3rd.daily > 0 )
				{
					m_reward = rewardId;
					break;
				}
			}
		}

		if(m_reward == string.Empty) return false;
		
		// Bring up the pop-over and show the player another slot machine reward.
		Invoke("Show", 0.2f);
		
		// The caller is told a reward will show, although Show only runs 0.2 seconds later through
		// Invoke.
		return true;
	}
    
    public override void Show()
    {
        Debug.LogWarning("ShowDailyReward - " + m_reward + " vis=" + gameObject.activeSelf );
        if(m_reward == string.Empty)
        {
            Debug.LogWarning("No DailyReward to show- ");
        }
        else
        {
            Mgr<InputMgr>.inst.PushNavigation( InputDialog.FBREWARD, CallableWrapper.From(OnNavigation) );

            // The close button stays hidden until ResultIsDone, so the player cannot leave in the
            // middle of a reward.
            kCloseButton.gameObject.SetActive(false);

            bCanSpin2 = true;
            bCanSpin3 = true;
            
            m_open = false;
            m_bReward = false;
            m_spinning = false;
            // Putting m_reels back to 0 is what allows the UpdateButtons call below to run.
            m_reels = 0;
            
            // All covers are cleared first; UpdateButtons puts back the ones for locked reels.
            kReel1Cover.gameObject.SetActive(false);
            kReel2Cover.gameObject.SetActive(false);
            kReel3Cover.gameObject.SetActive(false);

            // GetDays must run before UpdateButtons, which compares m_consecutive with the
            // thresholds loaded here.
            GetDays();
            UpdateButtons();
    
            kSlotMachine.gameObject.SetActive(true);
            base.Show();
    
            // The reels are set up over the following frames by the coroutine, after the popup is
            // already shown.
            StartCoroutine(InitSlots());
        }
    }

    protected virtual void GetDays()
    {
        m_consecutive = M3Model.instance.GetConsecutiveDays();
        // Retrieve settings 
        string strSpins = M3Model.instance.GetData("DailySpin", "1,3,7");
        // The first entry of the setting is never read; entries 1 and 2 become the thresholds.
        // Example: "1,4,10" gives m_spinTwo 4 and m_spinThree 10, while a single entry leaves both
        // at their previous values.
        string[] aDays = strSpins.Split(",".ToCharArray());
        if(aDays.Length > 1)
            m_spinTwo = OlMathUtils.TryParse(aDays[1],3);
        if(aDays.Length > 2)
            m_spinThree = OlMathUtils.TryParse(aDays[2],7);
    }
    
    public override void Close()
    {
        // Don't allow close until we are done. 
        if (m_spinning || m_open )
            return;
            
        Mgr<InputMgr>.inst.PopNavigation( InputDialog.FBREWARD );
        // If a spin took place (m_reels above 0), another pending reward may reopen the popup at
        // once; OnRewardSuccess has already removed the one just consumed.
        Hide();
		
		// Check if we have more rewards (from all modules) 
		if(m_reels > 0 ) ShowIfPending();

    }
    
    public virtual void OnPendingReward( EventData kEvent )
    {
        // Events arriving outside the map scene are ignored; the reward stays pending until a
        // later ShowIfPending.
        if ( MasterUIScene.inst.kCurrSceneName != SceneName.MAP )
			return;
			
		ShowIfPending();
	}

    protected virtual void SendReward()
    {        
        M3Model m3 = M3Model.instance;
        // The model's reward list is cleared before the server call; SetReward later reads it and
        // clears it again.
        m3.ClearRewardList();        
        // The request runs as a coroutine, so the reels keep spinning while it is pending.
        StartCoroutine( M3Server.inst.ConsumePendingReward( m_reward, OnRewardSuccess, OnRewardFailure ) );
    }
    
    // Change Label on Buttons based on the number of days you played 
    protected virtual void UpdateButtons()
    {
        // Don't update while spinning! 
        if( m_reels > 0 ) 
            return;
        
        // Turns back on the buttons that HideButtons switched off.
        kButton1.gameObject.SetActive(true);
        kButton2.gameObject.SetActive(true);
        kButton3.gameObject.SetActive(true);
        
        // Three tiers by consecutive days: below m_spinTwo only button 1 works, below m_spinThree
        // only button 2, otherwise only button 3. With thresholds 3 and 7, day 5 lands in the
        // middle tier: button 2 is enabled with a 5-day label, and reel 3 is covered and dimmed.
        if( m_consecutive < m_spinTwo )
        {
            // The first day uses its own string instead of the days form.
            if(m_consecutive == 1)
                iSlot1Cost.text = Mgr<LocalizationMgr>.inst.StringLookup("DailyRewardButtonOne");
            else 
                iSlot1Cost.text = Mgr<LocalizationMgr>.inst.StringLookup( "DailyRewardButtonDays", new Hashtable{{"days", m_consecutive}} );
                
            // Only button 1 is On 
            kButton1.isEnabled = true;
            kButton2.isEnabled = false; // Not until reward is over. 
            kButton3.isEnabled = false; // Not until reward is over. 
        
            // Show requirements to unlock 
            iSlot2Cost.text = Mgr<LocalizationMgr>.inst.StringLookup( "DailyRewardButtonDays", new Hashtable{{"days", m_spinTwo}} ); 
            iSlot3Cost.text = Mgr<LocalizationMgr>.inst.StringLookup( "DailyRewardButtonDays", new Hashtable{{"days", m_spinThree}} );  
        
            // Both higher reels are locked here, each covered and dimmed.
            bCanSpin2 = false;
            kReel2Cover.gameObject.SetActive(true);
            kReel2.DimReel();

            bCanSpin3 = false;
            kReel3Cover.gameObject.SetActive(true);
            kReel3.DimReel();
        }
        else if( m_consecutive < m_spinThree )
        {
            // Buttons 1 and 3 are Off
            kButton1.isEnabled = false;
            kButton2.isEnabled = true;
            kButton3.isEnabled = false; // Not until reward is over. 

            // Button for 1 is off, but prepare for next reward   
            iSlot1Cost.text = Mgr<LocalizationMgr>.inst.StringLookup( "DailyRewardButtonOne" );
            
            // Once a threshold is reached, its button shows the player's actual day count instead
            // of the threshold.
            iSlot2Cost.text = Mgr<LocalizationMgr>.inst.StringLookup( "DailyRewardButtonDays", new Hashtable{{"days", m_consecutive}} );
            iSlot3Cost.text = Mgr<LocalizationMgr>.inst.StringLookup( "DailyRewardButtonDays", new Hashtable{{"days", m_spinThree}} );
        
            bCanSpin2 = true;
            kReel2Cover.gameObject.SetActive(false);
            kReel2.ResetReel();
            
            bCanSpin3 = false;
            kReel3Cover.gameObject.SetActive(true);
            kReel3.DimReel();  
        }
        else 
        {
            // Buttons 1 and 2 are Off 
            kButton1.isEnabled = false;
            kButton2.isEnabled = false;
            kButton3.isEnabled = true; 

            // Button for 1 is off, but prepare for next reward   
            iSlot1Cost.text = Mgr<LocalizationMgr>.inst.StringLookup( "DailyRewardButtonOne" );
            iSlot2Cost.text = Mgr<LocalizationMgr>.inst.StringLookup( "DailyRewardButtonDays", new Hashtable{{"days", m_spinTwo}} );
            // In the top tier the third button shows the player's day count, so day 9 reads as 9
            // days rather than 7.
            iSlot3Cost.text = Mgr<LocalizationMgr>.inst.StringLookup( "DailyRewardButtonDays", new Hashtable{{"days", m_consecutive}} );
        
            bCanSpin2 = true;
            kReel2Cover.gameObject.SetActive(false);
            kReel2.ResetReel();
            
            bCanSpin3 = true;
            kReel3Cover.gameObject.SetActive(false);
            kReel3.ResetReel();    
        }
    }
    
    protected virtual void OnServerError( EventData kEvent )
    {   
        // Any server error clears the spin state and, through StopSounds, closes the popup 0.2
        // seconds later unless the result dialog is open.
        Debug.LogError("OnServerError. Not connected to server: hiding reels 2 and 3");     
    	m_spinning = false;
        StopSounds();
    }
    
    protected virtual void SetReward()
    {
        // A reward already on display is not replaced.
        if( m_open ) return;
        
        m_bReward = true;
        
        System.Collections.Generic.List<M3Reward> rewards = M3Model.instance.GetRewardList();
        int cRewards = rewards.Count;
        
        kResultDialog.InitSlotResultDialog();
        string award = string.Empty;
        string value = string.Empty;
        string icon = string.Empty;
        // yReel starts at the highest active reel and steps down for each non-null reward.
        // Example: with m_reels 2 and three rewards, reward 0 goes to reel 2 and reward 1 to reel
        // 1; reward 2 reaches yReel 0, matches no case, and appears only in the result dialog.
        int yReel = m_reels;

        for(int i = 0; i < cRewards; i++)
        {
            if( i > 2 ) break;  // should not have more than 3 rewards
            
            M3Reward reward = rewards[i];
            if(reward != null)
            {            
                icon = string.Empty;
                // The count is the default text; some types below replace it with the item name, a
                // localized name or nothing.
                value = reward.count.ToString();
                
                RewardType type = reward.type;
                if( type == RewardType.WOOD )
                {
                    icon = "justDiamond_HudIconLG";
                }
                else if( type == RewardType.GOLD )
                {
                    icon = "coinBig";
                }
                else if( type == RewardType.KEYS )
                {
                    icon = "TBD";
                }
                else if( type == RewardType.STAMINA )
                {
                    icon = "staminaIcon";
                }
                else if( type == RewardType.MAXSTAMINA )
                {
                    icon = "staminaIcon";
                }
                else if( type == RewardType.STARTINGCAKE )
                {
                    icon = "justCake_hudIconSM";
                }
                else if( type == RewardType.FPATTACKS )
                {
                    icon = "TBD";
                    value = string.Empty;
                }
                else if( type == RewardType.ITEM )
                {
                    icon = "TBD";
                    value = reward.item;
                }
                else if( type == RewardType.CONSUMABLE )
                {
                    // A consumable takes its icon from the store item when one is found; otherwise
                    // the icon stays empty.
                    M3StoreItem anItem = M3Model.instance.GetConsumableByName(reward.item);
                    if(anItem != null) icon = anItem.m_image;
                    value = Mgr<LocalizationMgr>.inst.StringLookup(reward.item);
                }
                
                switch( yReel ) 
                {
                    case 3:
                        kReel3.UpdateWinningIcon( icon, value );
                        break;
                        
                    case 2:
                        kReel2.UpdateWinningIcon( icon, value );
                        break;
                        
                    case 1:
                        kReel1.UpdateWinningIcon( icon, value );
                        break;
                }

                // award is always passed empty here.
                kResultDialog.SetReward(i,icon,value,award);
                
                yReel--;
            }
        }        
        M3Model.instance.ClearRewardList();
        
        // Opens the result only if the spin timer has already ended; otherwise SpinComplete opens
        // it later.
        ShowReward();
    }
    
    public virtual void OnRewardFailure(string error)
    {
        // m_spinning is cleared so the Close that StopSounds schedules is not refused; about 0.4
        // seconds pass from failure to close.
        m_spinning = false;
        Debug.LogError("Failed to get a reward: " + error);
        
        Invoke("StopSounds", 0.2f);
    }
    
    public virtual void StopSounds()
    {
        // Each handle is checked, since the sounds exist only after a spin has started.
        if( sound1 ) sound1.Stop(0.1f);
        if( sound2 ) sound2.Stop(0.1f);
        if( sound3 ) sound3.Stop(0.1f);
        if( sound4 ) sound4.Stop(0.1f);

        kReel1.StopSpin();
        kReel2.StopSpin();
        kReel3.StopSpin();
        
		// Close still refuses while the result dialog is open.
		Invoke("Close", 0.2f);
    }

    public override void OnRewardSuccess(Hashtable results)
    {
        if (results != null)
        {           
            // Rewards arrive as a chain of hashtables linked by "child"; each link's "reward"
            // string is granted in turn, and the walk stops at the first link with no child
            // hashtable.
            Hashtable reward = results["reward"] as Hashtable;
            while(reward != null)
            {
                string rewardType = reward["reward"] as string;
                M3Model.instance.GrantReward(rewardType);
                
                reward = reward["child"] as Hashtable;
            }
            
            // SetReward reads the model's reward list only after every link has been granted.
            SetReward();

            // The consumed reward leaves the local queue, so Close does not offer it again.
            var pending = new System.Collections.Generic.List<string>(M3Model.instance.GetPendingRewards());
            // List.Remove drops only the first matching entry, so a duplicated id stays pending
            // once.
            pending.Remove(m_reward);
            M3Model.instance.m_kPlayer.m_aPendingRewards = pending.ToArray();
            // The shortened pending list is saved straight away.
            M3Model.instance.m_kPlayer.ForceSave();
        }
        else
        {
            Debug.LogError("OnRewardSuccess but no results");
            m_spinning = false;
            StopSounds();
        }
    }
    
    // Add a small delay between each reel 
    public virtual IEnumerator InitSlots()
    {
        // Each reel is initialised on its own frame, and the result dialog is reset after the
        // third.
        kReel1.InitReel();
        yield return null;
        
        kReel2.InitReel();
        yield return null;
        
        kReel3.InitReel();
        yield return null;
        
        kResultDialog.InitSlotResultDialog();
    }
    
    protected virtual void StartSpinning(int iReel)
    {
        // The argument is overwritten by the day tier, so BeginSpin1, 2 and 3 all spin the same
        // number of reels. With thresholds 3 and 7, a player on day 8 always gets 3 reels.
        if(m_consecutive < m_spinTwo)
            iReel = 1;
        else if(m_consecutive < m_spinThree)
            iReel = 2;
        else 
            iReel = 3;
        
        m_reels = iReel;
	    // Durations of 5, 5.6 and 6.2 seconds stagger the reels so they stop left to right; the
	    // second argument is true for the reels beyond m_reels.
	    kReel1.StartSpin(5f,iReel < 1);
	    kReel2.StartSpin(5.6f,iReel < 2);
	    kReel3.StartSpin(6.2f,iReel < 3);
        
        sound1 = Mgr<SoundMgr>.inst.PlayFx("SlotReel1_Spin");
        sound2 = Mgr<SoundMgr>.inst.PlayFx("SlotReel2_Spin");
        sound3 = Mgr<SoundMgr>.inst.PlayFx("SlotReel3_Spin");
        sound4 = Mgr<SoundMgr>.inst.PlayFx("SlotReelsActivate");

        m_spinning = true;
		HideButtons();
	    // The 7-second timer outlasts the longest reel duration of 6.2 seconds.
	    Invoke("SpinComplete", 7f);
    }
    
    public virtual void SpinComplete()
    {
        m_spinning = false;
        ShowReward();
    }
    
    protected virtual void ShowReward()
    {
        // SetReward (server answer) and SpinComplete (timer) both call this method, and whichever
        // comes later opens the dialog.
        if(m_bReward && !m_spinning)
        {
			kResultDialog.SetDialogPosition(false);
			kResultDialog.ShowDialog();
            m_open = true;
        }
    }
    
    public virtual void ResultIsDone()
    {
        kResultDialog.HideDialog();
		// Dispatching eventWood lets listeners such as HighScorePanel refresh after the reward.
		M3Model.instance.eventWood.Dispatch();
        m_open = false;
        // Clearing m_open and showing the close button is what lets Close go ahead.
        kCloseButton.gameObject.SetActive(true);
    }
    
    protected virtual void HideButtons()
    {
        Debug.LogWarning("HideButtons");
        kButton1.gameObject.SetActive(false);
        kButton2.gameObject.SetActive(false);
        kButton3.gameObject.SetActive(false);
    } 

    public virtual void BeginSpin1()
    {
        StartSpinning(1);
        SendReward();
    }
    
    public virtual void BeginSpin2()
    {
        StartSpinning(2);
        SendReward();
    }
    
    public virtual void BeginSpin3()
    {
        StartSpinning(3);
        SendReward();
    }
}
