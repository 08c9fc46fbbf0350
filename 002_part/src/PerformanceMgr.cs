/*
 * Sets frame rate and loading priority on awake and keeps a stack of time scales whose top is
 * mirrored into Time.timeScale. The constructor pushes a base entry, so the stack starts
 * non-empty. timeScale reads and writes the top entry, and ResetTimeScale drops every entry above
 * the base.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PerformanceMgr : Mgr< PerformanceMgr >
{
	protected List<float>				timeScaleList;

	// ----------------------------------------------------------------------
	public PerformanceMgr()
	{
		timeScaleList			= new List<float>();
		// Base entry; ResetTimeScale keeps it, so after a reset Time.timeScale returns to 1.2
		// unless the timeScale setter changed it while it was the top.
		PushTimeScale( 1.2f );
	}

	// ----------------------------------------------------------------------
	public override void		OnAwake()
	{
		base.OnAwake();

		UpdatePerformance();
	}

	// ----------------------------------------------------------------------
	public override void		OnDestroy()
	{
		base.OnDestroy();
	}

	// ----------------------------------------------------------------------
	protected virtual void		UpdatePerformance()
	{
		UpdateResolution();

		Application.targetFrameRate				= 60;
		Application.backgroundLoadingPriority	= ThreadPriority.High;
	}

	// ----------------------------------------------------------------------
	public virtual void		UpdateResolution()
	{
	}

	// ----------------------------------------------------------------------
	public virtual float			timeScale
	{
		// Reads the top entry; an empty list makes this index -1.
		get { return timeScaleList[ timeScaleList.Count - 1 ]; }
		set
		{
			timeScaleList[ timeScaleList.Count - 1 ]		= value;
			Time.timeScale									= value;
		}
	}

	// ----------------------------------------------------------------------
	public virtual void		PushTimeScale( float scale )
	{
		timeScaleList.Add( scale );

		Time.timeScale			= scale;
	}

	// ----------------------------------------------------------------------
	public virtual void		PopTimeScale()
	{
		DebugInternal.Audit( timeScaleList.Count > 0, "Verify pop timescale" );

		// Example: stack [1.2, 0.5, 0] pops to [1.2, 0.5] and Time.timeScale becomes 0.5.
		timeScaleList.RemoveAt( timeScaleList.Count - 1 );
		Time.timeScale			= timeScale;
	}

	// ----------------------------------------------------------------------
	public virtual void		ResetTimeScale()
	{
		if ( timeScaleList.Count > 1 )
		{
			// Example: [1.2, 0.5, 0] becomes [1.2]; with one entry or fewer nothing changes,
			// Time.timeScale included.
			timeScaleList.RemoveRange( 1, timeScaleList.Count - 1 );
			Time.timeScale			= timeScaleList[ 0 ];
		}
	}
}
