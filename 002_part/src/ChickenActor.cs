/*
 * Configures a chicken-like melee creature on top of the mortal actor base. Awake runs the base
 * setup first, then sets the sound cue names and the lists of animation names.
 * AddRuntimeComponents attaches a melee skill and an animation handler. RegisterBodyRigs gives
 * three named bones to that handler. The last attack type is always reported as melee.
 */
using System; 
using UnityEngine; 
using Object = UnityEngine.Object; 
using Random = UnityEngine.Random; 
public class ChickenActor:MortalActor{
	protected override void Awake(){
		base.Awake();
		sndAttack = "ChickenAttack";
		sndStrike = "ChickenStrike";
		sndHurt = "ChickenHurt";
		sndDeath = "ChickenDeath";
		animlistIdle = new string[]{
			"idle1",
			"idle2",
			"idle3"};
		animlistAttackUpper = new string[]{"peck_upper"};
		animlistAttackLower = new string[]{"peck_upper"};
		animlistHurt = new string[]{"hurt"};
		animlistCelebration = new string[]{"celebration"};
	}
	protected override void AddRuntimeComponents(){
		base.AddRuntimeComponents();
		RigUtils.AddUniqueComponent<SkillMelee>(gameObject);
		RigUtils.AddUniqueComponent<VillagerAnimationHandler>(gameObject);
	}
	protected override void RegisterBodyRigs(){
		// Each bone is looked up by name under this transform and registered in the BODY group of
		// the handler.
		villageranimationhandler.RegisterRig(VillagerAnimationHandler.BODY,RigUtils.FindChild(transform,"bone_leg_l"),true);
		villageranimationhandler.RegisterRig(VillagerAnimationHandler.BODY,RigUtils.FindChild(transform,"bone_leg_r"),true);
		villageranimationhandler.RegisterRig(VillagerAnimationHandler.BODY,RigUtils.FindChild(transform,"bone_chest"),true);
	}
	public override VillagerActor.AttackType GetLastAttackType(){
		return VillagerActor.AttackType.melee;
	}
}
