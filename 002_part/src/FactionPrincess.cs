/*
 * A hero variant with a fixed health and max health of 999, so health checks such as Celebration's
 * and VillagerRevive's always pass. It starts in the inactive health state, toggles its shadow on
 * activation, and turns to y 220 rather than 40 when celebrating.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class FactionPrincess : FactionHero
{
    public FactionPrincess()
    {
    }

    protected override void Start()
    {
        base.Start();
        healthstate.state = VillagerHealthState.HealthState.inactive;
    }

    public override float GetHealth()
    {
        return 999;
    }

    public override float GetHealthMax()
    {
        return 999;
    }

    protected override void OnActivate(bool bActivate)
    {
        shadow.Activate(bActivate);
        base.OnActivate(bActivate);
    }

    public override void Celebration()
    {
        if (GetHealth() > 0 && this.gameObject.activeInHierarchy)
        {
            iTween.RotateTo(gameObject, iTween.Hash("y", 220f, "time", 0.3f, "easeType", "linear") );
            animationhandler.Randomize(animationhandler.PlayLayer(5, mortal.animlistCelebration));
        }
    }
}
