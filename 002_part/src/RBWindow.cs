using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the scenes and of the pages of the hub (MasterUIScene). A page is known to the hub by
/// its page name. The hub shows a page with OpenScene: the page becomes active, takes the
/// navigation (ShowScene), and runs StartScene the first time and RestartScene every time after.
/// CloseScene hides it again. The page stack (PushPage/PopPage) is static, so a page pushed before
/// a scene load is still there to go back to in the next scene.
/// </summary>
[System.Serializable]
public class RBWindow : MonoBehaviour
{
	/// <summary>
	/// Pages remembered to go back to, last pushed on top. Static, so it survives scene loads.
	/// </summary>
	[NonSerialized]
	protected static List<SceneName> s_aPageStack = new List<SceneName>();

	/// <summary>
	/// The page this window is. Pages set it in their constructor; a page without one (an empty
	/// subclass or a plain RBWindow) takes it from the inspector.
	/// </summary>
	[SerializeField]
	protected SceneName m_sPageName = SceneName.NONE;

	/// <summary>
	/// StartScene has been run by the hub; the next opening runs RestartScene.
	/// </summary>
	protected bool m_bStarted;

	/// <summary>
	/// The window is the one on screen: opened by the hub and not closed since, or a scene of its
	/// own.
	/// </summary>
	protected bool m_bOpen;

	public RBWindow()
	{
	}

	// engine //////////////////////////////////////////////////

	public virtual void Awake()
	{
	}

	/// <summary>
	/// A window that no hub holds is a scene of its own and is on screen from the start. Pages of
	/// the hub stay closed until the hub opens them.
	/// </summary>
	public virtual void Start()
	{
		if (GetComponentInParent<MasterUIScene>() == null) m_bOpen = true;
	}

	public virtual void OnDestroy()
	{
		m_bOpen = false;
	}

	protected virtual void Update()
	{
	}

	// page ////////////////////////////////////////////////////

	public SceneName GetPageName()
	{
		return m_sPageName;
	}

	public bool IsOpen()
	{
		return m_bOpen;
	}

	public bool IsStarted()
	{
		return m_bStarted;
	}

	/// <summary>
	/// Called by the hub to show this page: activates it, gives it the navigation, then runs
	/// StartScene the first time and RestartScene after. StartScene runs before the page's own
	/// Start when the page was inactive until now.
	/// </summary>
	public void OpenScene()
	{
		gameObject.SetActive(true);
		m_bOpen = true;
		ShowScene();
		if (!m_bStarted)
		{
			m_bStarted = true;
			StartScene();
		}
		else
		{
			RestartScene();
		}
	}

	/// <summary>
	/// First showing of the page. Plays the page's animated elements in.
	/// </summary>
	public virtual void StartScene()
	{
		PlayScreen();
	}

	/// <summary>
	/// Every later showing of the page. Plays back in the elements that ClearScreen sent out.
	/// </summary>
	protected virtual void RestartScene()
	{
		PlayScreen();
	}

	/// <summary>
	/// The page takes the input: its OnNavigation becomes the root of the navigation stack, which
	/// drops whatever the page before it had pushed. Pages that push their own handler override it.
	/// </summary>
	public virtual void ShowScene()
	{
		if (Mgr<InputMgr>.inst != null)
			Mgr<InputMgr>.inst.RootNavigation(InputDialog.RBWINDOW, CallableWrapper.From(OnNavigation));
	}

	/// <summary>
	/// The page is left. Pages close their own dialogs first and call this last; it hides the page.
	/// </summary>
	public virtual void CloseScene()
	{
		m_bOpen = false;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Navigation keys while the page has the input: cancel goes back to the page before.
	/// </summary>
	public virtual void OnNavigation(InputNavigation navigation)
	{
		if (navigation == InputNavigation.CANCEL && MasterUIScene.inst != null)
			MasterUIScene.inst.GoBack();
	}

	/// <summary>
	/// Sends the page's animated elements (its UIAnimations) back out before the page is left.
	/// </summary>
	public virtual void ClearScreen()
	{
		foreach (UIAnimations kAnimations in GetComponentsInChildren<UIAnimations>())
			kAnimations.ClearScreen();
	}

	/// <summary>
	/// Brings the page's animated elements in (the counterpart of ClearScreen). Hidden dialogs of
	/// the page are inactive and are left alone.
	/// </summary>
	public void PlayScreen()
	{
		foreach (UIAnimations kAnimations in GetComponentsInChildren<UIAnimations>())
			kAnimations.BeginSequence();
	}

	// page stack //////////////////////////////////////////////

	/// <summary>
	/// Remembers this page to come back to, e.g. before going to the store or the region select.
	/// </summary>
	public void PushPage()
	{
		if (m_sPageName != SceneName.NONE) s_aPageStack.Add(m_sPageName);
	}

	/// <summary>
	/// Takes the last remembered page off the stack and returns it; the map when none is left.
	/// </summary>
	public static SceneName PopPage()
	{
		if (s_aPageStack.Count == 0) return SceneName.MAP;
		SceneName sPage = s_aPageStack[s_aPageStack.Count - 1];
		s_aPageStack.RemoveAt(s_aPageStack.Count - 1);
		return sPage;
	}

	public static int GetPageCount()
	{
		return s_aPageStack.Count;
	}

	public static void ClearPages()
	{
		s_aPageStack.Clear();
	}
}
