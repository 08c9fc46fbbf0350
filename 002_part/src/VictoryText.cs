/*
 * Animates a victory label: it pops in with an elastic scale tween and shrinks away before being
 * deactivated.
 */
using UnityEngine;

[System.Serializable]
public class VictoryText : MonoBehaviour
{
    protected Vector3 startLocalScale;

    public virtual void Start () {
        // The scale set in the scene is recorded before hiding; if ShowVictoryText ran before
        // Start, it would tween toward a zero scale.
        startLocalScale = this.gameObject.transform.localScale;
        HideVictoryText();
    }

    public virtual void ShowVictoryText () {
        gameObject.SetActive(true);
        // The tween starts from one tenth scale and reaches the recorded scale in 0.5 seconds.
        this.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        iTween.ScaleTo(this.gameObject, iTween.Hash("scale", startLocalScale, "time", 0.5f, "easeType", "easeOutElastic"));
    }

    public virtual void CloseVictoryText () {
        // After the 0.2 second shrink, iTween calls HideVictoryText by name on this object.
        iTween.ScaleTo(this.gameObject, iTween.Hash("scale", new Vector3(0.01f, 0.01f, 0.01f), "time", 0.2f, "oncomplete", "HideVictoryText"));
    }

    public virtual void HideVictoryText () {
        gameObject.SetActive(false);
    }
}
