using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The actor layer carrying attacks, damage and deaths between the combat model and the
/// characters, in a battle of the booted game on the shipped config (see CombatTest).
/// </summary>
public class ActorChainTests : CombatTest
{
    static readonly AnimationClip[] StrikeInClip = { Clip("attack_upper", 0.8f, At(0.3f, "OnAllStrike")) };

    static IEnumerable<string> Labels(VillagerActor actor)
    {
        return actor.transform.parent.GetComponentsInChildren<UILabel>(true).Select(label => label.text);
    }

    // The chain, hero side: M3Combat dispatches each queued attack, CombatHero has the hero
    // attack, its strike reaches M3Combat.OnWeaponStrike, and its end lets the next attack start.
    [Fact]
    public void HeroMatchesStrikeTheirTargetsThroughOnWeaponStrikeOneAttackAfterTheOther()
    {
        Battle();
        List<string> seen = Record();
        foreach (M3Mob mob in combat.m_activeMobs.Where(mob => mob != null))
            mob.eventDamage += new DordaZo.EventDelegate(e => seen.Add("hit " + ((M3DamageEvent)e).damage));

        Match("sword3", "bow3");
        Frames(40);

        // Each hit is the hero rank's damage 3 and the match's 3.
        Assert.Equal(new[] { "strike HERO_WARRIOR", "hit 6", "next", "strike HERO_RANGER", "hit 6", "next" }, seen);
    }

    // The chain, enemy side: M3Mob raises eventAttack, CombatEnemy has the enemy attack, its
    // strike reaches M3Mob.UpdateStrike and its end M3Mob.EndAttack.
    [Fact]
    public void AnEnemyAttackHurtsAHeroThroughUpdateStrikeAndEndsTheEnemyTurn()
    {
        Battle();
        Round("sword3");   // the first enemy turn counts the enemies' next action down
        int[] before = Enumerable.Range(0, 4).Select(ii => M3Model.instance.GetHealth((HeroIndex)ii)).ToArray();

        Round("sword3");

        int hit = Enumerable.Range(0, 4).Single(ii => M3Model.instance.GetHealth((HeroIndex)ii) < before[ii]);
        int damage = before[hit] - M3Model.instance.GetHealth((HeroIndex)hit);
        Assert.InRange(damage, 3, 5);   // A_MELEE
        Frames(5);
        Assert.Contains("[FF0000]" + damage, Labels(Hero((HeroIndex)hit)));
        Assert.Equal(M3CombatState.PlayerWaitMatch, combat.m_state);
    }

    [Fact]
    public void AnEnemyKnockedOutOfItsAttacksRangeTakesTheAttackThatSuitsItsNewRange()
    {
        Battle();
        M3Model.instance.ProcessConfig((System.Collections.Hashtable)MiniJSON.JsonDecode(
            "{\"attacks\":{\"A_FAR\":{\"damage\":\"1-2\",\"dmgRange\":\"3-5\",\"targets\":\"front\"}},\"types\":{\"Warrior1\":{\"attacks\":\"A_MELEE,A_FAR\"}}}"));
        M3Mob mob = combat.m_activeMobs.First(m => m != null && m.m_kAttack != null);
        Assert.Same(M3Model.instance.GetAttack("A_MELEE"), mob.m_kAttack);

        mob.Knockback(4000 - mob.m_range);
        Frames(5);

        Assert.Same(M3Model.instance.GetAttack("A_FAR"), mob.m_kAttack);
    }

    [Theory, InlineData(false), InlineData(true)]
    public void EachAttackStrikesOnceBeforeItEnds(bool clipsCarryTheStrike)
    {
        AnimationClip[] clips = clipsCarryTheStrike ? StrikeInClip : null;
        Battle("LEVEL_1", clips, clips);
        Round("sword3");
        List<string> seen = Record();
        var frames = new List<int>();
        M3Model.instance.eventWeaponStrike += new DordaZo.EventDelegate(e => frames.Add(Time.frameCount));
        M3Model.instance.eventHeroAttackNext += new DordaZo.EventDelegate(e => frames.Add(Time.frameCount));

        Round("sword3");

        Assert.Equal(new[] { "strike HERO_WARRIOR", "next", "NPCTurn", "damage", "NPCDelay" }, seen);
        // The clip's event strikes amid the attack; without it the skill strikes as the retreat ends.
        Assert.Equal(clipsCarryTheStrike, frames[0] < frames[1]);
    }

