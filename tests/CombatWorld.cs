using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// A battle of the booted game without its scene. The scene's part is the smallest world the
/// combat code joins: the prefabs it looks up through BootMgr, the Battlefield, CombatActors with
/// enemy rig prefabs, and CombatHero with the hero rigs; animation clips with a length (and, where
/// a test says so, events) stand in for the art.
/// </summary>
public abstract class CombatTest : GameTest
{
    protected Transform prefabs;
    protected CombatHero party;

    protected M3Combat combat { get { return M3Model.instance.GetCombat(); } }

    /// <summary>The object at a slash-separated path below parent, made where missing, with components added.</summary>
    internal static GameObject Obj(Transform parent, string path, params Type[] components)
    {
        GameObject go = null;
        foreach (string name in path.Split('/'))
        {
            Transform found = parent != null ? parent.Find(name) : null;
            go = found != null ? found.gameObject : new GameObject(name);
            go.transform.parent = parent;
            parent = go.transform;
        }
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    protected static AnimationClip Clip(string name, float length, params AnimationEvent[] events)
    {
        var clip = new AnimationClip { name = name, length = length };
        foreach (AnimationEvent e in events) clip.AddEvent(e);
        return clip;
    }

    protected static AnimationEvent At(float time, string function, int parameter = 0)
    {
        return new AnimationEvent { time = time, functionName = function, intParameter = parameter };
    }

    /// <summary>The clips every rig holds; a test's clips of the same name replace them.</summary>
    static IEnumerable<AnimationClip> Clips(AnimationClip[] extra)
    {
        foreach (string name in "idle1 idle2 celebration run jog dizzy death hurt1 hurt2 hurt3 jumpforward jumpbackward stepforward stepbackward".Split(' '))
            yield return Clip(name, 1f);
        foreach (string name in "attack_upper attack_lower attack_powerup attack2 attack3".Split(' '))
            yield return Clip(name, 0.8f);
        foreach (AnimationClip clip in extra) yield return clip;
    }

    /// <summary>A rig prefab: rig/Model with the actor, its clips, and the bones MortalActor attaches its props to.</summary>
    protected GameObject Rig(string path, Type[] model, params AnimationClip[] clips)
    {
        GameObject go = Obj(prefabs, path + "/Model", typeof(Animation));
        foreach (AnimationClip clip in Clips(clips)) go.GetComponent<Animation>().AddClip(clip, clip.name);
        Obj(go.transform, "bone_chest");
        Obj(go.transform, "bone_pelvis");
        foreach (Type type in model) go.AddComponent(type);
        return go.transform.parent.gameObject;
    }

    /// <summary>An enemy prefab: CombatEnemy at the root, the Walker on Actor, the model at Actor/Model.</summary>
    protected Transform EnemyPrefab(string name, Type[] model, params AnimationClip[] clips)
    {
        GameObject root = Obj(prefabs, name, typeof(CombatEnemy));
        Obj(root.transform, "Actor", typeof(Walker));
        Rig(name + "/Actor", model, clips);
        return root.transform;
    }

    /// <summary>Boots, registers the prefabs and builds the battle objects; the rigs get the clips given (the archer's through its pack).</summary>
    protected void BuildBattle(AnimationClip[] heroClips, AnimationClip[] enemyClips, AnimationClip[] archerClips)
    {
        Boot();
        prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        var list = new List<GameObject>
        {
            Obj(prefabs, "BloodParticles", typeof(VillagerBlood), typeof(ParticleSystem)),
            Obj(prefabs, "StunWithStars", typeof(VillagerStun)),
            Obj(prefabs, "DamageLabel", typeof(DamageIndicator)),
            Obj(prefabs, "HealEffect", typeof(EffectsHandler)),
            Obj(prefabs, "DamageEffect", typeof(EffectsHandler)),
            Obj(prefabs, "HeroHealthBar", typeof(HeroHealth)),
            Obj(prefabs, "NPCHealthBar", typeof(NPCHealthBar)),
            Obj(prefabs, "SpotLightCone"),
            Obj(prefabs, "ArcherArrow"),
            Obj(prefabs, "ArcherAnimationPack", typeof(AnimationPack)),
        };
        list[list.Count - 1].GetComponent<AnimationPack>().pack = archerClips;
        Obj(prefabs, "StunWithStars/StarOrientation/StarPivot");
        Obj(prefabs, "DamageLabel/Label", typeof(UILabel));
        Obj(prefabs, "HeroHealthBar/Pivot/Panel/value", typeof(UILabel));
        Obj(prefabs, "HeroHealthBar/Pivot/Panel/heart", typeof(UISprite));
        Obj(prefabs, "HeroHealthBar/Pivot/Panel/revive", typeof(UISprite));
        foreach (string part in new[] { "HealthTxt", "TimerTxt" }) Obj(prefabs, "NPCHealthBar/Panel/" + part, typeof(UILabel));
        foreach (string part in new[] { "HeartBacker", "WatchBacker" }) Obj(prefabs, "NPCHealthBar/Panel/" + part, typeof(UISprite));
        // A second BootMgr hands its prefabs to the booted one, as a newly loaded scene's does.
        var sceneBoot = new GameObject("_BootMgr");
        sceneBoot.SetActive(false);
        sceneBoot.AddComponent<BootMgr>().prefabArray = list.ToArray();
        sceneBoot.SetActive(true);

        new GameObject("Battlefield").AddComponent<Battlefield>();

        var enemies = new GameObject("CombatActors");
        enemies.SetActive(false);
        var actors = enemies.AddComponent<CombatActors>();
        actors.actorEnemies = new CombatActors.ActorEnemies
        {
            warrior1 = EnemyPrefab("Warrior1", new[] { typeof(HumanoidActor), typeof(FactionEnemy), typeof(SkillMelee) }, enemyClips),
            archer1 = EnemyPrefab("Archer1", new[] { typeof(EnemyArcher) }),
        };
        Obj(prefabs, "Archer1/Actor/Model/gnrc_hand_R_open");
        actors.actorChests = new CombatActors.ActorChests();
        actors.actorConstructions = new CombatActors.ActorConstructions();
        actors.actorDestructions = new CombatActors.ActorDestructions();
        enemies.SetActive(true);

        var heroes = new GameObject("CombatHero");
        heroes.SetActive(false);
        foreach (string slot in new[] { "Warrior", "Ranger", "Worker", "Priest", "Victory/PrincessPlaceholder" }) Obj(heroes.transform, slot);
        Obj(heroes.transform, "Victory/Guard1/Model", typeof(VillagerActor));
        Obj(heroes.transform, "Victory/Guard2/Model", typeof(VillagerActor));
        Rig("FatPrincess", new[] { typeof(FatPrincess) }, heroClips).transform.parent = heroes.transform;
        party = heroes.AddComponent<CombatHero>();
        party.warriorPrefab = Rig("WarriorRig", new[] { typeof(HeroWarrior) }, heroClips);
        party.rangerPrefab = Rig("RangerRig", new[] { typeof(HeroRanger) }, heroClips);
        party.workerPrefab = Rig("WorkerRig", new[] { typeof(HeroWorker) }, heroClips);
        party.priestPrefab = Rig("PriestRig", new[] { typeof(HeroPriest) }, heroClips);
        heroes.SetActive(true);
        Frames(1);
    }

    /// <summary>
    /// Builds the battle, starts the level as the game scene does (the board's readiness starts the
    /// combat) and plays the heroes' walk-in until the player's first move is awaited.
    /// </summary>
    protected void Battle(string level = "LEVEL_1", AnimationClip[] heroClips = null, AnimationClip[] enemyClips = null, AnimationClip[] archerClips = null)
    {
        var none = new AnimationClip[0];
        BuildBattle(heroClips ?? none, enemyClips ?? none, archerClips ?? none);
        // A player who has met the warrior: an introduction's spotlight is the interface's to end.
        M3Model.instance.GetFirstTimeHandler().Completed("FIRST_Warrior");
        M3Model.instance.SetNextLevelName(level);
        M3Model.instance.StartLevel();
        combat.StartCombat();
        PlayUntilPlayerTurn();
    }

    protected void PlayUntilPlayerTurn()
    {
        for (int ii = 0; ii < 300 && combat.m_state != M3CombatState.PlayerWaitMatch; ++ii) Frames(1);
        Assert.Equal(M3CombatState.PlayerWaitMatch, combat.m_state);
    }

    /// <summary>A move as the board makes it: the swap, an attack queued for each match, the board settled.</summary>
    protected void Match(params string[] matches)
    {
        combat.MakePlayerMove();
        foreach (string match in matches)
        {
            var attack = new M3HeroAttack();
            M3Model.instance.MatchAttack(attack, 0, match, 3, 0, new M3ChainData("live"));
            M3Model.instance.QueueAttack(attack);
        }
        combat.MoveComplete();
    }

    /// <summary>A move, the heroes' attacks and the enemies' turn, up to the next move awaited.</summary>
    protected void Round(string match)
    {
        Match(match);
        Frames(1);
        PlayUntilPlayerTurn();
    }

    /// <summary>From now on: hero strikes, the next attack readied, hero damage, and the enemy turn's attack and end.</summary>
    protected List<string> Record()
    {
        var seen = new List<string>();
        M3Model model = M3Model.instance;
        model.eventWeaponStrike[-1] += new DordaZo.EventDelegate(e => seen.Add("strike " + ((HeroStrikeEvent)e).hero));
        model.eventHeroAttackNext += new DordaZo.EventDelegate(e => seen.Add("next"));
        model.eventHeroDamage += new DordaZo.EventDelegate(e => seen.Add("damage"));
        model.eventCombatState += new DordaZo.EventDelegate(e =>
        {
            M3CombatState state = ((M3CombatStateEvent)e).m_state;
            if (state == M3CombatState.NPCTurn || state == M3CombatState.NPCDelay) seen.Add(state.ToString());
        });
        return seen;
    }

    protected static VillagerActor ActorOf(M3Mob mob) { return CombatActors.inst.GetActor(mob); }

    protected VillagerActor Hero(HeroIndex index) { return party.GetActor(index); }
}
