using UnityEngine;
using System.Collections;
using UnityScript.Lang;

/// <summary>
/// Mortal with a humanoid rig: the heroes and the human enemies. The projectile hooks are filled in
/// by the archer and the bomber.
/// </summary>
[System.Serializable]
public class HumanoidActor : MortalActor
{
	public HumanoidActor(): base()
	{
	}

	//
	// Projectiles
	//

	protected virtual void UpdateArrowLanding()
	{
	}

	protected virtual IEnumerator JobArrow()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}

	protected virtual void UpdateBombLanding()
	{
	}

	protected virtual IEnumerator JobThrowBomb()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
}
