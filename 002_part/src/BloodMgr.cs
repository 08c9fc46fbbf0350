/*
 * Projects blood decals onto terrain or meshes found by a short raycast, then fades and removes
 * them over time. Emit raycasts, builds a projector and pushes a coroutine job that spreads mesh
 * adding, cutting, vertex offsetting and mesh rebuilding over several frames before recording the
 * projector in a pool with its fade start time. Each late update, UpdateColors rewrites the vertex
 * colours of the first decals renderer to fade projectors whose wait has passed, and queues
 * expired ones for ProcessRemoveProjectorList. InitDecal must create the decals objects before any
 * of this runs, so Emit and Clear call it first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Edelweiss.DecalSystem;

public class BloodMgr : Mgr< BloodMgr >
{
	public GameObject decalsPrefab;
	public float decalProjectorOffset = 0.5f;
	public Vector3 decalScale = new Vector3(2,2,2);
	public float cullingAngle = 90;
	public float meshOffset = 0.02f;
	
	protected DS_Decals m_Decals;
	protected Matrix4x4 m_WorldToDecalsMatrix;
	protected DecalsMesh m_DecalsMesh;
	protected DecalsMeshCutter m_DecalsMeshCutter;
	protected List <DecalsMeshRenderer> m_DecalsMeshRendererList;
	/// <summary>
	/// BLOOD_WAIT and BLOOD_FADE are in seconds: a decal stays opaque for 15 s after its job
	/// finishes, then fades over 3 s, then is removed.
	/// </summary>
	[System.NonSerialized]
	protected static float BLOOD_WAIT = 15;
	[System.NonSerialized]
	protected static float BLOOD_FADE = 3;
	/// <summary>
	/// UV rectangle used by the next projector; advanced after each finished job and wrapped to 0
	/// at the end of m_Decals.uvRectangles.
	/// </summary>
	protected int m_UVRectangleIndex = 0;
	
	/// <summary>
	/// Holds only projectors whose job has finished; Emit keeps it near 25 by removing the
	/// earliest-expiring entry before adding.
	/// </summary>
	protected OlPoolDataList< DecalProjectorAge > m_kProjectorPoolList = new OlPoolDataList< DecalProjectorAge >();
	/// <summary>
	/// Removals are collected here and applied in one pass so the decals meshes are rebuilt once
	/// per batch.
	/// </summary>
	protected List< DecalProjectorAge > m_kRemoveProjectorList = new List<DecalProjectorAge>();

	[System.Serializable]
	public class DecalProjectorAge
	{
		public DecalProjector projector;
		/// <summary>
		/// Despite the name, this holds the Time.time at which fading starts.
		/// </summary>
		public float age;
	}
	
	public BloodMgr()
	{
		m_kProjectorPoolList.quantity = 10;
	}
	
	public override void OnAwake()
	{
		base.OnAwake();
		
		BootMgr.inst.RegisterLateUpdate( this );
	}
	
	public override void OnLateUpdate()
	{
		// The renderer list can only be found once InitDecal has created m_Decals, so it is
		// fetched lazily and retried every frame while null.
		if( m_DecalsMeshRendererList == null )
		{
			m_DecalsMeshRendererList = GetDecalsMeshRenererList();
		}
		else if( m_DecalsMeshRendererList.Count > 0 )
		{
			UpdateColors( m_DecalsMeshRendererList[ 0 ] );
		}
	}
	
	/// <summary>
	/// Creates the decals object once; decalsPrefab is looked up by name only when not set.
	/// </summary>
	protected virtual void InitDecal()
	{
		if( m_Decals == null )
		{	
			if( decalsPrefab == null )
			{
				decalsPrefab = BootMgr.inst.FindPrefab( "BloodDecals" );
			}
			
			if( decalsPrefab != null )
			{
				m_Decals = ((GameObject) Object.Instantiate( decalsPrefab )).GetComponentInChildren< DS_Decals >();
				
				// Keeps the decals object across scene loads; its world-to-local matrix is
				// captured once below, so later moves of that object are not reflected.
				Object.DontDestroyOnLoad( m_Decals );
				
				m_DecalsMesh = new DecalsMesh( m_Decals );
				m_DecalsMeshCutter = new DecalsMeshCutter();
				m_WorldToDecalsMatrix = m_Decals.CachedTransform.worldToLocalMatrix;
			}
		}
	}

	public virtual void Clear()
	{
		InitDecal();
		
		if( decalsPrefab != null )
		{
			// Queues every pooled projector so ProcessRemoveProjectorList removes them all and
			// rebuilds the meshes once.
			m_kRemoveProjectorList.AddRange( m_kProjectorPoolList );
			ProcessRemoveProjectorList();
		}
	}
	
	public virtual void Emit( Vector3 position, Vector3 direction, Vector3 normal)
	{
		InitDecal();

		if( decalsPrefab != null )
		{
			Ray ray = new Ray(position, direction );
			RaycastHit raycastHit = new RaycastHit();
			
			// Surfaces more than 10 units from position along direction get no decal.
			if( Physics.Raycast( ray, out raycastHit, 10 ) )
			{
				// Makes room before adding; the meshes are rebuilt only if the oldest entry was
				// actually released.
				if( m_kProjectorPoolList.Count >= 25 )
				{
					DecalProjectorAge kAge = FindOldestProjector();
					
					if( RemoveDecalProjector( kAge ) == true )
					{
						m_Decals.UpdateDecalsMeshes( m_DecalsMesh );
					}
				}
				
				// Hits on objects with a rigidbody get no decal.
				if( raycastHit.rigidbody == null )
				{
					// Backs the projector off the hit point against the ray, e.g. offset 0.5 with
					// a downward ray puts it 0.5 above the point.
					Vector3 vProjectorPosition = raycastHit.point - decalProjectorOffset * ray.direction.normalized;

					Vector3 vForward = normal;
					Vector3 vUpwards = -direction;
					
					// Faces the projector along the supplied normal with the reversed ray as up;
					// the random spin about local Y varies how repeated splats look.
					Quaternion vProjectorRotation = Quaternion.LookRotation( vForward, vUpwards );

					Quaternion vRandomYRotation = Quaternion.Euler( 0, Random.Range( 0.0f, 360.0f ), 0 );

					vProjectorRotation *= vRandomYRotation;
					
					{
						TerrainCollider terrainCollider = raycastHit.collider as TerrainCollider;
						
						if( terrainCollider != null )
						{
							// For terrain the projector and terrain geometry are added at once and
							// only cutting and rebuilding are deferred to a job.
							DecalProjector kDecalProjector = new DecalProjector( vProjectorPosition, vProjectorRotation, decalScale, cullingAngle, meshOffset, m_UVRectangleIndex, m_UVRectangleIndex );
							
							m_DecalsMesh.AddProjector( kDecalProjector );
							
							Terrain terrain = terrainCollider.GetComponent< Terrain >();
							
							Matrix4x4 worldToMeshMatrix = Matrix4x4.TRS( terrain.transform.position, Quaternion.identity, Vector3.one ) * m_WorldToDecalsMatrix;
							
							m_DecalsMesh.Add( terrain, worldToMeshMatrix );

							BootMgr.inst.PushJob( JobDecalProjector( kDecalProjector ) );
						}
						else
						{
							MeshCollider meshCollider = raycastHit.collider.GetComponent< MeshCollider >();
							MeshFilter meshFilter = raycastHit.collider.GetComponent< MeshFilter >();
							
							if( meshCollider != null || meshFilter != null )
							{
								Mesh mesh = null;
								
								// When both exist, the MeshCollider's mesh is used rather than the
								// MeshFilter's.
								if( meshCollider != null )
								{
									mesh = meshCollider.sharedMesh;
								}
							    else
								if( meshFilter != null )
								{
									mesh = meshFilter.sharedMesh;
								}
							
								if( mesh != null )
								{
									// For other meshes, projector creation and mesh adding also
									// run inside the job.
									BootMgr.inst.PushJob( JobMeshDecalProjector( mesh, vProjectorPosition, vProjectorRotation, raycastHit ) );
								}
							}
						}
					}
				}
			}
		}
	}

	protected virtual IEnumerator JobMeshDecalProjector( Mesh kMesh, Vector3 kProjectorPosition, Quaternion kProjectorRotation, RaycastHit kRaycastHit )
	{
		yield return null;

		DecalProjector kDecalProjector = new DecalProjector( kProjectorPosition, kProjectorRotation, decalScale, cullingAngle, meshOffset, m_UVRectangleIndex, m_UVRectangleIndex );

		m_DecalsMesh.AddProjector( kDecalProjector );
		
		yield return null;
		
		// The mesh is placed using the transform of the hit collider's renderer.
		Matrix4x4 kWorldToMeshMatrix = kRaycastHit.collider.renderer.transform.worldToLocalMatrix;
		Matrix4x4 kMeshToWorldMatrix = kRaycastHit.collider.renderer.transform.localToWorldMatrix;

		m_DecalsMesh.Add( kMesh, kWorldToMeshMatrix, kMeshToWorldMatrix );
		
		// Waits for the cutting job, so this job ends only after the projector is recorded.
		yield return BootMgr.inst.StartCoroutine( JobDecalProjector( kDecalProjector ) );
	}
	
	protected virtual IEnumerator JobDecalProjector( DecalProjector kDecalProjector )
	{
		// Cutting, vertex offsetting and mesh rebuilding each run a frame apart to spread the
		// cost.
		yield return null;
		
		m_DecalsMeshCutter.CutDecalsPlanes( m_DecalsMesh );
		
		yield return null;
		
		m_DecalsMesh.OffsetActiveProjectorVertices();
		
		yield return null;
		
		m_Decals.UpdateDecalsMeshes( m_DecalsMesh );
		
		// Recording happens only after the rebuild, so projectors still in their jobs are neither
		// faded nor counted toward the cap of 25.
		DecalProjectorAge kDecalProjectorAge = m_kProjectorPoolList.Acquire();
		kDecalProjectorAge.projector = kDecalProjector;
		kDecalProjectorAge.age = Time.time + BLOOD_WAIT;
		
		// E.g. with 4 UV rectangles the index cycles 0, 1, 2, 3, 0.
		if( ( ++m_UVRectangleIndex ) >= m_Decals.uvRectangles.Length )
		{
			m_UVRectangleIndex = 0;
		}
	}
	
	protected bool RemoveDecalProjector( DecalProjectorAge kDecalProjectorAge )
	{
		bool removed = false;
		
		// The projector leaves the mesh only if the pool held this entry; callers must call
		// UpdateDecalsMeshes afterwards for the change to show.
		if( m_kProjectorPoolList.Release( kDecalProjectorAge ) == true )
		{
			m_DecalsMesh.RemoveProjector( kDecalProjectorAge.projector );
			
			removed = true;
		}
		
		return removed;
	}
	
	protected DecalProjectorAge FindOldestProjector()
	{
		DecalProjectorAge oldestAge = null;
		float age = float.MaxValue;
		
		// Picks the smallest fade start time, i.e. the earliest recorded; returns null on an empty
		// pool, and ties go to the highest index because the loop runs downward with a strict
		// comparison.
		for( int index = m_kProjectorPoolList.Count - 1; index >= 0 ; --index )
		{
			DecalProjectorAge kProjectorAge = m_kProjectorPoolList[ index ];
			
			if( kProjectorAge.age < age )
			{
				oldestAge = kProjectorAge;
				age = kProjectorAge.age;
			}
		}
		
		return oldestAge;
	}
	
	protected virtual void UpdateColors( DecalsMeshRenderer kDecalsMeshRenderer )
	{
		if( m_kProjectorPoolList.Count > 0 )
		{
			Color[] colors = kDecalsMeshRenderer.MeshFilter.mesh.colors;
			
			// reset all vertices to white
			
			for( int index = colors.Length -1; index >= 0; --index )
			{
				colors[ index ] = Color.white;
			}
		
			float currentTime = Time.time;
			
			for( int index = m_kProjectorPoolList.Count - 1; index >= 0 ; --index )
			{
				DecalProjectorAge kProjectorAge = m_kProjectorPoolList[ index ];
				
				// Negative while the decal is still waiting; e.g. 1.5 s into the fade the alpha
				// below is (3 - 1.5) / 3 = 0.5.
				float age = currentTime - kProjectorAge.age;
				
				// handle fade out
				
				if( age > BLOOD_FADE )
				{
					m_kRemoveProjectorList.Add( kProjectorAge );
					
					continue;
				}
				
				// Projectors still in their wait keep the white from the reset.
				if( age > 0 )
				{
					DecalProjector kDecalProjector = kProjectorAge.projector;
				
					// Projectors whose vertex range does not fit the colour array are left white.
					if( kDecalProjector.DecalsMeshUpperVertexIndex < colors.Length )
					{
						// alpha

						for( int l_index = kDecalProjector.DecalsMeshLowerVertexIndex; l_index <= kDecalProjector.DecalsMeshUpperVertexIndex; ++l_index )
						{
							Color color = Color.white;
							color.a = ( BLOOD_FADE - age ) / BLOOD_FADE;
							
							colors[ l_index ] = color;
						}
					}
				}
			}
			
			kDecalsMeshRenderer.MeshFilter.mesh.colors = colors;
			
			// Removal runs after the colours are written back and rebuilds the meshes if anything
			// expired.
			ProcessRemoveProjectorList();
		}
	}
	
	protected virtual void ProcessRemoveProjectorList()
	{
		if( m_kRemoveProjectorList.Count > 0 )
		{
			// Removes every queued entry, clears the queue, then rebuilds the meshes once.
			for( int index = m_kRemoveProjectorList.Count - 1; index >= 0 ; --index )
			{
				RemoveDecalProjector( m_kRemoveProjectorList[ index ] );
			}
			
			m_kRemoveProjectorList.Clear();
			
			m_Decals.UpdateDecalsMeshes( m_DecalsMesh );
		}
	}
	
	protected virtual List <DecalsMeshRenderer> GetDecalsMeshRenererList ()
	{
		List <DecalsMeshRenderer> m_renderers = null;
		
		if( m_Decals != null )
		{
			// Reads the renderer list by reflection from the base type of m_Decals's runtime type;
			// returns null when m_Decals is not created yet or the field is not found.
			System.Type t = m_Decals.GetType().BaseType;

			System.Reflection.FieldInfo b = t.GetField( "m_DecalsMeshRenderers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance ); 
			
			if( b != null )
			{
				m_renderers = b.GetValue( m_Decals ) as List < DecalsMeshRenderer >;
			}
		}
		
		return m_renderers;
	}
}
