/*
 * Plays a looping idle fight. Three enemies slide left toward goodGuyObj every frame. An enemy
 * within 2.5 units of the hero switches to idle. Within 1 unit, the hero attacks and the enemy is
 * moved back to 8 units right of the hero, running again. Start must build the enemy list before
 * Update runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CombatBarAnims : MonoBehaviour
{
	public Transform enemy0;
	public Transform enemy1;
	public Transform enemy2;
	public Transform explode;
	public Transform goodGuyObj;
	
	private List<Transform> aEnemies;
	private float iMoveSpeed;

	public CombatBarAnims()
	{
		// Distance per frame, not scaled by frame time, so the slide speed follows the frame rate.
		iMoveSpeed = .01f;
	}
		
	public virtual void Start ()
	{
		aEnemies = new List<Transform>();
		
		aEnemies.Add(enemy0);
		aEnemies.Add(enemy1);
		aEnemies.Add(enemy2);	
	
		// Plays once so the clip ends; resetAnim, invoked after the clip's length, returns the
		// hero to idle.
		goodGuyObj.animation["SwordFight_attack"].wrapMode = WrapMode.Once;
		
		enemy0.animation.Play("run");
		enemy1.animation.Play("run");
		enemy2.animation.Play("run");
		
		enemy0.animation.wrapMode = WrapMode.Loop;
		enemy1.animation.wrapMode = WrapMode.Loop;
		enemy2.animation.wrapMode = WrapMode.Loop;
					
	}
	
	public virtual void ResetDude( Transform enemy ) 
	{
		// The respawn point is relative to the hero's current x, so it stays correct if the hero
		// moves.
		float iX = goodGuyObj.position.x + 8;
		Vector3 v = enemy.position;
		v.x = iX;
		enemy.position = v;
		
		enemy.animation.Play("run");
		enemy.animation.wrapMode = WrapMode.Loop;
	}
	
	public virtual void resetAnim()
	{
		goodGuyObj.animation.Play("SwordFight_idle");
	}
	
	public virtual void Update ()
	{
		for ( int i = 0; i < aEnemies.Count; i ++ )
		{
				float iX = aEnemies[i].transform.position.x - iMoveSpeed;
				Vector3 vPos = aEnemies[i].transform.position;
				vPos.x = iX;
				aEnemies[i].transform.position = vPos;
			
			// Example: with the hero at x=0, an enemy at x=2.4 shows idle each frame while it
			// keeps moving; at x=0.99 the attack fires and the enemy jumps to x=8.
			if (iX < goodGuyObj.transform.position.x + 2.5f)
			{
				if (iX < goodGuyObj.transform.position.x + 1)
				{
					goodGuyObj.animation.Play("SwordFight_attack");
					Invoke("resetAnim",goodGuyObj.animation["SwordFight_attack"].length);	
					ResetDude(aEnemies[i]);			
				}
				else
				{							
					aEnemies[i].animation.Play("SwordFight_idle");
				}
			}
		}
	}
}
