/*
 * Shows a localized no-stamina popup whose box grows in from a tenth of its size. While active, it
 * refreshes a countdown every frame from the model's next-stamina value. When that value turns
 * negative, it shrinks the box and deactivates itself through the tween's completion callback.
 * Start hides it, so it waits inactive until ShowNoStaminaDialog is called.
 */
using System;
using Boo.Lang;
using UnityEngine;

[Serializable]
public class NoStaminaDialog : MonoBehaviour
{
    public UILabel txtTitle;
    public UILabel txtMain;
    public UILabel txtTimer;
    public Transform kBox;

    public NoStaminaDialog()
    {
    }

    public virtual void Start()
    {
        HideNoStaminaDialog();
    }

    public virtual void ShowNoStaminaDialog()
    {
        gameObject.SetActive(true);
        txtTitle.text = Mgr<LocalizationMgr>.inst.StringLookup("mapNoStaminaDialogTitle");
        txtMain.text = Mgr<LocalizationMgr>.inst.StringLookup("mapNoStaminaDialogText");
        // "0:00" is only a placeholder; Update overwrites it on the next frame.
        txtTimer.text = Mgr<LocalizationMgr>.inst.StringLookup("mapStaminaNext", new Hash
        {
            {
                "timer",
                "0:00"
            }
        });
        kBox.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        // Centres the dialog on its parent in x and y and leaves z unchanged.
        Vector3 localPosition = gameObject.transform.localPosition;
        localPosition.x = 0f;
        gameObject.transform.localPosition = localPosition;
        Vector3 localPosition2 = gameObject.transform.localPosition;
        localPosition2.y = 0f;
        gameObject.transform.localPosition = localPosition2;
        iTween.ScaleTo(kBox.gameObject, iTween.Hash("scale", new Vector3(1f, 1f, 1f), "time", 0.3f, "easeType", "easeOutQuad"));
    }

    public virtual void Update()
    {
        int nextStamina = M3Model.instance.GetNextStamina();
        // Zero still shows a timer; only a negative value closes the dialog.
        if (nextStamina >= 0)
        {
            txtTimer.text = TimeUtils.DurationToString(nextStamina);
        }
        else
        {
            CloseNoStaminaDialog();
        }
    }

    public virtual void CloseNoStaminaDialog()
    {
        // iTween calls HideNoStaminaDialog by name on this gameObject once the 0.3 s shrink ends.
        iTween.ScaleTo(kBox.gameObject, iTween.Hash("scale", new Vector3(0.01f, 0.01f, 0.01f), "time", 0.3f, "easeType", "easeOutQuad", "oncomplete", "HideNoStaminaDialog", "oncompletetarget", gameObject));
    }

    public virtual void HideNoStaminaDialog()
    {
        gameObject.SetActive(false);
    }
}
