/*
 * Runs the map screen: it labels the eight regions from their unlock state, waits for the server
 * singleton before asking for team invites, then shows a chain of one-off prompts one second after
 * the map becomes visible. Tapping a level goes through OnLevel, which fills the level panel and
 * opens the friends, region-unlock or level dialog according to CanStartLevel. OnPlay checks that
 * status again before it loads the game scene. m_kLevel is shared by OnLevel, ShowFriendsPopup and
 * OnPlay, so the last two act on whatever level OnLevel last received. A coroutine started in
 * Start refreshes stamina every two seconds while it runs.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class MapScene : RBWindow
{
    public UILabel txtObjective1;
    public UILabel txtObjective2;
    public UILabel txtObjective3;
    public UISprite Star1;
    public UISprite Star2;
    public UISprite Star3;
    public LevelDialog LevelPopup;
    public ErrorDialog errorDialog;
    public NoStaminaDialog noStaminaDialog;
    public DailyQuestDialog dailyQuestDialog;
    public MapChars mapChars;
    public UIPlayerStuff kPlayerStuff;
    public MasterUIScene kMasterUI;
    public UILabel txtLevelName;
    public UILabel txtStaminaRequired;
    public FriendsPopup friendsPopup;
    public BridgeTeamInvitePopup invitePopup;
    public UnlockRegionDialog unlockRegionDialog;
    public Transform playButton;
    /// <summary>
    /// Assigned at the top of OnLevel before any early return, so a null level or a level in a
    /// locked region still replaces the previous value.
    /// </summary>
    protected M3LevelData m_kLevel;
    [NonSerialized]
    protected static Vector3 vCharsPosition;
    [NonSerialized]
    public static MapScene inst;

    public MapScene()
    {
        m_sPageName = SceneName.MAP;
    }

    public override void Awake()
    {
        base.Awake();
        inst = this;
    }

    public override void Start()
    {
        base.Start();
        // Started in Start rather than StartScene, so scene restarts do not stack extra polling
        // loops.
        StartCoroutine(JobUpdateStamina());
    }

    public override void StartScene()
    {
        base.StartScene();
        UpdateRegionNames();
        // This coroutine ends by calling OnSceneVisible, which schedules CheckFirst.
        StartCoroutine(JobCheckFirstTime());
        M3Model.instance.GetNextStamina();
        mapChars.PlaceChars();
    }

    public override void CloseScene()
    {
        // Uses the same string passed to Invoke in OnSceneVisible; if either name changes, a
        // pending prompt check can fire after the map closes.
        CancelInvoke("CheckFirst");
        LevelPopup.CloseLevelPopup();
        MasterUIScene.inst.HideFirstDialog();
        unlockRegionDialog.Close();
        friendsPopup.CloseFriendsPopup();
        base.CloseScene();
    }

    public virtual void UpdateRegionNames()
    {
        // Region numbers 1 to 8 map to children "Region1" to "Region8". Each child must exist,
        // because a failed Find returns null and GetComponent on it throws.
        for (int iRegion = 1; iRegion <= 8; iRegion++)
        {
            string name = "DragRegions/Trolly/Region" + iRegion + "/txtRegionName";
            UILabel label = (UILabel)transform.Find(name).GetComponent(typeof(UILabel));
            M3MapRegion mapRegion = M3Model.instance.GetMapRegion(iRegion);
            string text = Mgr<LocalizationMgr>.inst.StringLookup("MapRegionName" + iRegion);
            // Any status other than OPEN shows the shared locked text. For example, a region 3
            // that is not open shows "MapRegionLocked" instead of "MapRegionName3".
            if (M3Model.instance.IsMapRegionUnlocked(mapRegion) != M3LevelStatus.OPEN)
            {
                text = Mgr<LocalizationMgr>.inst.StringLookup("MapRegionLocked");
            }
            label.text = text;
        }
    }

    protected override void RestartScene()
    {
        base.RestartScene();
        unlockRegionDialog.gameObject.SetActive(false);
        // Calls OnSceneVisible directly, which skips the server wait and the invite check that
        // StartScene runs.
        OnSceneVisible();
    }

    public virtual void LoseStaminaPoint()
    {
        kPlayerStuff.LoseAStamina();
    }

    protected virtual IEnumerator JobCheckFirstTime()
    {
        // Polls once per frame until the server singleton exists, then yields one more frame
        // before using it.
        while (M3Server.inst == null)
        {
            yield return null;
        }
        yield return null;
        if (M3Server.inst != null)
        {
            // The server reports back through OnBTCheck with invite arrays, or through
            // OnBTCheckFail with an error string.
            StartCoroutine_Auto(M3Server.inst.BridgeTeamCheck(CallableWrapper.From(OnBTCheck), CallableWrapper.From(OnBTCheckFail)));
        }
        OnSceneVisible();
    }

    public override void OnNavigation(InputNavigation navigation)
    {
        // Only CANCEL is handled; every other navigation input is ignored on the map.
        if (navigation == InputNavigation.CANCEL)
        {
            kMasterUI.ShowQuitConfirmation();
        }
    }

    public virtual void OnSceneVisible()
    {
        // Registers OnNavigation as the root handler for the map, so the back or cancel input
        // opens the quit confirmation.
        Mgr<InputMgr>.inst.RootNavigation(InputDialog.MAP, CallableWrapper.From(OnNavigation));
        UpdateRegionNames();
        M3Model instance = M3Model.instance;
        instance.GetNextLevel();
        instance.SetNextLevelName(instance.GetNextLevelName());
        Invoke("CheckFirst", 1f);
    }

    /// <summary>
    /// Tries each prompt in a fixed priority order and stops at the first check that returns true:
    /// daily reward, saving, weekly, then either the offline reminders or the Facebook reminder,
    /// then the master UI's first dialog, and last a stamina prompt.
    /// </summary>
    protected virtual void CheckFirst()
    {
        M3Model instance = M3Model.instance;
        M3LevelData nextLevel = instance.GetNextLevel();
        if (DailyRewardSlotDialog.ShowDailyReward())
        {
            return;
        }
        if (instance.GetFirstTimeHandler().CheckFirstTime("FIRST_SAVING"))
        {
            return;
        }
        if (instance.m_kPlayer.CanPlayWeekly() && instance.GetFirstTimeHandler().CheckFirstTime("FIRST_WEEKLY"))
        {
            return;
        }
        // M3Server.inst is used without a null check here. On the StartScene path,
        // JobCheckFirstTime has already waited for it.
        if (!M3Server.inst.IsConnected())
        {
            // When offline, a pending purchase (a non-empty string) gets its own reminder, which
            // is tried before the generic offline reminder.
            if (instance.m_kPlayer.GetPendingPurchase() != string.Empty && instance.GetFirstTimeHandler().CheckFirstTime("REMINDER_OFFLINEPURCHASE"))
            {
                return;
            }
            if (instance.GetFirstTimeHandler().CheckFirstTime("REMINDER_OFFLINE"))
            {
                return;
            }
        }
        else if (nextLevel.iLevel > 5 && instance.m_kPlayer.m_facebookId == string.Empty && instance.GetFirstTimeHandler().CheckFirstTime("REMINDER_FACEBOOK"))
        {
            return;
        }
        if (!MasterUIScene.inst.ShowFirstDialog())
        {
            // Zero stamina uses its own key. Any other value, whether below or at the maximum,
            // uses "FIRST_STAMINA".
            int stamina = instance.GetStamina();
            if (stamina == 0)
            {
                instance.GetFirstTimeHandler().CheckFirstTime("FIRST_STAMINA_EMPTY");
            }
            else if (stamina < instance.GetMaxStamina())
            {
                instance.GetFirstTimeHandler().CheckFirstTime("FIRST_STAMINA");
            }
            else
            {
                instance.GetFirstTimeHandler().CheckFirstTime("FIRST_STAMINA");
            }
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected virtual IEnumerator JobUpdateStamina()
    {
        while (true)
        {
            // The first refresh comes two seconds after start. StartScene makes the immediate
            // call.
            yield return new WaitForSeconds(2f);
            M3Model.instance.GetNextStamina();
        }
    }

    public virtual void OnBTCheck(string[] invites, string[] fbInvites)
    {
        StartCoroutine(JobBTCheck(invites, fbInvites));
    }

    protected virtual IEnumerator JobBTCheck(string[] invites, string[] fbInvites)
    {
        // A null array counts as empty. The popup appears one second later only if at least one of
        // the two lists has entries.
        if ((invites != null && invites.Length > 0) || (fbInvites != null && fbInvites.Length > 0))
        {
            yield return new WaitForSeconds(1f);
            invitePopup.ShowPopup(invites, fbInvites);
        }
    }

    public virtual void OnBTCheckFail(string error)
    {
    }

    public virtual void OnWeeklyLevel()
    {
        // Copies the player's current weekly level into the shared "LEVEL_WEEKLY" slot, along with
        // rank points and win count, then opens that slot like any other level.
        M3LevelData levelByName = M3Model.instance.GetLevelByName(M3Model.instance.m_kPlayer.m_weeklyLevel);
        M3LevelData levelByName2 = M3Model.instance.GetLevelByName("LEVEL_WEEKLY");
        M3PlayerData m_kPlayer = M3Model.instance.m_kPlayer;
        levelByName2.CopyToWeekly(levelByName, m_kPlayer.m_iRankPoints, m_kPlayer.m_weeklyWins);
        // The analytics event name puts the win count straight after "Wins", for example weekly
        // level L12 with 3 wins gives "WeeklyChallenge:L12:Wins3".
        M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "WeeklyChallenge:" + M3Model.instance.m_kPlayer.m_weeklyLevel + ":Wins" + m_kPlayer.m_weeklyWins);
        OnLevel(levelByName2);
    }

    public virtual void OnLevel(M3LevelData kLevelData)
    {
        m_kLevel = kLevelData;
        if (m_kLevel == null)
        {
            return;
        }
        M3Model.instance.eventHideFirstTime.Dispatch();
        M3MapRegion mapRegionForLevel = M3Model.instance.GetMapRegionForLevel(m_kLevel.iLevel);
        // Only a LOCKED region blocks the panel. A level whose region lookup returns null goes
        // ahead.
        if (mapRegionForLevel != null && M3Model.instance.IsMapRegionUnlocked(mapRegionForLevel) == M3LevelStatus.LOCKED)
        {
            return;
        }
        // Clears all three labels first, so a level with fewer objectives does not keep text from
        // the previously opened level.
        txtObjective1.text = string.Empty;
        txtObjective2.text = string.Empty;
        txtObjective3.text = string.Empty;
        txtLevelName.text = m_kLevel.GetName();
        if (m_kLevel.kObjective1 != null)
        {
            txtObjective1.text = m_kLevel.kObjective1.GetTranslatedText();
        }
        if (m_kLevel.kObjective2 != null)
        {
            txtObjective2.text = m_kLevel.kObjective2.GetTranslatedText();
        }
        if (m_kLevel.kObjective3 != null)
        {
            txtObjective3.text = m_kLevel.kObjective3.GetTranslatedText();
        }
        // Infinite stamina and an active stamina rental both show a cost of "0".
        if (M3Model.instance.HasInfiniteStamina())
        {
            txtStaminaRequired.text = "0";
        }
        else if (M3Model.instance.m_kPlayer.m_rentalStamina.HasRental())
        {
            txtStaminaRequired.text = "0";
        }
        else
        {
            txtStaminaRequired.text = m_kLevel.requiredStamina.ToString();
        }
        // Indices 0 to 2 are read directly, so the returned array must have at least three
        // entries.
        bool[] playerStars = M3Model.instance.GetPlayerStars(m_kLevel.iLevel);
        if (playerStars[0])
        {
            Star1.spriteName = "star_Lit";
        }
        else
        {
            Star1.spriteName = "star_unlit";
        }
        if (playerStars[1])
        {
            Star2.spriteName = "star_Lit";
        }
        else
        {
            Star2.spriteName = "star_unlit";
        }
        if (playerStars[2])
        {
            Star3.spriteName = "star_Lit";
        }
        else
        {
            Star3.spriteName = "star_unlit";
        }
        M3Model.instance.SetNextLevelName(m_kLevel.sId);
        M3Model.instance.GetNextStamina();
        M3LevelStatus m3LevelStatus = M3Model.instance.CanStartLevel(kLevelData);
        // NEED_FRIENDS and NEED_REGION_BRIDGE get dedicated dialogs. Every other status, OPEN
        // included, goes to the level popup, which receives the status.
        switch (m3LevelStatus)
        {
            case M3LevelStatus.NEED_FRIENDS:
                friendsPopup.ShowFriendsPopup(kLevelData);
                break;
            case M3LevelStatus.NEED_REGION_BRIDGE:
                unlockRegionDialog.Show(mapRegionForLevel);
                break;
            default:
                LevelPopup.ShowLevelPopup(m_kLevel, m3LevelStatus);
                break;
        }
        Mgr<SoundMgr>.inst.PlayFx("GenericClick");
    }

    public virtual void ShowFriendsPopup()
    {
        friendsPopup.ShowFriendsPopup(m_kLevel);
    }

    public virtual void ShowRegionPopup(M3MapRegion kRegion)
    {
        friendsPopup.ShowRegionPopup(kRegion);
    }

    public virtual void OnPlay()
    {
        Mgr<InputMgr>.inst.PopNavigation(InputDialog.MAPLEVEL);
        // Refreshes stamina and checks the status again, because stamina may have changed while
        // the popup was open.
        M3Model.instance.GetNextStamina();
        M3LevelStatus m3LevelStatus = M3Model.instance.CanStartLevel(m_kLevel);
        if (m3LevelStatus == M3LevelStatus.OPEN)
        {
            // Input is blocked and the play button hidden so that taps during the half-second
            // delay cannot start a second load.
            Mgr<InputMgr>.inst.BlockInput(gameObject, true);
            playButton.gameObject.SetActive(false);
            LevelPopup.CloseLevelPopup();
            Invoke("LoadNextLevel", 0.5f);
        }
        else if (m3LevelStatus == M3LevelStatus.NEED_STAMINA)
        {
            noStaminaDialog.ShowNoStaminaDialog();
        }
        else
        {
            Mgr<SoundMgr>.inst.PlayFx("NotYourTurn");
        }
    }

    public virtual void LoadNextLevel()
    {
        Mgr<LoadingMgr>.inst.LoadLevel("SceneGame");
    }

    public override void GoToStore()
    {
        StartCoroutine_Auto(OnGoToStore());
    }

    public virtual IEnumerator OnGoToStore()
    {
        noStaminaDialog.CloseNoStaminaDialog();
        LevelPopup.CloseLevelPopup();
        // The 0.3 second wait lets both dialogs close before the page is pushed and the store
        // target set.
        yield return new WaitForSeconds(0.3f);
        PushPage();
        // These static settings are written before LoadLevel, so they are already in place when
        // the master UI scene loads.
        StoreScene.SetTarget(StorePanelType.STAMINA);
        MasterUIScene.kStartScene = SceneName.STORE;
        MasterUIScene.bShowSubnav = true;
        Mgr<LoadingMgr>.inst.LoadLevel("MasterUIScene");
    }

    public virtual void OnVoucherIcon()
    {
        PushPage();
        kMasterUI.GoToScene(SceneName.VOUCHER);
    }

    public virtual void RegionUnlocked(M3MapRegion kRegion)
    {
        // Moves the character group onto the first level of the region that was just unlocked.
        mapChars.PutCharsOnLevel(kRegion.firstLevel);
    }
}
