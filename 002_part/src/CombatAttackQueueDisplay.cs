/*
 * Shows pending hero attacks as a row of tile sprites, driven by M3Model events. When an attack is
 * added, it gets a tile from a pool and is placed at the end of the row, or near the front for
 * first attacks. When an attack begins, the front tile pulses; when it ends, that tile shrinks
 * back into the pool and the remaining tiles slide left by one WIDTH. m_moving is true while slide
 * tweens run and is cleared by a delayed MoveTilesDone; JobAddAttack waits on it so new tiles are
 * placed against settled positions. m_attackStarted marks that the front tile belongs to a running
 * attack.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DordaZo;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class CombatAttackQueueDisplay : MonoBehaviour
{
	protected List<M3HeroAttack> m_attacks;
	
	/// <summary>
	/// Tiles in display order: index 0 is the next or current attack, and once tweens settle tile i
	/// sits at local x = i * WIDTH.
	/// </summary>
	protected List<Match3Tile> m_tiles;
	protected bool m_attackStarted = false;
	protected bool m_moving = false;
	/// <summary>
	/// Spacing between tiles in local units; MAX_TILES is how many tiles show their sprite before
	/// later ones are hidden.
	/// </summary>
	protected float WIDTH = 0.9f;
	protected int MAX_TILES = 8;
	/// <summary>
	/// Inactive tiles ready for reuse; GetTile takes from here and AttackQueueDone puts tiles back.
	/// </summary>
	protected Queue<Match3Tile> m_availableTiles;
	
	public Transform tilePrefab;
	
	protected M3HeroAttack m_currentAttack = null;
	
	public virtual void Start()
	{
		m_tiles = new List<Match3Tile>();
		m_availableTiles = new Queue<Match3Tile>();
		
		M3Model.instance.eventAttackAdd += OnAdd;
		M3Model.instance.eventAttack += OnAttack;
		M3Model.instance.eventHeroAttackBegin += OnHeroAttackBegin;
		M3Model.instance.eventHeroAttackEnd += OnHeroAttackEnd;
		M3Model.instance.eventCombatState += OnCombatState;
		M3Model.instance.eventHeroRevive += OnHeroRevive;
		
		m_attackStarted = false;
		m_moving = false;
		
		// Pre-fills the pool with 20 inactive tiles so adding attacks rarely instantiates.
		CreateTiles(20);
	}
	
	public virtual void OnDestroy()
	{
		M3Model.instance.eventAttackAdd -= OnAdd;
		M3Model.instance.eventAttack -= OnAttack;
		M3Model.instance.eventHeroAttackBegin -= OnHeroAttackBegin;
		M3Model.instance.eventHeroAttackEnd -= OnHeroAttackEnd;
		M3Model.instance.eventCombatState -= OnCombatState;
		M3Model.instance.eventHeroRevive -= OnHeroRevive;
	}
	
	/// <summary>
	/// Gives a world point offset 0.2 in x per queued tile, or the display origin when bFirst; e.g.
	/// 3 tiles gives x + 0.6, with z fixed at -2.
	/// </summary>
	public virtual Vector3 GetFlyPosition(bool bFirst)
	{
		Vector3 vPos = this.transform.position;
		int iTileCount = GetTileCount();
		if (bFirst)
			iTileCount = 0;
		vPos.x = vPos.x + (iTileCount*0.2f);
		vPos.z = -2;
		return vPos;
	}
	
	protected virtual void CreateTiles(int n)
	{
		int i = 0;
		while(i < n)
		{	
			// Created at the origin and parented here; JobAddAttack sets the local position when
			// the tile is taken.
			Transform tileTransform = (Transform)Instantiate(tilePrefab, new Vector3(0,0,0), Quaternion.identity);
			tileTransform.transform.parent = this.transform;
			
			Match3Tile kTile = (Match3Tile)tileTransform.GetComponent(typeof(Match3Tile));
			kTile.gameObject.SetActive(false);
			
			m_availableTiles.Enqueue(kTile);
			
			i++;
		}
	}
	
	protected virtual Match3Tile GetTile()
	{
		Match3Tile tile = null;
		
		// Pooled tiles are reactivated; a tile instantiated in the else branch is returned without
		// a SetActive call.
		if (m_availableTiles.Count > 0)
		{
			tile = m_availableTiles.Dequeue();
			tile.gameObject.SetActive(true);
		}
		else
		{
			Transform tileTransform = (Transform)Instantiate(tilePrefab, new Vector3(0,0,0), Quaternion.identity);
			tileTransform.transform.parent = this.transform;
			
			tile = (Match3Tile)tileTransform.GetComponent(typeof(Match3Tile));
		}
		
		return tile;
	}
	
	virtual protected void OnAdd(EventData kEvent)
	{
		M3AttackEvent kAttackEvent = kEvent as M3AttackEvent;
		M3HeroAttack newAtack = kAttackEvent.attack;
		
		// Hidden attacks get no tile; OnHeroAttackBegin skips them by the same flag, so the row
		// stays in step with shown attacks.
		if (newAtack.hidden) return;
		StartCoroutine(JobAddAttack(newAtack));
	}
	
	protected virtual IEnumerator JobAddAttack(M3HeroAttack kAttack)
	{
		// Waits for the attack's own delay, then polls every 0.1 s until no slide is running, so
		// positions read below are final.
		if (kAttack.delay > 0)
			yield return new WaitForSeconds(kAttack.delay);
		
		while(m_moving)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
        Match3Tile kTile = GetTile();
        
        // By default the tile goes at the end of the row, e.g. with 3 tiles at x = 3 * 0.9 = 2.7.
        Vector3 startLoc = new Vector3(m_tiles.Count*WIDTH, 0, 0);
        
        if (kAttack.firstAttack)
        {
        	// A first attack goes to the front, or to index 1 while the front tile's attack is
        	// running so that tile stays at 0; InsertTile shifts the tiles from that index right
        	// before the new one is inserted into the list.
        	int startIndex = 0;
			if (m_tiles.Count > 0 && m_attackStarted)
				startIndex = 1;
			InsertTile(startIndex);
			startLoc = new Vector3(startIndex*WIDTH, 0, 0);
			m_tiles.Insert(startIndex, kTile);
		}
		else
			m_tiles.Add(kTile);
		
		kTile.transform.localPosition = startLoc;
		kTile.InitStatic((int)kAttack.iTileType);
		Vector3 vEndScale = new Vector3(1,1,1);
		
		if (kAttack.aPowerups.Count > 1) 
		{
		}
		else if (kAttack.iMatchCount == 4)
		{
			// Matches of 4, and of 5 or more, get special particles, unless the attack has more
			// than one powerup.
			kTile.AddSpecialParticles();
		}
		else if (kAttack.iMatchCount >= 5)
		{
			kTile.AddSpecialParticles();
		}
		
		kTile.transform.localScale = vEndScale;
		// Tiles past MAX_TILES start hidden; MoveTilesOver shows them again once they slide within
		// the first MAX_TILES.
		if (m_tiles.Count > MAX_TILES)
			kTile.HideSprite();
	}
	
	virtual protected void OnHeroAttackBegin(EventData kEvent)
	{
		M3AttackEvent kAttackEvent = kEvent as M3AttackEvent;
		m_currentAttack = kAttackEvent.attack;
		// m_currentAttack is recorded even for hidden attacks, so OnHeroAttackEnd can skip the
		// matching end.
		// An attack queued while the display was hidden has no tile: it begins and ends without one.
		if (kAttackEvent.attack.hidden || m_tiles.Count == 0) return;
		Match3Tile tile = m_tiles[0];
		iTween.ScaleTo(tile.gameObject, iTween.Hash("scale", new Vector3(1.05f, 1.05f, 1.05f), "time", 0.1f, "easeType", "easeOutQuad"));
		m_attackStarted = true;
	}

	virtual protected void OnHeroAttackEnd(EventData kEvent)
	{
		// Reads as (current attack hidden) || !m_attackStarted, so m_tiles[0] is only removed
		// after a begin event actually pulsed it.
		if (m_currentAttack != null && m_currentAttack.hidden || !m_attackStarted) return;
		
		Match3Tile tile = m_tiles[0];
		m_tiles.RemoveAt(0);
		
		// The iTween oncomplete callback calls AttackQueueDone with this tile once the shrink
		// finishes, returning it to the pool.
		iTween.ScaleTo(tile.gameObject, iTween.Hash("scale", new Vector3(.01f, .01f, .01f), "time", 0.1f, "easeType", "easeInQuad", "oncomplete", "AttackQueueDone", "oncompleteparams", tile, "onCompleteTarget", this.gameObject));
		
		// Slides the remaining tiles left into the freed slot.
		MoveTilesOver();
		
		m_attackStarted = false;
        Mgr<SoundMgr>.inst.PlayFx("GemProcessing");
	}
	
	virtual protected void OnCombatState(EventData kEvent)
	{
		M3CombatStateEvent kCombatStateEvent = kEvent as M3CombatStateEvent;
		M3CombatState newState = kCombatStateEvent.m_state;
		// End only hides the display; PlayerEnd also recycles every queued tile; PlayerStart
		// changes nothing.
		if (newState == M3CombatState.End)
			this.gameObject.SetActive(false);
		else if (newState == M3CombatState.PlayerStart)
			return;
		else if (newState == M3CombatState.PlayerEnd)
		{
			this.gameObject.SetActive(false);
			ClearTiles();
		}
	}
	
	public virtual void ClearTiles()
	{
		// Returns each tile to the pool at once, without the shrink tween, then empties the row.
		for(int i = 0; i < m_tiles.Count; i++)
		{
			Match3Tile tile = (Match3Tile)m_tiles[i];
			AttackQueueDone(tile);
		}
		
		m_tiles.Clear();
	}
	
	/// <summary>
	/// Stops particles and tweens before deactivating, so a tile taken from the pool carries no
	/// leftover effect.
	/// </summary>
	virtual protected void AttackQueueDone(Match3Tile kTile)
	{
		m_availableTiles.Enqueue(kTile);
		kTile.StopSpecialParticles();
		kTile.CancelTween();
		kTile.gameObject.SetActive(false);
	}
	
	virtual protected void OnAttack(EventData kEvent)
	{
		M3AttackEvent kAttackEvent = kEvent as M3AttackEvent;
	}
	
	virtual protected void OnHeroRevive(EventData kEvent)
	{
		M3HeroEvent kHeroEvent = kEvent as M3HeroEvent;
		// On a revive with health 0 or more, the hero's sprite is refreshed and every tile is
		// redrawn, except the tile of an attack already running.
		int nHero = M3Model.instance.GetHealth(kHeroEvent.hero);
        if( nHero >= 0 )
        {
			Match3Tile.SetHeroSprite(kHeroEvent.hero, true);
			
			int startIndex = 0;
			if (m_attackStarted)
				startIndex = 1;
			
			for(int i = startIndex; i < m_tiles.Count; i++)
			{
				Match3Tile tile = (Match3Tile)m_tiles[i];
				tile.UpdateSprite();
			}
        }
	}
	
	/// <summary>
	/// Moves each tile from startIndex right by WIDTH over 0.1 s; delay stays 0, so all tiles move
	/// together and MoveTilesDone clears m_moving after 0.1 s.
	/// </summary>
	protected virtual void InsertTile(int startIndex)
	{	
		float delay = 0;
		
		for(int i = startIndex; i < m_tiles.Count; i++)
		{
			Match3Tile tile = (Match3Tile)m_tiles[i];
			Vector3 pos = tile.transform.localPosition;
			pos.x = pos.x + WIDTH;
			iTween.MoveTo(tile.gameObject, iTween.Hash("position", pos, "islocal", true, "time", 0.1f, "delay", delay, "easeType", "easeOutQuad"));
		}
		m_moving = true;
        Invoke("MoveTilesDone", delay+0.1f);
	}
	
	protected virtual void MoveTilesOver()
	{
		float delay = 0;
		float increment = 0.05f;
		// The slide is staggered: each of the first ten tiles adds increment to the delay. With 3
		// tiles the delays are 0, 0.05 and 0.1, and MoveTilesDone runs at 0.15 + 0.1 = 0.25 s.
		if (m_tiles.Count > 4)
			increment = 0.02f;
		for(int i = 0; i < m_tiles.Count; i++)
		{
			Match3Tile tile = (Match3Tile)m_tiles[i];
			Vector3 pos = tile.transform.localPosition;
			pos.x = pos.x - WIDTH;
			iTween.MoveTo(tile.gameObject, iTween.Hash("position", pos, "islocal", true, "time", 0.1f, "delay", delay, "easeType", "easeOutQuad"));
			if (i < 10)
				delay += increment;
			
			if (i < MAX_TILES)
				tile.ShowSprite();
		}
		m_moving = true;
        Invoke("MoveTilesDone", delay+0.1f);
	}
	
	protected virtual void MoveTilesDone()
	{
		m_moving = false;
	}
	
	public virtual int GetTileCount() { return m_tiles.Count; }
	
	public virtual void OnHideQueue()
	{
		this.gameObject.SetActive(false);
	}

	public virtual void OnShowQueue()
	{
		this.gameObject.SetActive(true);
		// Deactivates every child of this transform, pooled and queued tiles alike; m_tiles is
		// left as it was.
		foreach(Transform tile_loopVariable in this.transform)
		{
			tile_loopVariable.gameObject.SetActive(false);
		}
	}
}
