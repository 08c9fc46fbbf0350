/*
 * Shows voucher progress from the model's voucher code. An empty code means locked with partial
 * progress, "UNLOCKED" gives a full bar, and any other code hides the bar.
 */
using System;
using UnityEngine;

[Serializable]
public class VoucherPanel : MonoBehaviour
{
    public UILabel txtHeader;

    public UISlider progress;

    public virtual void Start()
    {
        string sCode = M3Model.instance.GetVoucherCode();
        if (sCode == string.Empty)
        {
            int TOTAL_LEVELS = 15;
            int total = M3Model.instance.GetUnlockedLevels();
            // Unlocked counts are remapped before dividing by 15: 12 or 13 become 11, and higher
            // counts drop by 2. So 14 gives 12/15 = 0.8.
            if (total == 12 || total == 13) total = 11;
            if (total > 13) total -= 2;
            float fValue = Mathf.Clamp(1f * total / TOTAL_LEVELS, 0, 1);
            txtHeader.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherMainLocked");
            progress.value = fValue;
        }
        else if (sCode == "UNLOCKED")
        {
            txtHeader.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherMainUnlocked");
            progress.value = 1f;
        }
        else
        {
            txtHeader.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherMainEarned");
            progress.transform.gameObject.SetActive(false);
        }
    }
}
