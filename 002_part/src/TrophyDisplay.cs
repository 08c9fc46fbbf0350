/*
 * Fills one trophy row. The title and description are localized with the required count passed as
 * "required". The points label shows the trophy's points once it is unlocked and otherwise shows
 * progress as a percentage.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class TrophyDisplay : MonoBehaviour
{
    public UILabel txtPoints;

    public UILabel txtName;

    public UILabel txtDetails;

    public Match3Sprite icon;

    public virtual void Set(M3TrophyData trophy)
    {
        var args = new Hashtable{{"required", trophy.GetRequired()}};
        txtName.text = Mgr<LocalizationMgr>.inst.StringLookup(trophy.GetTitleText(), args);
        var kText = Mgr<LocalizationMgr>.inst.StringLookup(trophy.GetText(), args);
        txtDetails.text = kText;
        if (trophy.IsUnlocked())
        {
            txtPoints.text = trophy.GetPoints().ToString();
        }
        else
        {
            // Floored, so 3 of 8 recorded gives 37.5 and shows 37%.
            var percent = (int)Mathf.Floor(100f * trophy.GetRecorded() / trophy.GetRequired());
            txtPoints.text = percent + "%";
        }
    }
}
