/*
 * Debug options page with three toggles backed by saved integer flags and a slider that sets the
 * global time scale. Awake loads the flags before the toggles start, and OnDestroy writes them
 * back and saves. ShowScene pushes the DEBUG navigation layer, which OnBack pops before returning
 * to options.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class DebugScene : RBWindow
{
    public UIToggle fpsCheckbox;

    public UIToggle serverCheckbox;

    public UIToggle maxhealthCheckbox;

    public UISlider kTimeScaleSlider;

    public UILabel kTimeScaleText;

    public DebugScene()
    {
        m_sPageName = SceneName.DEBUG;
    }

    public override void Awake()
    {
        base.Awake();
        // Each flag is stored as 1 or 0 in slot 0. startsActive is set only when a saved key
        // exists, so without one the toggle keeps its scene default.
        if (Mgr<ArchiveMgr>.inst.platform.HasKey(0, "showFPS"))
        {
            int settingFPS = Mgr<ArchiveMgr>.inst.platform.GetInt(0, "showFPS");
            fpsCheckbox.startsActive = settingFPS == 1;
        }

        if (Mgr<ArchiveMgr>.inst.platform.HasKey(0, "server"))
        {
            int settingServer = Mgr<ArchiveMgr>.inst.platform.GetInt(0, "server");
            serverCheckbox.startsActive = settingServer == 1;
        }

        if (Mgr<ArchiveMgr>.inst.platform.HasKey(0, "maxhealth"))
        {
            int settingMaxHealth = Mgr<ArchiveMgr>.inst.platform.GetInt(0, "maxhealth");
            maxhealthCheckbox.startsActive = settingMaxHealth == 1;
        }
    }

    public override void StartScene()
    {
        base.StartScene();
        UpdateTimeScale();
    }

    public override void ShowScene()
    {
        Mgr<InputMgr>.inst.PushNavigation(InputDialog.DEBUG, CallableWrapper.From(OnNavigation));
    }

    public override void OnDestroy()
    {
        // Current toggle states are written as 1 or 0 and saved in one call, so changes made on
        // this page are stored only when it is destroyed.
        Mgr<ArchiveMgr>.inst.platform.SetInt(0, "showFPS", fpsCheckbox.value ? 1 : 0);
        Mgr<ArchiveMgr>.inst.platform.SetInt(0, "server", serverCheckbox.value ? 1 : 0);
        Mgr<ArchiveMgr>.inst.platform.SetInt(0, "maxhealth", maxhealthCheckbox.value ? 1 : 0);
        Mgr<ArchiveMgr>.inst.platform.Save();
        base.OnDestroy();
    }

    public override void OnNavigation(InputNavigation navigation)
    {
        switch (navigation)
        {
            case InputNavigation.ENTER:
            {
                break;
            }

            case InputNavigation.CANCEL:
            {
                OnBack();
                break;
            }
        }
    }

    public override void OnBack()
    {
        // Pops the layer pushed in ShowScene before leaving, keeping the navigation stack
        // balanced.
        Mgr<InputMgr>.inst.PopNavigation(InputDialog.DEBUG);
        MasterUIScene.inst.GoToScene(SceneName.OPTIONS);
    }

    protected override void UpdateTimeScale()
    {
        // The slider holds time scale minus one: a time scale of 1.5 shows as 0.5, and
        // OnTimeScaleChange adds the one back.
        kTimeScaleSlider.value = Mgr<PerformanceMgr>.inst.timeScale - 1f;
        kTimeScaleText.text = Mgr<PerformanceMgr>.inst.timeScale.ToString();
    }

    public override void OnTimeScaleChange()
    {
        Mgr<PerformanceMgr>.inst.timeScale = kTimeScaleSlider.value + 1f;
        kTimeScaleText.text = Mgr<PerformanceMgr>.inst.timeScale.ToString();
    }
}
