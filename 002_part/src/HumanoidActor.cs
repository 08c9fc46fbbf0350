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

	/// <summary>
	/// The lists every humanoid rig holds; MortalActor.Start registers them, and the subclasses
	/// replace those they name (no enemy names its celebration).
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		animlistIdle = new string[] { "idle1", "idle2" };
		animlistAttackUpper = new string[] { "attack_upper" };
		animlistAttackLower = new string[] { "attack_lower" };
		animlistCelebration = new string[] { "celebration" };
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
