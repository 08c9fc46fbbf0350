/*
 * Holds a keyed list of block names parsed from one semicolon-separated string, with each entry
 * trimmed.
 */
using System;
using UnityEngine;

[Serializable]
public class M3SequenceData
{
	public	string		sId;
	public	string[]	blocks;

	//-------------------------------------------------
	public M3SequenceData(string key)
	{
		sId = key;
		blocks = null;
	}

	//-------------------------------------------------
	public virtual void Parse(string data)
	{
		blocks = data.Split(";"[0]);
		
		for (int block = 0; block < blocks.Length; block++)
			blocks[block] = blocks[block].Trim();
	}
}
