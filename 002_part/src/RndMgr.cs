/*
 * Seeded pseudo-random generator. OnAwake draws a seed from OlMathUtils, and OnSyncRandomSeed or
 * the seed setter can replace it. Every public draw advances the same seed through Random, so two
 * instances with the same seed and the same call order return the same sequence.
 */
using UnityEngine;
using Boo.Lang.Runtime;
using CyvoRa;

[System.Serializable]
public class RndMgr : Mgr< RndMgr >
{
	protected uint								m_nSeed;

	// ----------------------------------------------------------------------
	public RndMgr()
	{
	}

	// ----------------------------------------------------------------------
	[System.NonSerialized]
	public static string						CMDMGR_TARGET_RNDMGR	= "RndMgr";

	// ----------------------------------------------------------------------
	public override void		OnAwake()
	{
		base.OnAwake();

		m_nSeed					= (uint)OlMathUtils.RandomInt( int.MaxValue );
	}

	// ----------------------------------------------------------------------
	public virtual void	SyncRandomSeed()
	{
	}

	// ----------------------------------------------------------------------
	public virtual void	OnSyncRandomSeed( System.Collections.Hashtable kData )
	{
		// Expects kData to hold the key seed with a value UnboxUInt32 can convert.
		m_nSeed					= RuntimeServices.UnboxUInt32( kData["seed"] );
	}

	// ----------------------------------------------------------------------
	public virtual uint		seed
	{
		get { return m_nSeed; }
		set { m_nSeed = value; }
	}

	// ----------------------------------------------------------------------
	protected virtual float	Random()
	{
		// Multiplies by 16807 in 64-bit arithmetic and reduces modulo 2147483647. Example: seed 1
		// becomes 16807, giving about 0.0000078. A seed of 0 stays 0, so every draw then returns
		// 0.
		m_nSeed					= (uint)(((int)m_nSeed * 16807L) % 2147483647);
		float					fValue				= (int)m_nSeed / 2147483647.0f;

		return fValue;
	}

	// ----------------------------------------------------------------------
	public virtual int 		RandomInt( int nTotal )
	{
		// Example: a draw of 0.42 with nTotal 10 floors 4.2 to 4.
		return (int)Mathf.Floor( Random() * nTotal );
	}

	// ----------------------------------------------------------------------
	public virtual int			RandomRangeInt( int nMin, int nMax )
	{
		// The +1 makes nMax reachable: for 1 and 6 the span is 6, so a draw of 0.42 gives
		// floor(2.52) + 1 = 3.
		return (int)(Mathf.Floor( Random() * (nMax - nMin + 1) ) + nMin);
	}

	// ----------------------------------------------------------------------
	public virtual float			RandomFloat( float nTotal )
	{
		return Random() * nTotal;
	}

	// ----------------------------------------------------------------------
	public virtual float			RandomFloat()
	{
		return RandomFloat( 1.0f );
	}

	// ----------------------------------------------------------------------
	public virtual float			RandomRangeFloat( float nMin, float nMax )
	{
		// The span is max minus min, so for 0 and 1 the results span [0, 1).
		return Random() * (nMax - nMin) + nMin;
	}
}
