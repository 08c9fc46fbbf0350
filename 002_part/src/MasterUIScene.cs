using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hub of the scene "MasterUIScene": it holds the pages (map, store, upgrade, social, voucher,
/// options ...) and the sub-navigation bar, and shows one page at a time. The scene that loads
/// the hub says where to start with the statics kStartScene and bShowSubnav; the hub reads them
/// once, one frame after the load (when every page and the bar have run their Start), and then
/// finishes the level load with LoadingMgr.Activated().
/// </summary>
[System.Serializable]
public class MasterUIScene : MonoBehaviour
{
	[NonSerialized]
	public static MasterUIScene inst;

	/// <summary>
	/// Page the next loaded hub opens on. Read once by that hub and set back to the map, so a
	/// later load that does not set it opens on the map.
	/// </summary>
	[NonSerialized]
	public static SceneName kStartScene = SceneName.MAP;

	/// <summary>
	/// Whether the next loaded hub shows the sub-navigation bar. Read once and set back to true.
	/// </summary>
	[NonSerialized]
	public static bool bShowSubnav = true;

	/// <summary>
	/// The page on screen.
	/// </summary>
	public SceneName kCurrSceneName = SceneName.NONE;

	public StoreScene kStoreScene;
	public Subnav kNavPanel;
	public QuitConfirmation kQuitConfirmation;
	public LogoutConfirmation kLogoutConfirmation;

	/// <summary>
	/// The dialog shown once per session on the first visit of the map (the daily quests).
	/// </summary>
	public DailyQuestDialog kFirstDialog;

	/// <summary>
	/// The pages; when left empty, the pages below the hub.
	/// </summary>
	public RBWindow[] kPages;

	protected List<RBWindow> m_aPages = new List<RBWindow>();
	protected RBWindow m_kCurrPage;

	public MasterUIScene()
	{
	}

	// engine //////////////////////////////////////////////////

	public virtual void Awake()
	{
		inst = this;
		CollectPages();
		if (kStoreScene == null) kStoreScene = FindPage(SceneName.STORE) as StoreScene;
		if (kNavPanel == null) kNavPanel = FindInChildren<Subnav>();
		if (kQuitConfirmation == null) kQuitConfirmation = FindInChildren<QuitConfirmation>();
		if (kLogoutConfirmation == null) kLogoutConfirmation = FindInChildren<LogoutConfirmation>();
		if (kFirstDialog == null) kFirstDialog = FindInChildren<DailyQuestDialog>();
	}

	public virtual void Start()
	{
		// Dialogs and navigation of the scene before (e.g. the pause menu of the level) are gone.
		if (Mgr<InputMgr>.inst != null)
		{
			Mgr<InputMgr>.inst.ClearDialogStack();
			Mgr<InputMgr>.inst.ClearNavigation();
		}
		StartCoroutine(JobStartScene());
	}

	public virtual void OnDestroy()
	{
		if (inst == this) inst = null;
	}

	protected virtual IEnumerator JobStartScene()
	{
		// One frame, so the pages and the bar have run their Start (the bar shows its buttons
		// there, and some pages set their page name there).
		yield return null;

		SceneName kScene = kStartScene;
		bool bSubnav = bShowSubnav;
		kStartScene = SceneName.MAP;
		bShowSubnav = true;

		if (bSubnav) TurnOnSubnav();
		else TurnOffSubnav();

		RBWindow kStart = FindPage(kScene);
		if (kStart == null)
		{
			Debug.LogWarning("MasterUIScene: no page " + kScene + ", starting on the map");
			kScene = SceneName.MAP;
			kStart = FindPage(kScene);
		}
		foreach (RBWindow kPage in m_aPages)
		{
			if (kPage != kStart && !kPage.IsOpen()) kPage.gameObject.SetActive(false);
		}
		GoToScene(kScene);

		if (BootMgr.inst != null && Mgr<LoadingMgr>.inst != null)
			yield return StartCoroutine(LoadingMgr.Activated());
		if (Mgr<SoundMgr>.inst != null)
			Mgr<SoundMgr>.inst.PlayMusic("Menu", true);
	}

	// pages ///////////////////////////////////////////////////

	protected virtual void CollectPages()
	{
		m_aPages.Clear();
		RBWindow[] aPages = (kPages != null && kPages.Length > 0) ? kPages : GetComponentsInChildren<RBWindow>(true);
		foreach (RBWindow kPage in aPages)
		{
			if (kPage != null && !m_aPages.Contains(kPage)) m_aPages.Add(kPage);
		}
	}

	/// <summary>
	/// The page of that name: one of the hub's pages, else a page of that name elsewhere in the
	/// scene (which the hub then keeps).
	/// </summary>
	public virtual RBWindow FindPage(SceneName kScene)
	{
		if (kScene == SceneName.NONE) return null;
		RBWindow kFound = HeldPage(kScene);
		if (kFound != null) return kFound;
		CollectPages();
		kFound = HeldPage(kScene);
		if (kFound != null) return kFound;
		foreach (RBWindow kPage in FindObjectsOfType<RBWindow>())
		{
			if (kPage.GetPageName() == kScene)
			{
				m_aPages.Add(kPage);
				return kPage;
			}
		}
		return null;
	}

	/// <summary>
	/// The page of that name among the pages the hub holds.
	/// </summary>
	protected RBWindow HeldPage(SceneName kScene)
	{
		foreach (RBWindow kPage in m_aPages)
		{
			if (kPage != null && kPage.GetPageName() == kScene) return kPage;
		}
		return null;
	}

	/// <summary>
	/// The first component of that type below the hub, hidden ones included.
	/// </summary>
	protected T FindInChildren<T>() where T : Component
	{
		T[] aFound = GetComponentsInChildren<T>(true);
		return aFound.Length > 0 ? aFound[0] : null;
	}

	public RBWindow GetCurrentPage()
	{
		return m_kCurrPage;
	}

	/// <summary>
	/// Leaves the page on screen (CloseScene) and shows the target page (StartScene the first
	/// time, RestartScene after). Going to the page already on screen shows it afresh.
	/// </summary>
	public virtual void GoToScene(SceneName kScene)
	{
		RBWindow kPage = FindPage(kScene);
		if (kPage == null)
		{
			// The page on screen stays; its elements come back in if the bar had sent them out.
			Debug.LogWarning("MasterUIScene.GoToScene: no page " + kScene);
			if (m_kCurrPage != null && m_kCurrPage.IsOpen()) m_kCurrPage.PlayScreen();
			return;
		}
		if (m_kCurrPage != null && m_kCurrPage.IsOpen()) m_kCurrPage.CloseScene();
		m_kCurrPage = kPage;
		kCurrSceneName = kScene;
		kPage.OpenScene();
	}

	/// <summary>
	/// Back to the page last pushed (RBWindow.PushPage), or to the map.
	/// </summary>
	public virtual void GoBack()
	{
		GoToScene(RBWindow.PopPage());
	}

	/// <summary>
	/// A page chosen on the navigation bar (or a page returning to one of the bar's pages): the
	/// pages remembered to go back to are dropped.
	/// </summary>
	public virtual void SubnavSelected(SceneName kScene)
	{
		if (FindPage(kScene) != null) RBWindow.ClearPages();
		GoToScene(kScene);
	}

	/// <summary>
	/// Sends the animated elements of the page on screen out, before the bar changes the page.
	/// </summary>
	public virtual void ClearScreen()
	{
		if (m_kCurrPage != null) m_kCurrPage.ClearScreen();
	}

	// navigation bar //////////////////////////////////////////

	public virtual void TurnOnSubnav()
	{
		if (kNavPanel == null) return;
		kNavPanel.gameObject.SetActive(true);
		kNavPanel.ShowButtons();
	}

	public virtual void TurnOffSubnav()
	{
		if (kNavPanel == null) return;
		kNavPanel.HideButtons();
	}

	// dialogs /////////////////////////////////////////////////

	/// <summary>
	/// Shows the daily quests the first time in the session the map asks for it (and only when
	/// there are quests). Returns whether it did.
	/// </summary>
	public virtual bool ShowFirstDialog()
	{
		DailyQuestDialog kDialog = GetFirstDialog();
		if (kDialog == null || !DailyQuestDialog.bFirst || kDialog.IsVisible()) return false;
		string[] aQuests = M3Model.instance != null ? M3Model.instance.GetDailyQuestList() : null;
		if (aQuests == null || aQuests.Length == 0) return false;
		kDialog.ShowDailyQuest();
		return true;
	}

	public virtual void HideFirstDialog()
	{
		DailyQuestDialog kDialog = GetFirstDialog();
		if (kDialog != null && kDialog.IsVisible()) kDialog.HideDailyQuest();
	}

	protected virtual DailyQuestDialog GetFirstDialog()
	{
		return kFirstDialog != null ? kFirstDialog : DailyQuestDialog.inst;
	}

	public virtual void ShowQuitConfirmation()
	{
		if (kQuitConfirmation != null) kQuitConfirmation.ShowQuit();
		else Debug.LogWarning("MasterUIScene: no QuitConfirmation");
	}

	public virtual void ShowLogoutConfirmation()
	{
		if (kLogoutConfirmation != null) kLogoutConfirmation.ShowLogoutConfirm();
		else Debug.LogWarning("MasterUIScene: no LogoutConfirmation");
	}
}
