/*
 * Drives the voucher screen: it reads the player's level count and voucher code from M3Model and
 * shows a progress bar until the level target is met. After that it asks for Facebook login and
 * then a region before asking M3Server to assign a code. UpdateData is the hub that redraws the
 * screen. It runs shortly after StartScene, on restart, after each Facebook-ready event and after
 * a successful assignment. Each run first hides the region and web-link controls, then shows again
 * only those the current state needs. The Facebook subscription made in StartScene is removed in
 * OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class VoucherScene : RBWindow
{
    public MasterUIScene kMasterUIScene;
    public UILabel txtMain;
    public UILabel txtLevelProgress;
    public Transform buttonSelectRegion;
    public UILabel kSelectRegionText;
    public UISlider kProgressBar;
    public UILabel txtVoucherCode;
    public UILabel txtRegionHdr;
    public UILabel txtWebLink;
    public Transform kWebLinkButton;

    public override void Awake()
    {
        base.Awake();
        m_sPageName = SceneName.VOUCHER;
    }

    public override void StartScene()
    {
        base.StartScene();
        txtRegionHdr.gameObject.SetActive(false);
        buttonSelectRegion.gameObject.SetActive(false);
        txtWebLink.gameObject.SetActive(false);
        kWebLinkButton.gameObject.SetActive(false);
        // Paired with the removal in OnDestroy; otherwise the server's event keeps a reference to
        // this destroyed scene and still calls OnFacebookEvent.
        M3Server.inst.eventFacebookReady += OnFacebookEvent;
        // Invoke finds the method by its name string, so renaming UpdateData silently drops this
        // first refresh, which runs 0.3 seconds after start.
        Invoke("UpdateData", 0.3f);
    }

    public override void OnDestroy()
    {
        M3Server.inst.eventFacebookReady -= OnFacebookEvent;
    }

    protected override void RestartScene()
    {
        base.RestartScene();
        UpdateData();
    }

    public override void OnNavigation(InputNavigation navigation)
    {
        switch (navigation)
        {
            case InputNavigation.ENTER:
                break;
            case InputNavigation.CANCEL:
                GoBack();
                break;
        }
    }

    protected override void GoBack()
    {
        // Returns to whichever scene is on the page stack rather than a fixed scene.
        SceneName sceneName = PopPage();
        MasterUIScene.inst.GoToScene(sceneName);
    }

    protected override void UpdateProgressBar(string voucher)
    {
        // The level count is remapped before it is compared with the target of 15: 12 and 13 both
        // count as 11, and anything above 12 loses two. So level 14 shows 12/15 = 0.8, and level
        // 17 is the first to reach the target.
        float currLevel = M3Model.instance.m_kPlayer.m_iLevels;
        float maxLevel  = 15; 
        if (currLevel == 12)
            currLevel = 11;
        else if (currLevel > 12)
            currLevel -= 2;

        if (currLevel < maxLevel)
        {
            kProgressBar.gameObject.SetActive(true);
                        txtVoucherCode.gameObject.SetActive(false);

            kProgressBar.value = currLevel / maxLevel;
            txtLevelProgress.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherProgress", new Hashtable{{"currLevel", currLevel},{"maxLevel", maxLevel}});
        }
        else
        {
            // At or past the target with no code, the bar stays visible with the finish text. Any
            // non-empty code, including "UNLOCKED", hides the bar and shows the code label.
            if (voucher == string.Empty)
            {
                kProgressBar.gameObject.SetActive(true);
                txtVoucherCode.gameObject.SetActive(false);
                kProgressBar.value = currLevel / maxLevel;
                txtLevelProgress.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherFinish", new Hashtable{{"currLevel", currLevel},{"maxLevel", maxLevel}});
            }
            else
            {
                kProgressBar.gameObject.SetActive(false);
                txtLevelProgress.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherUnlocked");
                txtVoucherCode.text = voucher;
                txtVoucherCode.gameObject.SetActive(true);
            }
        }
    }

    public override void UpdateData()
    {
        buttonSelectRegion.gameObject.SetActive(false);
        txtRegionHdr.gameObject.SetActive(false);
        txtWebLink.gameObject.SetActive(false);
        kWebLinkButton.gameObject.SetActive(false);

        // An empty string is treated as locked and the literal "UNLOCKED" as earned but not yet
        // assigned. Any other value is shown as the assigned code itself.
        string voucher = M3Model.instance.GetVoucherCode();
        UpdateProgressBar(voucher);

        if (voucher == string.Empty)
        {
            txtMain.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherLocked");
            M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "SceneVoucher:Locked");
        }
        else if (voucher == "UNLOCKED")
        {
            // UpdateProgressBar has just written "UNLOCKED" into the code label once the target is
            // met, so the label is blanked here.
            txtVoucherCode.text = string.Empty;
            // Login is checked before region, so a player missing both is sent to log in first;
            // OnSelectRegion follows the same order.
            if (M3Model.instance.m_kPlayer.m_facebookId == string.Empty)
            {
                txtRegionHdr.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherFacebookRequired");
                buttonSelectRegion.gameObject.SetActive(true);
                kSelectRegionText.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherFacebookRequiredButton");
                txtRegionHdr.gameObject.SetActive(true);
                txtMain.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherEarned");
            }
            else if (M3Model.instance.GetSonyRegion() == string.Empty)
            {
                txtRegionHdr.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherRegionRequired");
                buttonSelectRegion.gameObject.SetActive(true);
                kSelectRegionText.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherSelectRegion");
                txtRegionHdr.gameObject.SetActive(true);
                txtMain.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherEarned");
            }
            else
            {
                // Success calls OnVoucherAssigned, which reruns UpdateData. Failure passes an
                // error string that OnVoucherError uses as a localization key.
                StartCoroutine( M3Server.inst.AssignVoucherCode(OnVoucherAssigned, OnVoucherError) );
                txtMain.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherAssignment");
                M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "SceneVoucher:Assign");
            }
        }
        else
        {
            txtMain.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherMainUnlocked");
            txtWebLink.gameObject.SetActive(true);
            kWebLinkButton.gameObject.SetActive(true);
            txtWebLink.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherWebLinkHdr");
            M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "SceneVoucher:Earned");

            if (DialogRateApp.instance)
                DialogRateApp.instance.ShowDialogRateApp("ratevoucher", false);
        }
    }

    public override void OnWebLink()
    {
        // The address comes from localization, not the server; M3Server.inst only decides whether
        // it is opened.
        if (M3Server.inst)
        {
            string url = Mgr<LocalizationMgr>.inst.StringLookup("voucherWebLink");
            Application.OpenURL(url);
        }
    }

    void OnFacebookEvent(EventData kEvent)
    {
        // The Facebook id is stored only when the server is connected and Facebook is
        // authenticated, yet UpdateData runs either way, so a failed login just redraws the login
        // prompt. kEvent is never read, which is why OnSelectRegion can pass null.
        if (M3Server.inst != null && M3Server.inst.IsConnected())
            if (Mgr<SocialMgr>.inst.facebook.authenticated)
                M3Model.instance.m_kPlayer.m_facebookId = Mgr<SocialMgr>.inst.facebook.user.id;

		UpdateData();
    }

    public override void OnSelectRegion()
    {
        // The first else belongs to the Facebook id check and the last one to IsConnected. Without
        // a connection only a connection attempt is made, and the player has to press again.
        if (M3Server.inst.IsConnected())
           if (M3Model.instance.m_kPlayer.m_facebookId == string.Empty)
           {
                if (!Mgr<SocialMgr>.inst.facebook.authenticated)
                    Mgr<SocialMgr>.inst.facebook.Login(true);
                else
                    OnFacebookEvent(null);
           }
            else
            {
                // Records this screen on the page stack before leaving, so the region scene can
                // return here.
                PushPage();
                kMasterUIScene.GoToScene(SceneName.REGION_SELECT);
            }
        else
            M3Server.inst.AttemptToConnect();
    }

    protected override void OnVoucherAssigned()
    {
        UpdateData();
    }

    protected override void OnVoucherError(string error)
    {
        txtMain.text = Mgr<LocalizationMgr>.inst.StringLookup(error);
    }
}
