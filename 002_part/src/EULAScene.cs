/*
 * Opens an external terms-of-service page in the system browser whenever this scene starts or
 * restarts, provided a server instance exists; the scene itself shows nothing else.
 */
using System;
using UnityEngine;

[Serializable]
public class EULAScene : RBWindow
{
    public MasterUIScene kMasterUIScene;

    public EULAScene()
    {
        m_sPageName = SceneName.EULA;
    }

    public override void Start()
    {
    }

    public override void StartScene()
    {
        base.StartScene();
        GoToSite();
    }

    protected override void RestartScene()
    {
        base.RestartScene();
        GoToSite();
    }

    public override void GoToSite()
    {
        if ((bool) M3Server.inst)
        {
            string sUrl = "http://us.playstation.com/support/terms/mobile.htm";
            Application.OpenURL(sUrl);
        }
    }
}
