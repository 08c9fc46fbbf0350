using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the popups. A popup is visible while its object is active: Show activates it, Hide
/// deactivates it. Every popup hides itself at the end of its Start, so it is in the scene active
/// and hidden once started; a Show that comes before the Start (the popup was inactive until then)
/// is kept, and the Start's own Hide is skipped.
/// </summary>
[System.Serializable]
public class RBPopup : MonoBehaviour
{
	protected bool m_bStarted;

	/// <summary>
	/// Show was called before Start ran; the Hide at the end of that Start must not undo it.
	/// </summary>
	protected bool m_bShowBeforeStart;

	/// <summary>
	/// Frame of the Start, so only a Hide from within the Start is skipped.
	/// </summary>
	protected int m_iStartFrame = -1;

	public RBPopup()
	{
	}

	// engine //////////////////////////////////////////////////

	public virtual void Awake()
	{
	}

	public virtual void Start()
	{
		m_bStarted = true;
		m_iStartFrame = Time.frameCount;
	}

	public virtual void OnDestroy()
	{
	}

	// visibility //////////////////////////////////////////////

	public virtual void Show()
	{
		// A pending delayed hide ("Invoke Hide" of an earlier close) must not hide the new showing.
		CancelInvoke("Hide");
		if (!m_bStarted) m_bShowBeforeStart = true;
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Also reached by name through Invoke("Hide", t), so it must stay parameterless. Safe when
	/// already hidden.
	/// </summary>
	public virtual void Hide()
	{
		if (m_bShowBeforeStart && m_iStartFrame == Time.frameCount)
		{
			m_bShowBeforeStart = false;
			return;
		}
		m_bShowBeforeStart = false;
		if (gameObject.activeSelf) gameObject.SetActive(false);
	}

	public bool IsVisible()
	{
		return gameObject.activeSelf;
	}

	// closing /////////////////////////////////////////////////

	/// <summary>
	/// Closes the popup the way its close button does.
	/// </summary>
	public virtual void Close()
	{
		OnClose();
	}

	/// <summary>
	/// The close button. Popups that play a closing animation override it and hide later.
	/// </summary>
	public virtual void OnClose()
	{
		Hide();
	}

	/// <summary>
	/// A cancel event (e.g. M3Model.eventCancelFirstTime) closes the popup.
	/// </summary>
	public virtual void OnCancel(EventData kEvent)
	{
		Close();
	}

	/// <summary>
	/// Navigation keys while the popup has the input: cancel closes it.
	/// </summary>
	public virtual void OnNavigation(InputNavigation navigation)
	{
		if (navigation == InputNavigation.CANCEL) Close();
	}

	/// <summary>
	/// The buttons (escape, the Vita back button) intercepted while the popup is up, through the
	/// handler a popup pushes with InputMgr.PushDialog. By default they close the popup.
	/// </summary>
	protected virtual void OnInterceptButtons()
	{
		OnClose();
	}

	/// <summary>
	/// Routes the intercepted buttons to OnInterceptButtons until PopDialog(name).
	/// </summary>
	protected void InterceptButtons(InputDialog name)
	{
		if (Mgr<InputMgr>.inst != null)
			Mgr<InputMgr>.inst.PushDialog(name, CallableWrapper.From(OnInterceptButtons));
	}

	#region Members of single pages
	// Declared here so that the pages override them; the base does nothing.

	public virtual void ShowDialog() {}
	public virtual void ShowError(string error) {}
	public virtual void ShowReward(int consecutive, string pending) {}
	public virtual void OnRewardSuccess( Hashtable results ) {}
	public virtual void OnRewardFail( string error ) {}
	public virtual void ShowLogoutConfirm() {}
	public virtual void OnLogout() {}
	public virtual void ShowQuit() {}

	#endregion
}
