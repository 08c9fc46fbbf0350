/*
 * Voucher popup shown from the end of level dialog. It registers with the input manager while open
 * and reports back to that dialog when it closes.
 */
using UnityEngine;

[System.Serializable]
public class VoucherDialog : MonoBehaviour
{
    public EndOfLevelDialog m_kEndOfLevel;
    public UILabel txtDesc;
    public UILabel txtHdr;

    public virtual void Start () {
        HideDialog();
    }

    public virtual void HideDialog () {
        this.gameObject.SetActive(false);
    }

    public virtual void ShowDialog () {
        // OnClose is registered as the UNLOCK_VOUCHER close callback, so the input manager can
        // close it too.
        Mgr<InputMgr>.inst.PushDialog(InputDialog.UNLOCK_VOUCHER, CallableWrapper.From(OnClose));

        this.gameObject.SetActive(true);
        // The texts are looked up again each time the dialog opens.
        txtDesc.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherDialogDesc");
        txtHdr.text = Mgr<LocalizationMgr>.inst.StringLookup("voucherDialogHdr");
    }

    /// <summary>
    /// The dialog is popped from input before hiding, and the end of level dialog is notified last.
    /// </summary>
    public virtual void OnClose () {
        Mgr<InputMgr>.inst.PopDialog(InputDialog.UNLOCK_VOUCHER);

        HideDialog();
        m_kEndOfLevel.CloseVoucherDialog();
    }
}
