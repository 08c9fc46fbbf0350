/*
 * Describes one queued attack that gathers one or more powerups along with the tile type, match
 * length and chain of the latest addition, plus flags that later code reads to schedule or show
 * it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class M3HeroAttack
{
    public List<M3PowerupData>  aPowerups;
    public M3ChainData      kChain;
    public TileType         iTileType;
    public int              iMatchCount;
    public int              m_bonusCount;
    public int              m_bonusMultiplier;
    public bool             bAttack;
    public bool             firstAttack;
    public bool             lastAttack;
    public bool             immediateAttack;
    public bool             hidden;
    public int              id;
    public float            delay;
    [NonSerialized]
    public static int       s_nextId = 0;
    public bool             completed;

    public M3HeroAttack()
    {
        // Ids come from a static counter shared by all instances, so each new attack takes the
        // next number.
        id              = s_nextId++;
        kChain          = null;
        delay           = 0;
        bAttack         = false;
        lastAttack      = false;
        immediateAttack = false;
        firstAttack     = false;
        hidden          = false;
        
        aPowerups       = new List<M3PowerupData>();
        iTileType       = TileType.TILE_EMPTY;
        iMatchCount     = 0;
        completed       = false;

        m_bonusCount    = 0;
        m_bonusMultiplier = 1;
    }

    /// <summary>
    /// Tile type, match count and chain are overwritten on each call, but the powerup list grows
    /// and each flag is only ever switched on, so one flagged powerup marks the whole attack.
    /// </summary>
    public virtual void AddAttack( M3PowerupData p, TileType t, int length, M3ChainData c )
    {
        kChain = c;
        iTileType   = t;
        iMatchCount = length;
        aPowerups.Add( p );
        
        if ( p.lastAttack )
            lastAttack = true;
        if ( p.immediateAttack )
            immediateAttack = true;
        if ( p.firstAttack )
            firstAttack = true;
        if ( p.hidden)
            hidden = true;
        if ( p.bAttack )
            bAttack = true;
    }
}
