/*
 * Runs the popup for unlocking a map region by one of three routes: stars, friends or gold. Show
 * registers a BRIDGE navigation handler and loads the region's bridge team from the model. It
 * starts that team on the server if it is NEW, fills the labels and scales the popup in. The star
 * and gold routes call the server through coroutines with success and failure callbacks. m_busy
 * stays true while such a request is pending and blocks Close and Hide until a callback clears it.
 * Every failure callback pops navigation, shows a localized error and hides the dialog.
 */
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class UnlockRegionDialog : MonoBehaviour
{
    public MapScene m_kMapScene;
    public UILabel txtHeader;
    public UILabel txtUseStars;
    public UILabel txtStarAmt;
    public UILabel txtUseFriends;
    public UILabel txtFriendsAmt;
    public UILabel txtUseGold;
    public UILabel txtGoldAmt;
    public UILabel txtOr1;
    public UILabel txtOr2;
    public ErrorDialog errorDialog;
    public Transform kButtons;
    public Transform kMessage;
    public UILabel txtMessage;
    /// <summary>
    /// Lets the fixed labels be localized once per instance; it is stored as object and tested
    /// through RuntimeServices.ToBool.
    /// </summary>
    protected object bTextUpdated;
    protected M3BridgeTeam m_bt;
    protected M3MapRegion m_kRegion;
    protected int m_iStarsNeeded;
    protected int m_iFriendsNeeded;
    protected int m_iGoldNeeded;
    public GoldStorePrefab kGoldStore;
    /// <summary>
    /// While true, Close and Hide do nothing, so the dialog stays up until the server replies.
    /// </summary>
    protected bool m_busy;

    public UnlockRegionDialog()
    {
    }

    public virtual void Start()
    {
        Hide();
        HideMessage();
        bTextUpdated = false;
        m_busy = false;
    }

    public virtual void OnNavigation(InputNavigation navigation)
    {
        if (navigation == InputNavigation.CANCEL)
        {
            Close();
        }
    }

    public virtual void Show(M3MapRegion kRegion)
    {
        // CANCEL input now routes to Close; Close and the failure callbacks pop this entry again.
        Mgr<InputMgr>.inst.PushNavigation(InputDialog.BRIDGE, CallableWrapper.From(OnNavigation));
        gameObject.SetActive(true);
        m_kRegion = kRegion;
        m_bt = M3Model.instance.GetBridgeTeam(kRegion);
        // Only a NEW team is started on the server; OnBTStart has nothing to do on success.
        if (m_bt.status == M3BridgeTeamStatus.NEW)
        {
            StartCoroutine_Auto(M3Server.inst.BridgeTeamStart(m_bt, CallableWrapper.From(OnBTStart), CallableWrapper.From(OnBTStartFail)));
        }
        if (!RuntimeServices.ToBool(bTextUpdated))
        {
            txtHeader.text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelTitle");
            txtUseStars.text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelUseStars");
            txtUseFriends.text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelUseFriends");
            txtUseGold.text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelUseGold");
            txtOr1.text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelOr");
            txtOr2.text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelOr");
            bTextUpdated = true;
        }
        m_iStarsNeeded = m_bt.iRequiredStars;
        if (m_iStarsNeeded > 0)
        {
            txtStarAmt.text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelStarsNeeded", new Hash
            {
                {
                    "value",
                    m_iStarsNeeded
                }
            });
        }
        else
        {
            txtStarAmt.text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelStarsNeeded", new Hash
            {
                {
                    "value",
                    m_iStarsNeeded
                }
            });
        }
        m_iFriendsNeeded = m_bt.iRequiredFriends;
        // The pluralized friend phrase fills the "friends" slot of the template.
        string text = Mgr<LocalizationMgr>.inst.Pluralize((uint)m_iFriendsNeeded, "pluralizeFriends");
        txtFriendsAmt.text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelFriendsNeeded", new Hash
        {
            {
                "friends",
                text
            }
        });
        // Example: 5 required, 1 paid, 2 accepted gives 2 missing; at 50 gold per friend, 100
        // gold. Once paid plus accepted reaches the requirement, this is zero or below.
        int missingFriends = m_bt.iRequiredFriends - (m_bt.iPaid + m_bt.aAccepted.Count);
        m_iGoldNeeded = missingFriends * M3Model.instance.GetBridgeExtraFriendGold();
        txtGoldAmt.text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelGoldNeeded", new Hash
        {
            {
                "value",
                m_iGoldNeeded.ToString()
            }
        });
        gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        Vector3 localPosition = gameObject.transform.localPosition;
        localPosition.x = 0f;
        gameObject.transform.localPosition = localPosition;
        Vector3 localPosition2 = gameObject.transform.localPosition;
        localPosition2.y = 0f;
        gameObject.transform.localPosition = localPosition2;
        // Grows from the 0.1 start scale set above to a final 0.8222, not to full size.
        iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(0.8222f, 0.8222f, 0.8222f), "time", 0.3f, "easeType", "easeOutQuad"));
    }

    public virtual void Build()
    {
        // The server is asked to build only for a COMPLETED team; busy is set first so a cancel
        // cannot close mid-request.
        if (m_bt != null && m_bt.status == M3BridgeTeamStatus.COMPLETED)
        {
            m_busy = true;
            StartCoroutine_Auto(M3Server.inst.BridgeTeamBuild(m_bt.sName, CallableWrapper.From(OnBTBuild), CallableWrapper.From(OnBTBuildFail)));
        }
        else
        {
            // Clearing busy first is required, or Close would ignore the call.
            m_busy = false;
            Close();
        }
    }

    public virtual void Close()
    {
        // Does nothing when the dialog is already inactive or a request is pending; iTween calls
        // Hide by name on this gameObject after the 0.2 s shrink.
        if (gameObject.activeSelf && !m_busy)
        {
            iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(0.01f, 0.01f, 0.01f), "time", 0.2f, "oncomplete", "Hide"));
            Mgr<InputMgr>.inst.PopNavigation(InputDialog.BRIDGE);
        }
    }

    public virtual void Hide()
    {
        if (!m_busy)
        {
            gameObject.SetActive(false);
        }
    }

    public virtual void OnStars()
    {
        // A region that needs no stars has no star unlock, as M3BridgeTeam.Update skips a zero
        // requirement.
        if (m_iStarsNeeded > 0 && M3Model.instance.GetTotalStars() >= m_iStarsNeeded)
        {
            // Build runs before the message, so for a team that is not COMPLETED the dialog starts
            // closing while "in progress" shows.
            Build();
            string text = Mgr<LocalizationMgr>.inst.StringLookup("UnlockInProgress");
            ShowMessage(text);
        }
        else
        {
            string needStarsText = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelNeedStars");
            ShowMessage(needStarsText);
        }
    }

    public virtual void HideMessage()
    {
        kButtons.gameObject.SetActive(true);
        kMessage.gameObject.SetActive(false);
    }

    public virtual void ShowMessage(string sMessage)
    {
        kButtons.gameObject.SetActive(false);
        kMessage.gameObject.SetActive(true);
        txtMessage.text = sMessage;
        // Brings the buttons back after two seconds; each call schedules another restore.
        Invoke("HideMessage", 2f);
    }

    public virtual void OnBTStart()
    {
    }

    public virtual void OnBTStartFail(string error)
    {
        Mgr<InputMgr>.inst.PopNavigation(InputDialog.BRIDGE);
        // The server's error string is itself used as a localization key.
        errorDialog.ShowErrorDialog(ErrorDialogCategory.BRIDGETEAM, Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_ErrorTitle"), Mgr<LocalizationMgr>.inst.StringLookup(error));
        Hide();
    }

    public virtual void OnBTBuild()
    {
        if (m_bt.iRegion > 0)
        {
            M3Model.instance.UnlockBridge(m_bt);
        }
        else
        {
            M3Model.instance.UnlockBridge(m_bt);
        }
        // The model records the unlock before the map scene is told about the region.
        m_kMapScene.RegionUnlocked(m_kRegion);
        // Busy must be cleared before Close, which ignores calls while busy.
        m_busy = false;
        Close();
    }

    public virtual void OnBTBuildFail(string error)
    {
        Mgr<InputMgr>.inst.PopNavigation(InputDialog.BRIDGE);
        errorDialog.ShowErrorDialog(ErrorDialogCategory.BRIDGETEAM, Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_ErrorTitle"), Mgr<LocalizationMgr>.inst.StringLookup(error));
        m_busy = false;
        Hide();
    }

    public virtual void OnFriends()
    {
        // Friends are offered when stars fall short or none are needed; otherwise the player is
        // pointed to using stars.
        if (m_iStarsNeeded == 0 || M3Model.instance.GetTotalStars() < m_iStarsNeeded)
        {
            // Hides at once without the scale-out tween and hands control to the map scene's
            // region popup.
            Mgr<InputMgr>.inst.PopNavigation(InputDialog.BRIDGE);
            Hide();
            m_kMapScene.ShowRegionPopup(m_kRegion);
        }
        else
        {
            string sMessage = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelUseStars");
            ShowMessage(sMessage);
        }
    }

    public virtual void OnGold()
    {
        string sMessage = null;
        // Stars take precedence over gold whenever some are needed and they suffice.
        if (m_iStarsNeeded > 0 && M3Model.instance.GetTotalStars() >= m_iStarsNeeded)
        {
            sMessage = Mgr<LocalizationMgr>.inst.StringLookup("UnlockLevelUseStars");
            ShowMessage(sMessage);
        }
        else if (M3Model.instance.GetGold() >= m_iGoldNeeded)
        {
            // Set before the coroutine starts, so Close and Hide stay blocked until OnBTGold or
            // OnBTGoldFail.
            m_busy = true;
            sMessage = Mgr<LocalizationMgr>.inst.StringLookup("UnlockInProgress");
            ShowMessage(sMessage);
            StartCoroutine_Auto(M3Server.inst.BridgeTeamGold(m_bt.sName, 0, CallableWrapper.From(OnBTGold), CallableWrapper.From(OnBTGoldFail)));
        }
        else if (kGoldStore != null)
        {
            // Opens the store tagged "UnlockRegion"; the dialog itself stays open.
            kGoldStore.ShowGoldStore("UnlockRegion");
        }
        else
        {
            // Without a store reference, the dialog only logs an error and stays open.
            Debug.LogError("@alex - Assign the kGoldStore to the unlock region");
        }
    }

    public virtual void OnBTGold()
    {
        M3Model.instance.BridgeGold(m_bt, 0);
        // The model is updated before Build; if the team is still not COMPLETED, Build clears busy
        // and closes.
        Build();
    }

    public virtual void OnBTGoldFail(string error)
    {
        Mgr<InputMgr>.inst.PopNavigation(InputDialog.BRIDGE);
        errorDialog.ShowErrorDialog(ErrorDialogCategory.BRIDGETEAM, Mgr<LocalizationMgr>.inst.StringLookup("BridgeTeam_ErrorTitle"), Mgr<LocalizationMgr>.inst.StringLookup(error));
        // Busy is cleared before Hide, which would otherwise leave the dialog active.
        m_busy = false;
        Hide();
    }
}