    [Fact]
    public void AnArrowStrikesWhenItLandsAndTheArchersTurnEndsAfterIt()
    {
        Battle("LEVEL_2", archerClips: new[] { Clip("attack_upper", 0.8f, At(0.3f, "OnProjectileRelease", 1)) });
        M3Mob archer = combat.m_activeMobs.First(mob => mob != null && mob.GetNPCType() == "Archer1");
        Transform model = ActorOf(archer).transform;
        var seen = new List<string>();
        archer.eventAttack += new DordaZo.EventDelegate(e => seen.Add("attack"));
        archer.eventAttackDone += new DordaZo.EventDelegate(e => seen.Add("done"));
        M3Model.instance.eventHeroDamage += new DordaZo.EventDelegate(e =>
        {
            if (combat.GetAttackingNPC() == archer) seen.Add(RigUtils.FindChild(model, "ArcherArrow(Clone)") != null ? "landed" : "in flight");
        });

        for (int ii = 0; ii < 5 && !seen.Contains("done"); ++ii) Round("cake3");   // hurts no enemy

        // A_ARROW strikes the front row: three heroes.
        Assert.Equal(new[] { "attack", "landed", "landed", "landed", "done" }, seen);
    }

    [Fact]
    public void AnEnemyAttackThatCannotBeAnimatedStillStrikesOnceAndEndsTheTurn()
    {
        Battle();
        Round("sword3");
        foreach (M3Mob mob in combat.m_activeMobs)   // a hidden model can't animate the attack
            if (ActorOf(mob) != null) ActorOf(mob).gameObject.SetActive(false);
        List<string> seen = Record();

        Round("sword3");

        Assert.Equal(new[] { "strike HERO_WARRIOR", "next", "NPCTurn", "damage", "NPCDelay" }, seen);
    }

    [Fact]
    public void EachHeroModelSetsItsFactionsHeroIndex()
    {
        BuildBattle(new AnimationClip[0], new AnimationClip[0], new AnimationClip[0]);
        var heroes = new[] { HeroIndex.HERO_WARRIOR, HeroIndex.HERO_RANGER, HeroIndex.HERO_WORKER, HeroIndex.HERO_PRIEST };

        foreach (HeroIndex index in heroes.Append(HeroIndex.HERO_PRINCESS))
            Assert.Equal(index, Hero(index).hero.heroindex);
        Assert.Equal(heroes, party.GetComponentsInChildren<HeroHealth>(true).Select(bar => bar.heroindex));
    }

    [Fact]
    public void APriestsHealMatchHealsAHurtHeroAndShowsOnIt()
    {
        Battle();
        M3Model.instance.DamageHeroes(new[] { true, false, false, false }, 5, 0, null);   // no attacker, as a death tile

        Match("heal3");
        Frames(40);

        Assert.Equal(60 - 5 + 3, M3Model.instance.GetHealth(HeroIndex.HERO_WARRIOR));
        Assert.Contains("[00EC00]3", Labels(Hero(HeroIndex.HERO_WARRIOR)));
    }

    [Fact]
    public void AKilledHeroIsDeadInItsHealthStateUntilRevivedAndRunsBackHome()
    {
        Battle();
        VillagerActor warrior = Hero(HeroIndex.HERO_WARRIOR);
        Transform rig = warrior.transform.parent, slot = rig.parent;

        M3Model.instance.DamageHeroes(new[] { true, false, false, false }, 100, 0, null);
        Assert.False(warrior.healthstate.alive);
        Assert.Same(Battlefield.inst.villagers, rig.parent);

        M3Model.instance.Revive(10, HeroIndex.HERO_WARRIOR, false);
        Assert.True(warrior.healthstate.alive);
        Assert.Same(slot, rig.parent);
        Assert.True(combat.IsPaused());
        Frames(40);
        Assert.False(combat.IsPaused());
        Assert.True(Vector3.Distance(warrior.hero.home_position, rig.localPosition) < 0.01f);
    }

    [Fact]
    public void AnEnemyKilledByAHeroStrikeIsDeadInItsHealthState()
    {
        Battle();
        M3Mob target = combat.GetNPCTargets(HeroIndex.HERO_WARRIOR, M3Model.instance.GetMatch("sword3"))[0];
        VillagerActor actor = ActorOf(target);
        target.Damage(null, HeroIndex.HERO_NONE, 14, M3AttackType.ATTACK_NORMAL);   // 6 left: the sword's damage

        Match("sword3");
        Frames(30);

        Assert.True(target.GetHealth() < 0);
        Assert.Equal(VillagerHealthState.HealthState.dead, actor.healthstate.state);
    }

    [Fact]
    public void AStunnedEnemyShowsItsStunUntilItWearsOff()
    {
        Battle();
        VillagerActor actor = ActorOf(combat.m_activeMobs[0]);

        combat.StunAll(100, 0, 10000);   // as an attack that stuns enemies
        Frames(2);
        Assert.True(actor.animationhandler.IsPlaying("dizzy"));

        Round("sword3");
        Round("sword3");   // a first stun lasts two enemy turns
        Assert.False(actor.animationhandler.IsPlaying("dizzy"));
    }

    [Fact]
    public void AMatchForADeadHeroMakesNoStrikeAndTheMoveStillEnds()
    {
        Battle();
        M3Model.instance.DamageHeroes(new[] { true, false, false, false }, 100, 0, null);
        List<string> seen = Record();

        Match("sword3");
        Frames(30);

        Assert.Equal(new[] { "next" }, seen);
    }
}
