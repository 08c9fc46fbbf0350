/*
 * Manager holding one simulation flag, false until the simulation property sets it; nothing here
 * reads or acts on it.
 */
using UnityEngine;

[System.Serializable]
public class SimMgr : Mgr< SimMgr >
{
	protected bool		m_bSimulation;

	// ----------------------------------------------------------------------
	public SimMgr()
	{
	}

	// ----------------------------------------------------------------------
	public virtual bool		simulation
	{
		get { return m_bSimulation; }
		set { m_bSimulation = value; }
	}
}
