/*
 * Event payload holding the striking hero, its powerup list, chain data and strike id, stored by
 * reference as passed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DordaZo;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class HeroStrikeEvent : EventData
{
	public List<M3PowerupData> powerup_list;
	public M3ChainData chain;
	public int strikeid;
	public HeroIndex hero;
	
	public HeroStrikeEvent(HeroIndex iHero, List<M3PowerupData> kPowerupList, M3ChainData kChain, int nStrikeId)
	{
		hero = iHero;
		powerup_list = kPowerupList;
		chain = kChain;
		strikeid = nStrikeId;
	}
}
