/*
 * A plain record that pairs a RewardType with a count and an item string.
 */
using System;
using UnityEngine;

[Serializable]
public class M3Reward
{
	public	RewardType	type;
	public	int			count;
	public	string		item;
	
	public M3Reward(RewardType _type, int _count, string _item)
	{
		type	= _type;
		count 	= _count;
		item	= _item;
	}
}
