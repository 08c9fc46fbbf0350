/*
 * Plays the end-of-level star sequence. ShowStars fills the three objective labels from the
 * current combat level, hides them and sets every star unlit, then starts StartScreenAnimations.
 * That coroutine pops the three stars in 0.2 seconds apart and, after another second, starts
 * NextObjective. NextObjective and AnimateObjective then call each other through a one-second
 * Invoke, revealing one objective at a time and lighting its star if the level earned it. After
 * the third objective the dialog shows the continue button.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class StarsDialog : MonoBehaviour {
	public EndOfLevelDialog m_kEndOfLevel;
	public UISprite Star1;
	public UISprite Star2;
	public UISprite Star3;
	public UILabel txtObjective1;
	public UILabel txtObjective2;
	public UILabel txtObjective3;
	public ParticleSystem starParticle1;
	public ParticleSystem starParticle2;
	public ParticleSystem starParticle3;
	/// <summary>
	/// Index of the next objective to reveal, 0 to 2; at 3 the sequence ends.
	/// </summary>
	protected int m_kObjCounter;
	protected List<GameObject> m_kObjectiveList;
	protected List<GameObject> m_kStarList;
	
	public virtual void Start() {
		StopParticles(starParticle1);
		StopParticles(starParticle2);
		StopParticles(starParticle3);
	}
	
	public virtual void ShowStars() {
		// Placeholder text stays only if there is no combat or the objective is null.
		txtObjective1.text = "No objective 1 found";
		txtObjective2.text = "No objective 2 found";
		txtObjective3.text = "No objective 3 found";
		var m3Model = M3Model.instance;
		if (m3Model.GetCombat() != null) {
			var level = m3Model.GetCombat().GetLevel();
			if (level.kObjective1 != null) txtObjective1.text = level.kObjective1.GetTranslatedText();
			if (level.kObjective2 != null) txtObjective2.text = level.kObjective2.GetTranslatedText();
			if (level.kObjective3 != null) txtObjective3.text = level.kObjective3.GetTranslatedText();
		}
		txtObjective1.gameObject.SetActive(false);
		txtObjective2.gameObject.SetActive(false);
		txtObjective3.gameObject.SetActive(false);
		Star1.gameObject.SetActive(false);
		Star2.gameObject.SetActive(false);
		Star3.gameObject.SetActive(false);
		Star1.spriteName = "star_unlit";
		Star2.spriteName = "star_unlit";
		Star3.spriteName = "star_unlit";
		StartCoroutine(StartScreenAnimations());
	}
	
	/// <summary>
	/// The lists are built before the first wait, so they exist by the time AnimateObjective
	/// indexes them.
	/// </summary>
	protected virtual IEnumerator StartScreenAnimations() {
		m_kObjCounter = 0;
		m_kObjectiveList = new List<GameObject>();
		m_kObjectiveList.Add(txtObjective1.gameObject);
		m_kObjectiveList.Add(txtObjective2.gameObject);
		m_kObjectiveList.Add(txtObjective3.gameObject);
		m_kStarList = new List<GameObject>();
		m_kStarList.Add(Star1.gameObject);
		m_kStarList.Add(Star2.gameObject);
		m_kStarList.Add(Star3.gameObject);
		yield return new WaitForSeconds(0.2f);
		StarsStart(Star1);
		yield return new WaitForSeconds(0.2f);
		StarsStart(Star2);
		yield return new WaitForSeconds(0.2f);
		StarsStart(Star3);
		// Stars have popped in by 0.6 seconds, and the first objective appears at 1.6 seconds.
		yield return new WaitForSeconds(1);
		NextObjective();
	}

	protected virtual void StarsStart(UISprite kStar) {
		var kEndScale = new Vector3(1, 1, 1);
		kStar.gameObject.SetActive(true);
		// Starts almost invisible so the tween grows the star to full size in 0.2 seconds.
		kStar.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		iTween.ScaleTo(kStar.gameObject, iTween.Hash(new object[]{"scale", kEndScale, "islocal", true, "easetype", "easeOutQuad", "time", 0.2f}));
	}
	
	protected virtual void EndStars() {
		m_kEndOfLevel.ShowContinueButton();
	}
	
	protected virtual void NextObjective() {
		// Counter values 0, 1 and 2 each reveal one objective, and the fourth call ends the
		// sequence, so the continue button comes about three seconds after the first objective.
		if (m_kObjCounter <= 2) { 			AnimateObjective(); 			m_kObjCounter++; 		}
		else EndStars();
	}
	
	protected virtual void AnimateObjective() {
		var kObjective = m_kObjectiveList[m_kObjCounter];
		kObjective.SetActive(true);
		var kLabel = kObjective.GetComponent(typeof(UILabel)) as UILabel;
		// Pale yellow by default; a lit star turns the label white.
		kLabel.color = new Color(1, 1, 0.6f, 1);
		var kStar = m_kStarList[m_kObjCounter];
		var kMidScale = new Vector3(3.5f, 3.5f, 3.5f);
		var kEndScale = new Vector3(1, 1, 1);
		if (IsStarLit(m_kObjCounter)) {
			kStar.GetComponent<UISprite>().spriteName = "star_Lit";
			// Later stars sit further forward and one depth higher: the third star gets z -0.9 and
			// depth 9.
			var fZ = -0.3f*(m_kObjCounter+1);
			var localPosition = kStar.transform.localPosition;
			localPosition.z = fZ;
			kStar.transform.localPosition = localPosition;
			var kStarSprite = kStar.GetComponent(typeof(UISprite)) as UISprite;
			kStarSprite.depth = m_kObjCounter+7;
			// Grows to 3.5 in 0.2 seconds, then the delayed tween shrinks it back to 1 in 0.1
			// seconds.
			iTween.ScaleTo(kStar, iTween.Hash(new object[]{"scale", kMidScale, "islocal", true, "easetype", "easeOutQuad", "time", 0.2f}));
			iTween.ScaleTo(kStar, iTween.Hash(new object[]{"scale", kEndScale, "delay", 0.2f, "islocal", true, "easetype", "easeInQuad", "time", 0.1f}));
			var kLitLabel = kObjective.GetComponent(typeof(UILabel)) as UILabel;
			kLitLabel.color = Color.white;
			var kParticles = starParticle1;
			if (m_kObjCounter == 1) kParticles = starParticle2;
			else if (m_kObjCounter == 2) kParticles = starParticle3;
			BurstParticles(kParticles);
			// Builds names from 1, so the first star plays Star1_Reward.
			var sFx = "Star"+(m_kObjCounter+1)+"_Reward";
			Mgr<SoundMgr>.inst.PlayFx(sFx);
		}
		else Mgr<SoundMgr>.inst.PlayFx("VictoryEmptyStar");
		// Re-enters NextObjective after one second, whether or not the star was lit.
		Invoke("NextObjective", 1);
	}
	
	protected virtual bool IsStarLit(int iStarNum) {
		var currentLevelStars = M3Model.instance.GetCurrentLevelStars();
		// Star indices are 0-based, so the level's star array must hold at least three entries.
		return currentLevelStars[iStarNum];
	}
	
	protected virtual void BurstParticles(ParticleSystem kParticles) {
		kParticles.Emit(50);
	}
	
	protected virtual void StopParticles(ParticleSystem kParticles) {
		kParticles.emissionRate = 0;
		kParticles.Stop();
	}
}
