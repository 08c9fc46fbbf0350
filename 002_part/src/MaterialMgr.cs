/*
 * Hands out render queue values per material and shader, and swaps shaders by device performance.
 * OnAwake builds the counters and caches, then calls ResetRendererQueue, which must run before
 * GetUniqueRendererQueue because it seeds each band counter at its band start.
 * GetUniqueRendererQueue caches one queue per material name and shader instance, so repeat calls
 * return the same value while each new pair takes the next number in its band. A non-additive
 * level load clears that cache and the counters. RegisterPerformanceShaders fills a name-keyed
 * table that GetPerformanceShader reads.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MaterialMgr : Mgr< MaterialMgr >
{
	[System.Serializable]
	public enum RendererQueue
	{
		background,
		geometry,
		alphatest,
		transparent,
		overlay,
		total
	};

	/// <summary>
	/// One counter per RendererQueue band, indexed by the enum; each holds the last queue value
	/// handed out in that band.
	/// </summary>
	protected int[]												bucketArray;
	/// <summary>
	/// Material name, then shader instance ID, to the queue value assigned to that pair.
	/// </summary>
	protected Dictionary<string,Dictionary<int, int>>			materialDict;
	protected Dictionary<string,PerformanceShaders>				performanceShadersDict;

	// ----------------------------------------------------------------------
	public MaterialMgr()
	{
	}

	// ----------------------------------------------------------------------
	public override void		OnAwake()
	{
		base.OnAwake();

		bucketArray					= new int[ (int)RendererQueue.total ];
		materialDict				= new Dictionary<string,Dictionary<int,int>>();
		performanceShadersDict		= new Dictionary<string,PerformanceShaders>();

		ResetRendererQueue();
	}

	// ----------------------------------------------------------------------
	public override void		OnPreLoadLevel( bool bAdditive )
	{
		// Additive loads keep the earlier assignments and counters, so pairs seen before the load
		// get the same values afterwards.
		if ( false == bAdditive )
			ResetRendererQueue();
	}

	// ----------------------------------------------------------------------
	public virtual int			GetUniqueRendererQueue( Material kMaterial, Shader kShader )
	{
		int	nRendererQueue	= kShader.renderQueue;

		// get material dic
		string				strMaterialName		= kMaterial.ToString();

		if ( false == materialDict.ContainsKey(strMaterialName) )
			materialDict.Add(strMaterialName, new Dictionary<int, int>() );

		// get queue
		int					nShaderId			= kShader.GetInstanceID();
		Dictionary<int,int>	kShaderDict			= materialDict[strMaterialName];

		if ( kShaderDict.ContainsKey(nShaderId) )
			nRendererQueue	= kShaderDict[nShaderId];
		else
		{
			// Example after a reset: a shader queue of 3000 takes ++bucketArray[3], giving 3001,
			// and the next new pair in that band gets 3002. A queue below 1000 matches no band and
			// keeps the shader's own value, which is still cached.
			if ( nRendererQueue >= 1000 && nRendererQueue < 2000 )
				nRendererQueue		= ++bucketArray[0];
			else
			if ( nRendererQueue >= 2000 && nRendererQueue < 2450 )
				nRendererQueue		= ++bucketArray[1];
			else
			if ( nRendererQueue >= 2450 && nRendererQueue < 3000 )
				nRendererQueue		= ++bucketArray[2];
			else
			if ( nRendererQueue >= 3000 && nRendererQueue < 4000 )
				nRendererQueue		= ++bucketArray[3];
			else
			if ( nRendererQueue >= 4000 )
				nRendererQueue		= ++bucketArray[4];

			kShaderDict.Add(nShaderId, nRendererQueue);
		}

		return nRendererQueue;
	}

	// ----------------------------------------------------------------------
	public virtual void		ResetRendererQueue()
	{
		materialDict.Clear();
		bucketArray[(int)RendererQueue.background]		= 1000;
		bucketArray[(int)RendererQueue.geometry]		= 2000;
		bucketArray[(int)RendererQueue.alphatest]		= 2450;
		bucketArray[(int)RendererQueue.transparent]		= 3000;
		bucketArray[(int)RendererQueue.overlay]			= 4000;
	}

	// ----------------------------------------------------------------------
	protected virtual void		RegisterPerformanceShaders( string strLow, string strNormal, string strHigh )
	{
		PerformanceShaders	kShaders		= new PerformanceShaders();

		kShaders.low		= Shader.Find( strLow );
		kShaders.normal		= Shader.Find( strNormal );
		kShaders.high		= Shader.Find( strHigh );

		// All three names map to the same entry; a name already registered keeps its earlier
		// entry.
		if ( false == performanceShadersDict.ContainsKey(strLow) )
			performanceShadersDict[strLow]		= kShaders;

		if ( false == performanceShadersDict.ContainsKey(strNormal) )
			performanceShadersDict[strNormal]	= kShaders;

		if ( false == performanceShadersDict.ContainsKey(strHigh) )
			performanceShadersDict[strHigh]		= kShaders;
	}

	// ----------------------------------------------------------------------
	public virtual Shader		GetPerformanceShader( Shader kShader )
	{
		Shader			kPerformanceShader		= kShader;

		// Lookup is by shader name. An unregistered shader, or a performance level outside the
		// three cases, returns the input shader; a name Shader.Find could not resolve was stored
		// as null and is returned as null.
		if ( performanceShadersDict.ContainsKey(kShader.name) )
		{
			PerformanceShaders	kShaders			= performanceShadersDict[kShader.name];

			switch( PerformanceHandler.devicePerformance )
			{
				case DevicePerformance.Low:		kPerformanceShader	= kShaders.low; break;
				case DevicePerformance.Medium:	kPerformanceShader	= kShaders.normal; break;
				case DevicePerformance.High:	kPerformanceShader	= kShaders.high; break;
			}
		}

		return kPerformanceShader;
	}

	// ----------------------------------------------------------------------
	[System.Serializable]
	public class PerformanceShaders
	{
		public Shader								low;
		public Shader								normal;
		public Shader								high;
	};
}
