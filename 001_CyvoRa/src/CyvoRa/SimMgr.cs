/*
 * A manager singleton holding one simulation flag, read and written through the simulation
 * property, with no other behaviour.
 */
using UnityEngine;
using DordaZo;

namespace CyvoRa
{
  [System.Serializable]
  public class SimMgr : Mgr<SimMgr>
  {
    /////////////////////////////////
    // Protected Members
    /////////////////////////////////
    protected bool m_bSimulation;

    /////////////////////////////////
    // Public Functions
    /////////////////////////////////
    public SimMgr() { }
    public bool simulation { get { return m_bSimulation; } set { m_bSimulation = value; } }
  }
}
