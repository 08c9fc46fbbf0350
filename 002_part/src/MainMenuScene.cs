/*
 * Runs the title screen's startup sequence. Start hides every button and waits for boot, then
 * OnBootCompleted starts music and waits for the server. OnServerReady logs in if needed, and both
 * success and failure lead to ShowButtons. JobShowButtons waits for pending saves, takes root
 * navigation, reveals and pops in the buttons, hooks Facebook authentication and starts the play
 * button's pulse. Handlers subscribed along this chain are removed in OnDestroy. The button
 * handlers either load another level or drive the Facebook login panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class MainMenuScene : RBWindow
{
    /// <summary>
    /// Static, so the title jingle plays only once per process, even when the menu is loaded again.
    /// </summary>
    public static bool s_playIntroSound = true;

    public Transform m_kFacebookButton;

    public UILabel m_txtFacebookWelcome;

    public UILabel m_txtFacebookLogout;

    public Transform m_kLogoutGroup;

    public Transform m_kFacebookLogo;

    public Transform m_kOfflineGroup;

    public UILabel m_txtConnecting;

    public UILabel m_versionTxt;

    public UILabel m_legalTxt;

    public Transform m_kPlayButton;

    public Transform m_kVoucherButton;

    public Transform m_kCommunityButton;

    /// <summary>
    /// Tracks whether OnFacebookEvent is subscribed to authentication events, so JobShowButtons
    /// adds it once and OnDestroy knows to clear it.
    /// </summary>
    public bool m_facebookListener;

    /// <summary>
    /// Makes the pop-in scale animation run only on the first reveal; later reveals show the
    /// buttons at their normal scale.
    /// </summary>
    protected bool m_bButtonsAnimated;

    /// <summary>
    /// Fraction of save storage above which a server error also opens the quit confirmation.
    /// </summary>
    protected new static float SPACE_USED_LIMIT = 0.9f;

    public QuitConfirmation kQuitConfirmation;

    protected Transform m_currentButton;

    public MainMenuScene()
    {
        m_currentButton = m_kPlayButton;
        m_sPageName = SceneName.MENU;
    }

    public override void Start()
    {
        base.Start();
        m_facebookListener = false;
        m_bButtonsAnimated = false;
        m_versionTxt.text = Version.FULL;
        m_versionTxt.text = string.Empty;
        m_legalTxt.text = string.Empty;
        m_kPlayButton.gameObject.SetActive(false);
        m_kFacebookButton.gameObject.SetActive(false);
        m_kVoucherButton.gameObject.SetActive(false);
        m_kLogoutGroup.gameObject.SetActive(false);
        m_kOfflineGroup.gameObject.SetActive(false);
        m_kCommunityButton.gameObject.SetActive(false);
        m_txtConnecting.text = Mgr<LocalizationMgr>.inst.StringLookup("Connecting");
        m_currentButton = m_kPlayButton;
        // Subscribes before checking ready and calls the handler directly when boot has already
        // finished, so the sequence starts whether boot ends before or after this scene.
        BootMgr.inst.eventBootCompleted += OnBootCompleted;
        // Clears the screen fade so the menu is visible while connecting.
        Mgr<FadeMgr>.inst.fade = 0;
        if (BootMgr.inst.ready) OnBootCompleted(null);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Detaches every handler attached during the startup chain, so a destroyed menu no longer
        // receives manager events.
        if (BootMgr.inst != null) BootMgr.inst.eventBootCompleted -= OnBootCompleted;
        if (M3Server.inst != null)
        {
            M3Server.inst.eventReady -= OnServerReady;
            M3Server.inst.eventDone -= OnServerDone;
            M3Server.inst.eventError -= OnServerError;
        }

        if (!RuntimeServices.EqualityOperator(Mgr<SocialMgr>.inst.facebook, null))
        {
            Mgr<SocialMgr>.inst.facebook.eventAuthenticated -= OnFacebookEvent;
            m_facebookListener = false;
        }
    }

    public override void Awake()
    {
        base.Awake();
    }

    public override void OnNavigation(InputNavigation navigation)
    {
        switch (navigation)
        {
            case InputNavigation.ENTER:
            {
                // Enter acts as a click on the play button; Cancel opens the quit confirmation.
                Mgr<InputMgr>.inst.ClickButton(m_kPlayButton.gameObject);
                break;
            }

            case InputNavigation.CANCEL:
            {
                kQuitConfirmation.ShowQuit();
                break;
            }
        }
    }

    protected override void OnBootCompleted(EventData kEvent)
    {
        Mgr<SoundMgr>.inst.PlayMusic("Menu", true);
        if (s_playIntroSound)
        {
            s_playIntroSound = false;
            Mgr<SoundMgr>.inst.PlayFx("TitleScreen");
        }

        if ((bool) M3Server.inst)
        {
            M3Server.inst.eventReady += OnServerReady;
            // Same pattern as boot: subscribe, then call directly if the server is already ready.
            if (M3Server.inst.IsReady()) OnServerReady(null);
        }
    }

    protected override void OnServerReady(EventData kEvent)
    {
        {
            M3Server kServer = M3Server.inst;
            // Done and error handlers are attached here, so only a ready server can reach
            // ShowButtons through them.
            kServer.eventDone += OnServerDone;
            kServer.eventError += OnServerError;
        }

        // An unconnected server starts its login coroutine, whose result arrives through eventDone
        // or eventError; a connected one shows the buttons at once.
        if (!M3Server.inst.IsConnected())
            StartCoroutine(M3Server.inst.Login());
        else
            ShowButtons();
    }

    protected override void OnServerDone(EventData kEvent)
    {
        ShowButtons();
    }

    protected override void OnServerError(EventData kEvent)
    {
        // Buttons appear even on failure, so the menu remains usable offline.
        ShowButtons();
        EventData kErrorEvent = kEvent as EventData;
        if (kErrorEvent != null && kErrorEvent.data != null)
        {
            // An error already marked as shown gets no dialog. An explicit error value is used as
            // a localization key for the dialog message, and handling stops there.
            if (kErrorEvent.data.ContainsKey("shown")) return;
            if (kErrorEvent.data.ContainsKey("error"))
            {
                if (ServerConnectDialog.inst)
                    ServerConnectDialog.inst.ShowConnectDialog(Mgr<LocalizationMgr>.inst.StringLookup(
                        (string) RuntimeServices.Coerce(kErrorEvent.data["error"], typeof(string))));
                else
                    Debug.LogError("Missing ServerConnectDialog");
                return;
            }
        }

        // Any other error shows a network timeout dialog.
        if ((bool) ServerConnectDialog.inst)
            ServerConnectDialog.inst.ShowConnectDialog(Mgr<LocalizationMgr>.inst.StringLookup("ErrorNetworkTimeout"));
        int kDataSize = Mgr<ArchiveMgr>.inst.platform.GetDataSize();
        int kMaxDataSize = Mgr<ArchiveMgr>.inst.platform.GetMaxDataSize();
        // Multiplying by 1f forces float division. For example, 950 of 1000 units gives 0.95,
        // above the 0.9 limit, so the quit confirmation opens too, while 800 gives 0.8 and
        // returns.
        float percent = 1f * kDataSize / kMaxDataSize;
        if (percent <= SPACE_USED_LIMIT) return;
        kQuitConfirmation.ShowQuit();
    }

    protected override void ShowButtons()
    {
        StartCoroutine(JobShowButtons());
    }

    protected override IEnumerator JobShowButtons()
    {
        while (Mgr<ArchiveMgr>.inst.platform.IsDirty()) yield return new WaitForSeconds(0.2f);
        // Makes the main menu the root navigation layer, with OnNavigation as its handler.
        Mgr<InputMgr>.inst.RootNavigation(InputDialog.MAINMENU, CallableWrapper.From(OnNavigation));
        m_txtConnecting.text = string.Empty;
        yield return new WaitForSeconds(0.1f);
        m_kPlayButton.gameObject.SetActive(true);
        m_kCommunityButton.gameObject.SetActive(true);
        m_kVoucherButton.gameObject.SetActive(true);
        if (!m_bButtonsAnimated)
        {
            // Each button's current scale is captured as the tween target before shrinking it to
            // 0.1, so the 0.4 second tween grows it back to its designed size.
            Vector3 kVoucherDest = m_kVoucherButton.gameObject.transform.localScale;
            Vector3 kCommunityDest = m_kCommunityButton.gameObject.transform.localScale;
            Vector3 kPlayDest = m_kPlayButton.gameObject.transform.localScale;
            m_kVoucherButton.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            m_kCommunityButton.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            m_kPlayButton.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            iTween.ScaleTo(m_kVoucherButton.gameObject,
                iTween.Hash("scale", kVoucherDest, "time", 0.4f, "easetype", "easeInQuad"));
            iTween.ScaleTo(m_kCommunityButton.gameObject,
                iTween.Hash("scale", kCommunityDest, "time", 0.4f, "easetype", "easeInQuad"));
            iTween.ScaleTo(m_kPlayButton.gameObject,
                iTween.Hash("scale", kPlayDest, "time", 0.4f, "easetype", "easeInQuad"));
            m_bButtonsAnimated = true;
        }

        if (!RuntimeServices.EqualityOperator(Mgr<SocialMgr>.inst.facebook, null))
        {
            // Guarded so repeated reveals attach the handler only once; the direct call then sets
            // the Facebook panel for the current state.
            if (!m_facebookListener)
            {
                m_facebookListener = true;
                Mgr<SocialMgr>.inst.facebook.eventAuthenticated += OnFacebookEvent;
            }

            OnFacebookEvent(null);
        }

        // Waits past the 0.4 second pop-in before starting the endless ping-pong pulse between the
        // play button's scale and 1.1.
        yield return new WaitForSeconds(0.5f);
        StartPlayButtonLoop();
    }

    protected override void HideAllButtons()
    {
        m_kVoucherButton.gameObject.SetActive(false);
        m_kCommunityButton.gameObject.SetActive(false);
        m_kPlayButton.gameObject.SetActive(false);
        m_kFacebookButton.gameObject.SetActive(false);
    }

    protected override void StartPlayButtonLoop()
    {
        iTween.ScaleTo(m_kPlayButton.gameObject,
            iTween.Hash("scale", new Vector3(1.1f, 1.1f, 1.1f), "time", 0.6f, "easetype", "easeInOutQuad", "looptype",
                "pingPong"));
    }

    public virtual void OnPlay()
    {
        HideAllButtons();
        // Clears navigation before loading so no input layer from this menu stays active.
        Mgr<InputMgr>.inst.ClearNavigation();
        LoadTheMap();
    }

    protected override void LoadTheMap()
    {
        // A player with level 1 unlocked goes to the level map with the subnav; otherwise the game
        // scene loads straight away.
        if (M3Model.instance.m_kPlayer.IsLevelUnlocked(1))
        {
            MasterUIScene.bShowSubnav = true;
            Mgr<LoadingMgr>.inst.LoadLevel("MasterUIScene");
        }
        else
        {
            Mgr<LoadingMgr>.inst.LoadLevel("SceneGame");
        }
    }

    public virtual void OnVoucher()
    {
        HideAllButtons();
        ClearScreen();
        Mgr<InputMgr>.inst.ClearNavigation();
        GoToVoucher();
    }

    public override void GoToVoucher()
    {
        // These static settings are read by the loaded MasterUIScene so that it opens on the
        // voucher page with the subnav shown.
        MasterUIScene.kStartScene = SceneName.VOUCHER;
        MasterUIScene.bShowSubnav = true;
        Mgr<LoadingMgr>.inst.LoadLevel("MasterUIScene");
    }

    public virtual void OnCommunity()
    {
        string sUrl = Mgr<LocalizationMgr>.inst.StringLookup("mainCommunityLink");
        Application.OpenURL(sUrl);
    }

    public virtual void OnFacebook()
    {
        // The button's meaning depends on state. It reconnects when offline, logs out when the
        // logout group is visible, logs in when unauthenticated, and otherwise just refreshes the
        // panel.
        if (!M3Server.inst.IsConnected())
        {
            M3Server.inst.AttemptToConnect();
        }
        else if (m_kLogoutGroup.gameObject.activeSelf)
        {
            if (Mgr<SocialMgr>.inst.facebook.authenticated)
            {
                Mgr<SocialMgr>.inst.facebook.Logout();
                // After logout, the panel switches to the plain Facebook logo.
                m_kLogoutGroup.gameObject.SetActive(false);
                m_kFacebookLogo.gameObject.SetActive(true);
                m_kOfflineGroup.gameObject.SetActive(false);
            }
        }
        else if (!Mgr<SocialMgr>.inst.facebook.authenticated)
            Mgr<SocialMgr>.inst.facebook.Login(true);
        else
            OnFacebookEvent(null);
    }

    /// <summary>
    /// Sets the Facebook panel to one of three states: the logout group with the user's name when
    /// authenticated, the offline group when the server is not connected, and otherwise the login
    /// logo. Called both from authentication events and directly with null.
    /// </summary>
    private void OnFacebookEvent(EventData @event)
    {
        if (Mgr<SocialMgr>.inst.facebook.authenticated)
        {
            SocialUserFacebook kSocialUser = Mgr<SocialMgr>.inst.facebook.user as SocialUserFacebook;
            m_kOfflineGroup.gameObject.SetActive(false);
            m_kFacebookLogo.gameObject.SetActive(false);
            m_kLogoutGroup.gameObject.SetActive(true);

            if (kSocialUser != null)
            {
                // Names are HTML-decoded before being put into the localized welcome and logout
                // strings.
                string sName = StringUtils2.DecodeHtmlChars(kSocialUser.name);
                m_txtFacebookWelcome.text = Mgr<LocalizationMgr>.inst.StringLookup("FBWelcomeBack",
                    new System.Collections.Hashtable()
                    {
                        {"name", sName}
                    });
                m_txtFacebookLogout.text = Mgr<LocalizationMgr>.inst.StringLookup("FBLogoutName",
                    new System.Collections.Hashtable()
                    {
                        {"name", sName}
                    });
            }
            else
            {
                // Without a Facebook user object, a placeholder name and the no-name logout string
                // are used.
                m_txtFacebookWelcome.text = Mgr<LocalizationMgr>.inst.StringLookup("FBWelcomeBack",
                    new System.Collections.Hashtable()
                    {
                        {"name", "NO USER"}
                    });
                m_txtFacebookLogout.text = Mgr<LocalizationMgr>.inst.StringLookup("FBLogoutNoName",
                    new System.Collections.Hashtable()
                    {
                        {"name", string.Empty}
                    });
            }
        }
        else if (!M3Server.inst.IsConnected())
        {
            m_kLogoutGroup.gameObject.SetActive(false);
            m_kFacebookLogo.gameObject.SetActive(false);
            m_kOfflineGroup.gameObject.SetActive(true);
        }
        else
        {
            m_kLogoutGroup.gameObject.SetActive(false);
            m_kFacebookLogo.gameObject.SetActive(true);
            m_kOfflineGroup.gameObject.SetActive(false);
        }

        m_kFacebookButton.gameObject.SetActive(true);
        // Runs only while m_bButtonsAnimated is false; JobShowButtons sets it before its own call
        // here.
        if (!m_bButtonsAnimated)
        {
            Vector3 kDestScale = m_kFacebookButton.gameObject.transform.localScale;
            m_kFacebookButton.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            iTween.ScaleTo(m_kFacebookButton.gameObject,
                iTween.Hash("scale", kDestScale, "time", 0.4f, "easetype", "easeInQuad"));
            m_bButtonsAnimated = true;
        }
    }
}
