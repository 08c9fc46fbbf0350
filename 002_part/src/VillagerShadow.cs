using UnityEngine;
using System.Collections;

/// <summary>
/// The blob shadow under a villager. It sits on the model and drives the shadow object below it
/// (the one that holds VillagerShadowIntro or VillagerShadowOutline): shown and hidden with the
/// villager, springs when an attack starts, and dims its outline with the villager.
/// </summary>
[System.Serializable]
public class VillagerShadow : MonoBehaviour
{
	protected Transform					blob;
	protected VillagerShadowOutline		outline;
	protected bool						springing;

	public VillagerShadow()
	{
	}

	protected virtual void Awake()
	{
		outline = GetComponentInChildren<VillagerShadowOutline>();
		VillagerShadowIntro intro = GetComponentInChildren<VillagerShadowIntro>();
		if( intro != null )			blob = intro.transform;
		else if( outline != null )	blob = outline.transform;
		springing = false;
	}

	public virtual void Activate( bool bActivate )
	{
		if( blob != null )
			blob.gameObject.SetActive( bActivate );
	}

	public virtual void Spring()
	{
		if( blob != null && blob.gameObject.activeInHierarchy && !springing )
			StartCoroutine( JobSpring() );
	}

	/// <summary>
	/// The shadow grows by a quarter and settles back over 0.3 seconds.
	/// </summary>
	protected virtual IEnumerator JobSpring()
	{
		springing = true;
		Vector3 vScale = blob.localScale;
		float nTime = 0;
		while( nTime < 0.3f )
		{
			yield return null;
			nTime += Time.deltaTime;
			float nSpring = 1.0f + 0.25f * Mathf.Sin( Mathf.Clamp01( nTime / 0.3f ) * Mathf.PI );
			blob.localScale = vScale * nSpring;
		}
		blob.localScale = vScale;
		springing = false;
	}

	public virtual void SetDimmer( float nValue )
	{
		if( outline != null )
			outline.SetDimmer( nValue );
	}
}
