/*
 * Keeps three level objective panels up to date. Trophy unlocks, combat round changes and damage
 * total changes each start a refresh coroutine. The coroutine reads the current level's three
 * objectives and writes their text, progress and star sprite, spreading the label writes over
 * frames. The same handlers are removed in OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class VitaExtras : MonoBehaviour
{
    public UILabel txtObjective1;
    public UILabel txtObjective2;
    public UILabel txtObjective3;
    public UILabel txtProgress1;
    public UILabel txtProgress2;
    public UILabel txtProgress3;
    public UISprite Star1;
    public UISprite Star2;
    public UISprite Star3;

    protected virtual void Start () {
        Mgr<TrophyMgr>.inst.eventTrophyUnlocked += UpdateObjectives;
        // All three events share the one handler, so any of them refreshes all objectives.
        M3Model.instance.eventCombatRounds += UpdateObjectives;
        M3Model.instance.eventDamageTotal += UpdateObjectives;
    }

    public virtual void OnDestroy() {
        Mgr<TrophyMgr>.inst.eventTrophyUnlocked -= UpdateObjectives;
        M3Model.instance.eventCombatRounds -= UpdateObjectives;
        M3Model.instance.eventDamageTotal -= UpdateObjectives;
    }

    /// <summary>
    /// Each event starts a new coroutine, so several refreshes can overlap and each writes the same
    /// labels.
    /// </summary>
    public virtual void UpdateObjectives (EventData kEvent) {
        StartCoroutine(JobUpdateObjectives());
    }

    /// <summary>
    /// A null objective is skipped and its labels keep what they had.
    /// </summary>
    protected virtual IEnumerator JobUpdateObjectives () {
        M3LevelData currLevel = M3Model.instance.GetCurrentLevel();
        M3TrophyData objective1 = currLevel.kObjective1;
        M3TrophyData objective2 = currLevel.kObjective2;
        M3TrophyData objective3 = currLevel.kObjective3;

        if (objective1 != null) {
            // The waits of one frame spread the label updates over frames instead of doing them
            // all at once.
            yield return null;
            txtObjective1.text = objective1.GetTranslatedText();
            if (objective1.IsUnlocked()) {
                yield return null;
                // The star is only ever set to lit here and never set back.
                Star1.spriteName = "star_Lit";
            }

            yield return null;
            txtProgress1.text = objective1.ProgressText();
        }

        if (objective2 != null) {
            yield return null;
            txtObjective2.text = objective2.GetTranslatedText();
            if (objective2.IsUnlocked()) {
                yield return null;
                Star2.spriteName = "star_Lit";
            }

            yield return null;
            txtProgress2.text = objective2.ProgressText();
        }

        if (objective3 != null) {
            yield return null;
            txtObjective3.text = objective3.GetTranslatedText();
            if (objective3.IsUnlocked()) {
                yield return null;
                Star3.spriteName = "star_Lit";
            }

            yield return null;
            txtProgress3.text = objective3.ProgressText();
        }
    }
}
