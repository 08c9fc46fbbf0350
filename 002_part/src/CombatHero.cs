/*
 * Drives the hero party's on-screen behaviour during match-three combat. It spawns the four hero
 * rigs, finds the princess and victory props, and keeps the party's x position tied to the model's
 * position plus hero shift. Model events (start, move, attack, princess mode, level completed) and
 * the heroes' attack-end events become coroutines that animate the intro, attacks, princess
 * entrance and exit, and the victory walk. Awake must run before Start, because Start subscribes
 * to components that Awake finds; OnDestroy removes the same handlers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

[System.Serializable]
public class CombatHero : MonoBehaviour {
  
  /// <summary>
  /// Set both in the constructor and in Awake, so the most recently created or awakened instance is
  /// the one other code reaches.
  /// </summary>
  [System.NonSerialized]
  public static CombatHero inst;
  
  public GameObject warriorPrefab;
  public GameObject rangerPrefab;
  public GameObject workerPrefab;
  public GameObject priestPrefab;
  
  protected HeroWarrior warrior;
  protected HeroRanger ranger;
  protected HeroWorker worker;
  protected HeroPriest priest;
  protected FatPrincess princess;
  protected Transform victory;
  protected Transform princessPlaceholder;
  protected VillagerActor guard1;
  protected VillagerActor guard2;
  
  /// <summary>
  /// Base local x of the party. The intro coroutines temporarily animate it, and UpdatePosition
  /// adds the model's travelled distance on top of it.
  /// </summary>
  protected double starting_x = 0;
  
  /// <summary>
  /// Number of heroes whose attack for the current M3HeroAttack is still in flight. JobAttackBegin
  /// counts it up and OnAttackEnd counts it down.
  /// </summary>
  protected int heroes_attacking = 0;
  
  /// <summary>
  /// Attack most recently taken from an attack event, kept after JobAttackBegin returns.
  /// </summary>
  protected M3HeroAttack kAttack;
  
  [System.NonSerialized]
  protected static Vector3 FP_WARRIOR_OFFSET = new Vector3(-4.0f, 0, -2.5f);
  /// <summary>
  /// These timings are static, so they are shared by every instance; NONATTACK_DELAY is also
  /// overwritten in Start from model data.
  /// </summary>
  [System.NonSerialized]
  protected static float FP_ESCORT_TIME = 1.0f;
  [System.NonSerialized]
  protected static float FP_PRINCESS_TIME = 0.35f;
  [System.NonSerialized]
  protected static float NONATTACK_DELAY = 1.0f;
  
  /// <summary>
  /// Records a level completion that arrived while princess mode was active, so JobFpModeEnd plays
  /// the victory instead of the usual exit.
  /// </summary>
  protected bool levelCompleted = false;
  
  /// <summary>
  /// True from the start of JobFpModeBegin until the end of JobFpModeEnd; while it is set,
  /// OnLevelCompleted defers to the flag above.
  /// </summary>
  protected bool fpmode = false;
  
  /// <summary>
  /// Each hero prefab must produce a child named Model carrying the matching hero component. This
  /// object must also contain FatPrincess/Model and a Victory child holding PrincessPlaceholder,
  /// Guard1/Model and Guard2/Model.
  /// </summary>
  public virtual void Awake() {
    CombatHero.inst = this;
    warrior = RigUtils.AttachProp(this.warriorPrefab, this.transform, "Warrior").Find("Model").GetComponent<HeroWarrior>();
    ranger = RigUtils.AttachProp(this.rangerPrefab, this.transform, "Ranger").Find("Model").GetComponent<HeroRanger>();
    worker = RigUtils.AttachProp(this.workerPrefab, this.transform, "Worker").Find("Model").GetComponent<HeroWorker>();
    priest = RigUtils.AttachProp(this.priestPrefab, this.transform, "Priest").Find("Model").GetComponent<HeroPriest>();
    princess = this.transform.Find("FatPrincess/Model").GetComponent<FatPrincess>();
    victory = this.transform.Find("Victory");
    princessPlaceholder = victory.Find("PrincessPlaceholder");
    guard1 = victory.Find("Guard1/Model").GetComponent<VillagerActor>();
    guard2 = victory.Find("Guard2/Model").GetComponent<VillagerActor>();
    // The authored local x becomes the base offset that UpdatePosition moves from.
    starting_x = this.transform.localPosition.x;
    heroes_attacking = 0;
    levelCompleted = false;
    fpmode = false;
  }
  
  //			Use this for initialization
  public virtual void Start() {
    // Replaces the static delay with the model's NonAttackDelay entry; the current value is passed
    // as the second argument.
    NONATTACK_DELAY = M3Model.instance.GetData("NonAttackDelay", NONATTACK_DELAY);
    // All five actors report attack completion to the same handler, so they share one
    // heroes_attacking counter.
    warrior.hero.eventAttackEnd += OnAttackEnd;
    ranger.hero.eventAttackEnd += OnAttackEnd;
    worker.hero.eventAttackEnd += OnAttackEnd;
    priest.hero.eventAttackEnd += OnAttackEnd;
    princess.hero.eventAttackEnd += OnAttackEnd;
    M3Model.instance.eventAttack += OnAttack;
    M3Model.instance.eventMove += OnMove;
    M3Model.instance.eventFPMode += OnFPMode;
    M3Model.instance.eventLevelCompleted += OnLevelCompleted;
    M3Model.instance.eventStart += OnStart;
  }
  
  public virtual void OnDestroy() {
    warrior.hero.eventAttackEnd -= OnAttackEnd;
    ranger.hero.eventAttackEnd -= OnAttackEnd;
    worker.hero.eventAttackEnd -= OnAttackEnd;
    priest.hero.eventAttackEnd -= OnAttackEnd;
    princess.hero.eventAttackEnd -= OnAttackEnd;
    M3Model.instance.eventAttack -= OnAttack;
    M3Model.instance.eventMove -= OnMove;
    M3Model.instance.eventFPMode -= OnFPMode;
    M3Model.instance.eventLevelCompleted -= OnLevelCompleted;
    M3Model.instance.eventStart -= OnStart;
  }
  
  /// <summary>
  /// Maps a hero index to its actor. HERO_NONE, or any value not listed, yields null, and
  /// JobAttackBegin skips such powerups.
  /// </summary>
  public virtual VillagerActor GetActor(HeroIndex nHeroIndex) {
    VillagerActor kActor = null;
    switch (nHeroIndex) {
    case HeroIndex.HERO_WORKER:
      kActor = this.worker;
      break;
    case HeroIndex.HERO_RANGER:
      kActor = this.ranger;
      break;
    case HeroIndex.HERO_WARRIOR:
      kActor = this.warrior;
      break;
    case HeroIndex.HERO_PRIEST:
      kActor = this.priest;
      break;
    case HeroIndex.HERO_PRINCESS:
      kActor = this.princess;
      break;
    }
    return kActor;
  }
  
  /// <summary>
  /// Princess levels and level 1 use the short walk-in without the princess; every other level uses
  /// the longer intro in which the princess steps back.
  /// </summary>
  protected virtual void OnStart(EventData kEvent) {
    M3LevelData kLevel = M3Model.instance.GetCombat().GetLevel();
    if (kLevel.iType == M3LevelType.PRINCESS || kLevel.iLevel == 1) StartCoroutine(this.JobStartFirstLevel());
    else StartCoroutine(this.JobStartAllLevels());
  }
  
  /// <summary>
  /// Waits 0.6 seconds after the intro starts, then plays the begin sound that matches the level
  /// type.
  /// </summary>
  protected virtual IEnumerator JobPlayLevelBeginFx() {
    yield return new WaitForSeconds(0.6f);
    M3LevelData kLevel = M3Model.instance.GetCombat().GetLevel();
    if (kLevel.iType == M3LevelType.PRINCESS) Mgr<SoundMgr>.inst.PlayFx("PrincessLevelBegin");
    else Mgr<SoundMgr>.inst.PlayFx("BeginLevel");
  }
  
  /// <summary>
  /// Pauses combat for START. The party walks from starting_x-1.75 to starting_x+1.75 over 1.5
  /// seconds, combat resumes, and after another 1.5 seconds the princess moves 2 units back while
  /// the party returns to starting_x over 2 seconds. With starting_x 0 the party goes -1.75, then
  /// 1.75, then 0.
  /// </summary>
  protected virtual IEnumerator JobStartAllLevels() {
    yield return null;
    yield return null;
    princess.faction.Activate(true);
    victory.gameObject.SetActive(false);
    StartCoroutine(JobPlayLevelBeginFx());
    M3Combat kCombat = M3Model.instance.GetCombat();
    kCombat.PauseCombat(M3CombatPauseReason.START);
    float nPrincessBeginX = princess.hero.revive_position.x;
    float nPrincessEndX = princess.hero.revive_position.x - 2.0f;
    float nPartyBeginX = (float)(starting_x - 1.75f);
    float nPartyMidX = (float)(starting_x + 1.75f);
    float nPartyEndX = (float)starting_x;
    Vector3 kPrincessPosition = princess.transform.parent.localPosition;
    kPrincessPosition.x = nPrincessBeginX;
    princess.transform.parent.localPosition = kPrincessPosition;
    starting_x = nPartyEndX;
    this.UpdatePosition();
    float nTime = 0;
    while (nTime < 1.5f) {
      starting_x = Mathf.Lerp(nPartyBeginX, nPartyMidX, nTime / 1.5f);
      this.UpdatePosition();
      yield return null;
      // Time only accumulates while combat is active, so pausing the game freezes the intro where
      // it stands.
      nTime += (!kCombat.IsActive() ? 0 : Time.deltaTime);
    }
    M3Model.instance.GetCombat().ContinueCombat(M3CombatPauseReason.START, HeroIndex.HERO_NONE);
    nTime = 0;
    while (nTime < 1.5f) {
      yield return null;
      nTime += (!kCombat.IsActive() ? 0 : Time.deltaTime);
    }
    nTime = 0;
    while (nTime < 2.0f) {
      kPrincessPosition = princess.transform.parent.localPosition;
      kPrincessPosition.x = Mathf.Lerp(nPrincessBeginX, nPrincessEndX, nTime / 2.0f);
      princess.transform.parent.localPosition = kPrincessPosition;
      starting_x = Mathf.Lerp(nPartyMidX, nPartyEndX, nTime / 2.0f);
      this.UpdatePosition();
      yield return null;
      nTime += (!kCombat.IsActive() ? 0 : Time.deltaTime);
    }
    // Because nTime grows after the yield, the last frame's lerp fraction stays below 1; these
    // lines snap the princess and the party to their exact end values.
    kPrincessPosition = princess.transform.parent.localPosition;
    kPrincessPosition.x = nPrincessEndX;
    princess.transform.parent.localPosition = kPrincessPosition;
    starting_x = nPartyEndX;
    this.UpdatePosition();
    yield return null;
    // The princess is shown only for the intro and becomes active again only in princess mode or
    // the victory.
    princess.faction.Activate(false);
  }
  
  /// <summary>
  /// The princess is activated and then deactivated in the same frame while the victory group is
  /// hidden. The party walks in from 3 units behind using unscaled-by-combat Time.deltaTime, so
  /// starting_x 5 runs from 2 to 5 over 1.5 seconds.
  /// </summary>
  protected virtual IEnumerator JobStartFirstLevel() {
    yield return null;
    yield return null;
    princess.faction.Activate(true);
    victory.gameObject.SetActive(false);
    StartCoroutine(JobPlayLevelBeginFx());
    princess.faction.Activate(false);
    M3Model.instance.GetCombat().PauseCombat(M3CombatPauseReason.START);
    float nPartyBeginX = (float)(starting_x - 3.0f);
    float nPartyEndX = (float)starting_x;
    starting_x = nPartyBeginX;
    this.UpdatePosition();
    float nTime = 0;
    while (nTime < 1.5f) {
      starting_x = Mathf.Lerp(nPartyBeginX, nPartyEndX, nTime / 1.5f);
      this.UpdatePosition();
      yield return null;
      nTime += Time.deltaTime;
    }
    M3Model.instance.GetCombat().ContinueCombat(M3CombatPauseReason.START, HeroIndex.HERO_NONE);
    starting_x = nPartyEndX;
    this.UpdatePosition();
  }
  
  protected virtual void OnMove(EventData kEvent) {
    this.UpdatePosition();
  }
  
  protected virtual void UpdatePosition() {
    // Party x is starting_x + (position + hero shift) * DISTANCE_PER_MSEC. For example, starting_x
    // 2, position 900 and shift 100 at a rate of 0.002 give x = 4.
    double x = starting_x + (M3Model.instance.GetPosition() + M3Model.instance.GetHeroShift()) * M3Model.DISTANCE_PER_MSEC;
    Vector3 kLocalPosition = this.transform.localPosition;
    kLocalPosition.x = (float) x;
    this.transform.localPosition = kLocalPosition;
  }
  
  /// <summary>
  /// Handing the work to a coroutine lets JobAttackBegin wait out the attack's optional delay.
  /// </summary>
  protected virtual void OnAttack(EventData kEvent) {
    M3AttackEvent kAttackEvent = kEvent as M3AttackEvent;
    StartCoroutine(JobAttackBegin(kAttackEvent));
  }
  
  protected virtual IEnumerator JobAttackBegin(M3AttackEvent kAttackEvent) {
    VillagerActor kActor = null;
    // The begin event is dispatched only after the delay, and the counter is reset only then, so a
    // pending attack does not disturb the counter of one still running.
    if (kAttackEvent.attack.delay > 0) yield return new WaitForSeconds(kAttackEvent.attack.delay);
    M3Model.instance.eventHeroAttackBegin.Dispatch(kAttackEvent);
    heroes_attacking = 0;
    kAttack = kAttackEvent.attack;
    if (!M3Model.instance.GetCombat().IsVictory()) {
      // Powerups are walked in order. The first hero whose revive preparation succeeds ends the
      // loop, stunned heroes are skipped, and each other hero is counted only if its attack
      // preparation succeeds.
      foreach(object _inline_val_0_0 in kAttack.aPowerups) {
        M3PowerupData kPowerup = ((M3PowerupData) _inline_val_0_0);
        kActor = this.GetActor(kPowerup.hero);
        if (kActor != null) {
          if (kActor.hero.PrepareVillagerRevive(kAttackEvent)) {
            break;
          } else if (M3Model.instance.IsHeroStunned(kPowerup.hero)) {
            continue;
          } else {
            if (kActor.hero.PrepareVillagerAttack(kPowerup, kAttack.kChain)) heroes_attacking++;
          }
        }
      }
      // kActor is whichever actor the loop examined last (the reviving one if it broke early).
      // Only that actor's mortal starts the attack animation.
      if (heroes_attacking > 0) kActor.mortal.VillagerAttack();
    }
    // Hidden attacks end at once. Attacks that no hero took up end after NONATTACK_DELAY.
    // Otherwise the end waits for OnAttackEnd to bring the counter to zero.
    if (kAttack.hidden) StartCoroutine(JobMatchEnd(0, 0));
    else if (heroes_attacking == 0) StartCoroutine(JobMatchEnd(NONATTACK_DELAY, 0));
  }
  
  /// <summary>
  /// Dispatches the end event, then the next event, after the given waits. A zero interval skips
  /// its wait, so JobMatchEnd(0, 0) sends both events in the same frame.
  /// </summary>
  protected virtual IEnumerator JobMatchEnd(float interval, float nextInterval) {
    if (interval > 0) yield return new WaitForSeconds(interval);
    M3Model.instance.eventHeroAttackEnd.Dispatch();
    if (nextInterval > 0) yield return new WaitForSeconds(nextInterval);
    M3Model.instance.eventHeroAttackNext.Dispatch();
  }
  
  protected virtual void OnAttackEnd(EventData kEvent) {
    heroes_attacking--;
    // Only the exact transition to zero dispatches, and it does so without delay, unlike
    // JobMatchEnd's non-attack path.
    if (heroes_attacking == 0) {
      M3Model.instance.eventHeroAttackEnd.Dispatch();
      M3Model.instance.eventHeroAttackNext.Dispatch();
    }
  }
  
  /// <summary>
  /// VictoryCheer always plays, and PrincessSaved is added on princess levels. During princess mode
  /// the completion is only flagged; otherwise the completion sequence starts now.
  /// </summary>
  protected virtual void OnLevelCompleted(EventData kEvent) {
    M3LevelData kLevel = M3Model.instance.GetCombat().GetLevel();
    if (kLevel.iType == M3LevelType.PRINCESS) Mgr<SoundMgr>.inst.PlayFx("PrincessSaved");
    Mgr<SoundMgr>.inst.PlayFx("VictoryCheer");
    if (fpmode) levelCompleted = true;
    else StartCoroutine(JobLevelCompleted());
  }
  
  protected virtual void OnFPMode(EventData kEvent) {
    // The event's data must contain an "event" key; values other than "start" and "end" are
    // ignored.
    string sEvent = kEvent.data["event"].ToString();
    switch (sEvent) {
    case "start":
      StartCoroutine(JobFpModeBegin());
      break;
    case "end":
      StartCoroutine(JobFpModeEnd());
      break;
    }
  }
  
  /// <summary>
  /// fpmode is set before anything else, so a completion arriving during the entrance is deferred.
  /// The four heroes' health bars are hidden (the princess's is not), and combat stays paused with
  /// the FPMODE reason until the entrance finishes.
  /// </summary>
  protected virtual IEnumerator JobFpModeBegin() {
    fpmode = true;
    worker.hero.ShowHealthUi(false);
    ranger.hero.ShowHealthUi(false);
    warrior.hero.ShowHealthUi(false);
    priest.hero.ShowHealthUi(false);
    M3Combat kCombat = M3Model.instance.GetCombat();
    kCombat.PauseCombat(M3CombatPauseReason.FPMODE);
    yield return StartCoroutine(JobFpModeEnter());
    kCombat.ContinueCombat(M3CombatPauseReason.FPMODE, HeroIndex.HERO_NONE);
  }
  
  /// <summary>
  /// After a 0.1 second wait, either a deferred completion plays the victory or the exit is
  /// animated under an FPMODE pause. In the exit case, FPModeReady is called and the health bars
  /// return. fpmode is cleared last in both branches.
  /// </summary>
  protected virtual IEnumerator JobFpModeEnd() {
    yield return new WaitForSeconds(0.1f);
    if (levelCompleted) yield return StartCoroutine(JobVictory());
    else {
      M3Combat kCombat = M3Model.instance.GetCombat();
      kCombat.PauseCombat(M3CombatPauseReason.FPMODE);
      yield return StartCoroutine(JobFpModeExit());
      kCombat.ContinueCombat(M3CombatPauseReason.FPMODE, HeroIndex.HERO_NONE);
      kCombat.FPModeReady();
      worker.hero.ShowHealthUi(true);
      ranger.hero.ShowHealthUi(true);
      warrior.hero.ShowHealthUi(true);
      priest.hero.ShowHealthUi(true);
    }
    fpmode = false;
  }
  
  protected virtual IEnumerator JobLevelCompleted() {
    worker.hero.ShowHealthUi(false);
    ranger.hero.ShowHealthUi(false);
    warrior.hero.ShowHealthUi(false);
    priest.hero.ShowHealthUi(false);
    // Levels numbered 1 or higher run the princess entrance before the victory; lower numbers go
    // straight to the celebration.
    if (M3Model.instance.GetCombat().GetLevel().iLevel >= 1) {
      yield return StartCoroutine(JobFpModeEnter());
      yield return StartCoroutine(JobVictory());
    } else {
      yield return StartCoroutine(JobCelebration());
    }
  }
  
  /// <summary>
  /// A living priest runs 2 units past its revive position. After the escort time plus 0.1 seconds,
  /// so the tween has ended, it is snapped back and deactivated, leaving that spot to the princess.
  /// The princess then dashes from revive_position to skill.attack_position with her trail showing.
  /// </summary>
  protected virtual IEnumerator JobFpModeEnter() {
    if (priest.GetHealth() > 0) {
      priest.VillagerRun();
      priest.transform.localRotation = Quaternion.Euler(0, 90, 0);
      iTween.MoveTo(priest.transform.parent.gameObject, iTween.Hash("position", priest.hero.revive_position + new Vector3(2.0f, 0, 0), "time", FP_ESCORT_TIME, "islocal", true, "easetype", iTween.EaseType.linear));
      yield return new WaitForSeconds(FP_ESCORT_TIME + 0.1f);
      priest.transform.parent.localPosition = priest.hero.revive_position;
      priest.VillagerStop();
      priest.faction.Activate(false);
    }
    princess.faction.Activate(true);
    princess.trail.SetActive(true);
    princess.animationhandler.PlayLayer(5, "attack1");
    princess.transform.localRotation = Quaternion.Euler(0, 90, 0);
    princess.transform.parent.localPosition = princess.hero.revive_position;
    iTween.MoveTo(princess.transform.parent.gameObject, iTween.Hash("position", princess.skill.attack_position, "time", FP_PRINCESS_TIME, "islocal", true, "easetype", iTween.EaseType.linear));
    Mgr<SoundMgr>.inst.PlayFx("PrincessEnter");
    yield return new WaitForSeconds(FP_PRINCESS_TIME);
    princess.VillagerStop();
    princess.trail.SetActive(false);
  }
  
  /// <summary>
  /// Mirrors the entrance. The princess giggles for a second, dashes back to revive_position facing
  /// the other way and is deactivated. A living priest reappears 2 units past the revive position
  /// and walks to home_position within the escort time.
  /// </summary>
  protected virtual IEnumerator JobFpModeExit() {
    princess.hero.Celebration();
    Mgr<SoundMgr>.inst.PlayFx("PrincessGiggle");
    yield return new WaitForSeconds(1.0f);
    princess.trail.SetActive(true);
    princess.animationhandler.PlayLayer(5, "attack1");
    princess.transform.localRotation = Quaternion.Euler(0, 270, 0);
    iTween.MoveTo(princess.transform.parent.gameObject, iTween.Hash("position", princess.hero.revive_position, "time", FP_PRINCESS_TIME, "islocal", true, "easetype", iTween.EaseType.linear));
    Mgr<SoundMgr>.inst.PlayFx("PrincessExit");
    yield return new WaitForSeconds(FP_PRINCESS_TIME);
    princess.VillagerStop();
    princess.faction.Activate(false);
    if (priest.GetHealth() > 0) {
      priest.faction.Activate(true);
      priest.VillagerRun();
      priest.transform.localRotation = Quaternion.Euler(0, 270, 0);
      priest.transform.parent.localPosition = priest.hero.revive_position + new Vector3(2.0f, 0, 0);
      iTween.MoveTo(priest.transform.parent.gameObject, iTween.Hash("position", priest.hero.home_position, "time", FP_ESCORT_TIME, "islocal", true, "easetype", iTween.EaseType.linear));
    }
    yield return new WaitForSeconds(FP_ESCORT_TIME);
    princess.trail.SetActive(false);
    if (priest.GetHealth() > 0) priest.VillagerStop();
    yield return new WaitForSeconds(0.1f);
  }
  
  /// <summary>
  /// The placeholder's world position is converted into the princess's parent space before the
  /// jump. Then a living priest walks home, and the guards start looping idle with shadows.
  /// </summary>
  protected virtual IEnumerator JobVictory() {
    princess.skill.PrepareJump(princess.transform.parent.InverseTransformPoint(princessPlaceholder.position));
    yield return StartCoroutine(princess.skill.JobJumpForward());
    if (priest.GetHealth() > 0) {
      priest.faction.Activate(true);
      priest.VillagerRun();
      priest.transform.localRotation = Quaternion.Euler(0, 270, 0);
      iTween.MoveTo(priest.transform.parent.gameObject, iTween.Hash("position", priest.hero.home_position, "time", FP_ESCORT_TIME, "islocal", true, "easetype", iTween.EaseType.linear));
    }
    yield return new WaitForSeconds(FP_ESCORT_TIME);
    guard1.animation.Play("idle1");
    guard1.animation.wrapMode = WrapMode.Loop;
    guard1.shadow.Activate(true);
    guard2.animation.Play("idle1");
    guard2.animation.wrapMode = WrapMode.Loop;
    guard2.shadow.Activate(true);
    victory.gameObject.SetActive(true);
    Vector3 kNewLocalPosition = victory.localPosition;
    // The victory group is shown 10 units ahead of where it was authored.
    kNewLocalPosition.x = victory.localPosition.x + 10;
    victory.localPosition = kNewLocalPosition;
    // Detaching it from this object keeps the victory group from moving along with the party's
    // transform.
    victory.parent = null;
    princess.VillagerRun();
    worker.VillagerRun();
    ranger.VillagerRun();
    warrior.VillagerRun();
    priest.VillagerRun();
    M3Combat kCombat = M3Model.instance.GetCombat();
    // CinematicAdvance runs once per frame until the combat position covers 10 more units. A
    // position of 40 units, for example, advances until it reaches 50.
    float nFinalPosition = kCombat.GetPosition() * M3Model.DISTANCE_PER_MSEC + 10;
    float nPosition = kCombat.GetPosition() * M3Model.DISTANCE_PER_MSEC;
    while (nPosition < nFinalPosition) {
      yield return null;
      kCombat.CinematicAdvance();
      nPosition = kCombat.GetPosition() * M3Model.DISTANCE_PER_MSEC;
    }
    worker.VillagerStop();
    ranger.VillagerStop();
    yield return StartCoroutine(JobCelebration());
  }
  
  /// <summary>
  /// Plays the end sound that matches the level type and makes all five actors celebrate. One
  /// second later it dispatches the celebration event.
  /// </summary>
  protected virtual IEnumerator JobCelebration() {
    M3LevelData kLevel = M3Model.instance.GetCombat().GetLevel();
    if (kLevel.iType == M3LevelType.PRINCESS) Mgr<SoundMgr>.inst.PlayFx("PrincessLevelEnd");
    else Mgr<SoundMgr>.inst.PlayFx("LevelSuccess");
    warrior.hero.Celebration();
    ranger.hero.Celebration();
    worker.hero.Celebration();
    priest.hero.Celebration();
    princess.hero.Celebration();
    yield return new WaitForSeconds(1.0f);
    M3Model.instance.eventCelebration.Dispatch();
  }
  
  /// <summary>
  /// Assigns the static reference at construction, before Awake assigns it again.
  /// </summary>
  public CombatHero() {
    inst = this;
  }
}
