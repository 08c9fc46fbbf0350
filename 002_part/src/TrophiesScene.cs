/*
 * Builds the achievements screen. ShowTrophies copies every trophy from the model's trophy list,
 * sorts the copies with TrophySort, adds one prefab row per trophy under the grid and writes the
 * points label. Start builds the list once and routes the trophy manager's unlock and progress
 * events to OnNewTrophy, which only sets m_dirty. The rebuild waits until RestartScene sees that
 * flag, clears the grid and calls ShowTrophies again.
 */
using System;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;


[Serializable]
public class TrophiesScene : RBWindow
{
    public UIScrollView draggablePanel;

    public UIGrid trophyGrid;

    public Transform trophyPrefab;

    public UIPanel kScrollPanel;

    public UILabel txtPoints;

    /// <summary>
    /// Set by trophy events while the scene exists; RestartScene rebuilds the grid only when it is
    /// true.
    /// </summary>
    protected bool m_dirty;

    public TrophiesScene()
    {
        m_sPageName = SceneName.ACHIEVEMENTS;
    }

    public override void Start()
    {
        base.Start();
        m_dirty = false;
        ShowTrophies();
        M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "SceneTrophies");
        // Both events share one handler because any change only calls for a rebuild, and OnDestroy
        // removes the same two subscriptions.
        Mgr<TrophyMgr>.inst.eventTrophyUnlocked += OnNewTrophy;
        Mgr<TrophyMgr>.inst.eventTrophyProgress += OnNewTrophy;
    }

    protected override void RestartScene()
    {
        M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "SceneTrophies");
        if (m_dirty)
        {
            // Each pass destroys child 0, so the loop ends only if that removes the child from the
            // grid's transform and lowers childCount.
            while (((Component)trophyGrid).transform.childCount > 0)
                NGUITools.Destroy((UnityEngine.Object)((Component)((Component)trophyGrid).transform.GetChild(0)).gameObject);
            ShowTrophies();
        }
    }

    public override void OnDestroy()
    {
        Mgr<TrophyMgr>.inst.eventTrophyUnlocked -= OnNewTrophy;
        Mgr<TrophyMgr>.inst.eventTrophyProgress -= OnNewTrophy;
    }

    public override void OnNewTrophy(EventData kEvent)
    {
        m_dirty = true;
    }

    public override void OnNavigation(InputNavigation navigation)
    {
        var inputNavigation = navigation;
        // ENTER is consumed with no action, CANCEL opens the options sub-navigation, and other
        // inputs are ignored.
        if (inputNavigation == InputNavigation.ENTER)
        {
            return;
        }
        else if (inputNavigation == InputNavigation.CANCEL)
        {
            MasterUIScene.inst.SubnavSelected(SceneName.OPTIONS);
        }
    }

    protected override void ShowTrophies()
    {
        List<M3TrophyData> _sortList = new List<M3TrophyData>();
        M3TrophyData trophyData = null;
        // totalPoints adds the points of unlocked trophies and totalTrophies adds the points of
        // all trophies, so the label reads earned over possible points, e.g. 30/100.
        var totalPoints = 0;
        var totalTrophies = 0;
        var unlockedTrophies = 0;
        foreach (var item in M3Model.instance.m_kTrophyList.Values)
        {
            trophyData = (M3TrophyData)item;
            _sortList.Add(trophyData);
            if (trophyData.IsUnlocked())
            {
                unlockedTrophies++;
                totalPoints += trophyData.GetPoints();
            }
            totalTrophies += trophyData.GetPoints();
        }

        _sortList.Sort((a, b) => TrophySort(a, b));
        var sortCount = _sortList.Count;
        for (var i = 0; i < sortCount; i++)
        {
            trophyData = _sortList[i];
            var child = NGUITools.AddChild(((Component)trophyGrid).gameObject, ((Component)trophyPrefab).gameObject);
            var component = child.GetComponent<TrophyDisplay>();
            component.Set(trophyData);
        }

        txtPoints.text = totalPoints + "/" + totalTrophies;
        // Layout is refreshed once, after all rows exist.
        trophyGrid.Reposition();
        draggablePanel.ResetPosition();
        kScrollPanel.Refresh();
        return;
    }

    /// <summary>
    /// Locked trophies sort before unlocked ones, and two unlocked trophies sort by ascending
    /// iPoints. Unlocked ties and locked pairs fall through to fProgress, higher first, so locked a
    /// at 0.8 against b at 0.3 gives -1.
    /// </summary>
    protected override int TrophySort(M3TrophyData a, M3TrophyData b)
    {
        int result;
        if (a.bUnlocked && !b.bUnlocked)
        {
            result = 1;
        }
        else if (!a.bUnlocked && b.bUnlocked)
        {
            result = -1;
        }
        else
        {
            if (a.bUnlocked)
            {
                if (a.iPoints < b.iPoints)
                {
                    result = -1;
                    return result;
                }

                if (a.iPoints > b.iPoints)
                {
                    result = 1;
                    return result;
                }
            }

            result = a.fProgress <= b.fProgress ? a.fProgress >= b.fProgress ? 0 : 1 : -1;
        }

        return result;
    }
}
