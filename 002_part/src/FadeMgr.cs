/*
 * Moves a fade level linearly toward a target over a fixed duration: setting fade records the
 * start time and the starting level, and each OnUpdate advances current in proportion to elapsed
 * time until time has passed, then snaps to the target.
 */
using UnityEngine;
using System;

[Serializable]
public class FadeMgr : Mgr<FadeMgr> {

    public float time = 0.5f;
    protected float m_current = 0f;
    protected float m_fade = 0f;
    protected float m_fadeBase = 0f;
    protected float m_timeBase = 0f;

    public FadeMgr() : base(){
        BootMgr.inst.RegisterUpdate(this);
    }

    public override void OnAwake() {
        base.OnAwake();
    }

    public override void OnUpdate() {
        base.OnUpdate();
        if (m_current != m_fade) {
            var elapsed = Time.time - m_timeBase;
            if (elapsed >= time){
                m_current = m_fade;
            }
            else{
                // Example: fading from 0 to 1 with time 0.5, after 0.25 seconds current is 0.5.
                m_current = m_fadeBase + (m_fade - m_fadeBase) * (elapsed / time);
            };
        };
    }

    public virtual float current{
        get{
            return this.m_current;
        }
        // Jumps at once and cancels any fade in progress, since current and target become equal.
        set{
            m_current = value;
            this.m_fade = value;
        }
    }

    public virtual float fade{
        get{
            return this.m_fade;
        }
        set{
            if (value != m_fade) {
                m_timeBase = Time.time;
                m_fadeBase = m_current;
                m_fade = value;
            };
        }
    }

}
