/*
 * Receives a daily reward result, grants the named reward to the player and shows its name.
 * ShowReward only logs the consecutive count, and a failed reward changes nothing.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class DailyRewardDialogX : RBPopup {
	public UILabel txtHelp;
	public UILabel txtReward;
	public UIAnimations animations;
	
	public override void Awake(){
	}

    public override void Start () {
        base.Start ();
        Hide();
    }

    public override void OnDestroy () {
    }

	public override void ShowReward (int consecutive, string pending) {
        Debug.LogWarning("Daily rewards are currently being ignored - you have " + consecutive);
    }

    /// <summary>
    /// Only a result with a "reward" table goes any further; a null result or one without that
    /// table leaves the player and the label untouched.
    /// </summary>
    public override void OnRewardSuccess ( Hashtable results ) {
        if ( results != null ) {
            Hashtable reward = results["reward"] as Hashtable;
            if ( reward != null ) {
				string val = reward["name"] as string;
                M3Model.instance.GrantReward ( val );
				// The save is forced right after the grant, so the reward is stored before the
				// label is updated.
				M3Model.instance.m_kPlayer.ForceSave();
				txtReward.text = val;
            }
        }
	}

    public override void OnRewardFail ( string error ) {
	}

    /// <summary>
    /// Hide is called 0.5 seconds after ClearScreen starts.
    /// </summary>
    public override void Close () {
		animations.ClearScreen();
		Invoke("Hide", 0.5f);
	}

    public override void OnCancel (EventData kEvent) {
		Close();
	}
}
