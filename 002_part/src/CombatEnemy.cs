/*
 * Drives an enemy's scene object from combat model events. Awake finds the "Actor" child and its
 * Walker, Start subscribes to touch clicks, and OnDestroy removes that handler. SetMob binds a
 * mob, scales bosses and attaches a health bar, while Activate places the object along x from the
 * mob's position.
 */
using UnityEngine;

[System.Serializable]
public class CombatEnemy : CombatActor {

    protected NPCHealthBar npcHealthBar;
    protected Transform child;
    protected Walker walker;

    public CombatEnemy() {
    }

    protected override void Awake() {
        base.Awake();
        child = transform.FindChild("Actor");
        walker = child.GetComponent<Walker>();
    }

    protected override void Start() {
        base.Start();
        actor.input.eventTouchClick += OnTouchClick;
    }

    protected override void OnDestroy() {
        actor.input.eventTouchClick -= OnTouchClick;
        base.OnDestroy();
    }

    public override void Activate() {
        // The mob's position times DISTANCE_PER_MSEC gives x; y and z stay 0.
        Vector3 pos = new Vector3((m_mob.m_position * M3Model.DISTANCE_PER_MSEC),0,0);

        transform.localPosition = pos;
        base.Activate();
        actor.healthstate.state = VillagerHealthState.HealthState.reviving;
    }

    public override void SetMob(M3Mob mob) {
        base.SetMob(mob);
        if (m_mob != null) {
            DEBUGDATA = mob.m_position.ToString();
            if(m_mob.m_boss) child.localScale = child.localScale * actor.bossScale;
        }        
        // The bar is created only once; later calls reuse it.
        if (mob != null && npcHealthBar == null) {
            npcHealthBar = RigUtils.AttachProp<NPCHealthBar>(BootMgr.inst.FindPrefab("NPCHealthBar"), actor.transform, false);
            // The bar's scale is the inverse of the child's scale, which already includes any boss
            // scaling from above.
            npcHealthBar.transform.localScale = new Vector3(1f / child.localScale.x, 1f / child.localScale.y, 1f / child.localScale.z);
            npcHealthBar.transform.localPosition += actor.heartOffset;
        }
        // This also runs when mob is null and a bar already exists.
        if(npcHealthBar) npcHealthBar.SetMob(mob);
    }

    protected override void OnState(EventData kEvent ) {
        if (m_mob != null) {
        }
    }

    protected override void OnAttack( EventData kEvent ) {
        M3MobAttackEvent damageEvent = kEvent as M3MobAttackEvent;
        // If preparation fails, the attack is ended instead of played.
        if (actor.enemy.PrepareVillagerAttack(damageEvent)) actor.mortal.VillagerAttack();
        else actor.enemy.EndAttack();
    }

    protected override void OnHeal( EventData kEvent ) {
        // The amount is read as text under "heal"; int.Parse throws on non-numeric text.
        int heal = int.Parse(kEvent.data["heal"].ToString());
        actor.mortal.VillagerHeal(heal);
    }

    protected override void OnDamage( EventData kEvent ) {
        M3DamageEvent damageEvent = kEvent as M3DamageEvent;
        damageEvent.victim.VillagerDamage(damageEvent.attacker, damageEvent.damage);
    }

    protected override void OnKnockback( EventData kEvent ) {
    }

    protected override void OnStun( EventData kEvent ) {
        // Only the presence of the "stunned" key decides, not its value.
        if (kEvent.data.ContainsKey("stunned")) actor.mortal.VillagerStun(true);
        else actor.mortal.VillagerStun(false);
    }

    protected override void OnShield( EventData kEvent ) {
    }

    protected override void OnKilled( EventData kEvent ) {
        // Walking stops before the base kill handling runs.
        walker.walking = false;
        base.OnKilled(kEvent);        
    }

    protected override void OnReward( EventData kEvent ) {
    }

    protected override void OnDamageMultiplier(EventData kEvent) {
    }

    protected override void OnPrepAttack( EventData kEvent ) {
    }

    protected override void OnMove(EventData kEvent) {
        base.OnMove(kEvent);
    }

    protected virtual void OnTouchClick(EventData kEvent) {
        Click();
        // The click is reported to the model with the bound mob.
        M3Model.instance.EnemyClicked(m_mob);
    }

}
