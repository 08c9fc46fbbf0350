/*
 * Keeps a fade level that moves linearly toward a target over time seconds, advanced in OnUpdate
 * through BootMgr's update list. Setting fade starts a timed transition from the current level,
 * while setting current jumps there at once.
 */
using UnityEngine;

namespace CyvoRa
{
  public class FadeMgr : Mgr<FadeMgr>
  {
    /////////////////////////////////
    // Public Members
    /////////////////////////////////
    public float time = 0.5f;

    /////////////////////////////////
    // Protected Members
    /////////////////////////////////
    protected float m_current;
    protected float m_fade;
    protected float m_fadeBase;
    protected float m_timeBase;

    /////////////////////////////////
    // Public Functions
    /////////////////////////////////
    public FadeMgr() 
    {
      // The manager registers for updates in its constructor, so BootMgr.inst must already exist.
      BootMgr.inst.RegisterUpdate(this);
    }

    public override void OnAwake() 
    {
      base.OnAwake();
    }

    public override void OnUpdate()
    {
      base.OnUpdate();

      if (m_current != m_fade)
      {
        float nDelta = Time.time - m_timeBase;

        if (nDelta >= time)
        {
          m_current = m_fade;
        }
        else
        {
          // Example: base 0, target 1, time 0.5, and 0.25 s elapsed gives 0 + 1 × 0.5 = 0.5.
          m_current = m_fadeBase + (m_fade - m_fadeBase) * (nDelta / time);
        }
      }
    }

    /// <summary>
    /// Setting current also sets the target, so no transition runs afterwards.
    /// </summary>
    public float current { get { return m_current; } set { m_current = value; m_fade = value; } }
    public float fade
    {
      get 
      { 
        return m_fade; 
      }

      set
      {
        if (m_fade != value)
        {
          m_timeBase = Time.time;
          // Retargeting mid-fade starts from the level reached so far, so the overlay never jumps.
          m_fadeBase = m_current;
          m_fade = value;
        }
      }
    }
  }
}
