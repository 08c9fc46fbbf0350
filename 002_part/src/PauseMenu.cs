/*
 * Pause menu that fills in the level name, turn count and up to three objectives with progress and
 * lit stars, then moves itself on or off screen. It listens for level completion and afterwards
 * hides and will not reopen. The restart sub-menu pushes a RESTART dialog entry with RestartCancel
 * as its cancel callback and picks its text from the player's stamina state. Confirming either
 * restarts through the scene or sends the player to the store. HideMenu tells the scene the menu
 * closed once ShowMenu has supplied a scene.
 */
using System;

using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable()]
public class PauseMenu : MonoBehaviour
{
	/// <summary>
	/// Set on every ShowMenu call. HideMenu notifies it only when it is non-null, so the hide from
	/// Start notifies nobody.
	/// </summary>
	protected SceneGame m_sceneGame;
	public UILabel txtObjective1;
	public UILabel txtObjective2;
	public UILabel txtObjective3;
	public UILabel txtProgress1;
	public UILabel txtProgress2;
	public UILabel txtProgress3;
	public UILabel txtLevel;
	public UILabel txtTurnCount;
	public UISprite Star1;
	public UISprite Star2;
	public UISprite Star3;
	public Transform restartSubMenu;
	public UILabel txtRestartConfirm;
	public UILabel txtRestartConfirmButton;
	public UILabel txtRestartNoButton;
	/// <summary>
	/// Set by the level-completed event. Once it is true, ShowMenu stores the scene but shows
	/// nothing.
	/// </summary>
	protected bool bLevelIsOver;
	
	protected virtual void Start()
	{
		HideMenu();
		bLevelIsOver = false;
		// Paired with the unsubscribe in OnDestroy, and it needs M3Model.instance to exist by
		// Start.
		M3Model.instance.eventLevelCompleted += LevelIsOver;
	}
	
	protected virtual void OnDestroy()
	{
		M3Model.instance.eventLevelCompleted -= LevelIsOver;
	}
	
	protected virtual void LevelIsOver( EventData kEvent )
	{
		bLevelIsOver = true;
		// Deactivates directly rather than through HideMenu, so the scene's MenuClosed is not
		// called here.
		if (gameObject.activeSelf)
		{
			gameObject.SetActive(false);
		}
	}
	
	protected virtual void DisableMenu()
	{
	}
	
	virtual public void HideMenu()
	{
		// Parks the object at world x 1200 before deactivating. ShowMenu later resets local x and
		// y to 0 to bring it back.
		var hideX = 1200;
		var pos = gameObject.transform.position;
		pos.x = hideX;
		gameObject.transform.position = pos;
		gameObject.SetActive(false);
		if (m_sceneGame != null)
		{
			m_sceneGame.MenuClosed();
		}
	}
	
	virtual public void ShowMenu( SceneGame sceneGame )
	{
		m_sceneGame = sceneGame;
		// The scene is stored before this early return, so OnRestartConfirm still has a scene to
		// call.
		if (bLevelIsOver)
		{
			return;
		}
		// Reopening the menu always starts with the restart sub-menu closed.
		HideRestartSubMenu();
		var kCurLevel = M3Model.instance.GetCurrentLevel();
		var combat = M3Model.instance.GetCombat();
		var count = combat.GetRounds();
		txtLevel.text = kCurLevel.GetName();
		txtTurnCount.text = Mgr<LocalizationMgr>.inst.StringLookup("pauseTurnCounter",new Hash { { "turnNum",count } });
		var trophy1 = kCurLevel.kObjective1;
		var trophy2 = kCurLevel.kObjective2;
		var trophy3 = kCurLevel.kObjective3;
		if (trophy1 != null)
		{
			txtObjective1.text = trophy1.GetTranslatedText();
			if (trophy1.IsUnlocked())
			{
				// Stars are only switched to lit here, and nothing in this class sets them back to
				// unlit.
				Star1.spriteName = "star_Lit";
			}
			txtProgress1.text = trophy1.ProgressText();
		}
		if (trophy2 != null)
		{
			txtObjective2.text = trophy2.GetTranslatedText();
			if (trophy2.IsUnlocked())
			{
				Star2.spriteName = "star_Lit";
			}
			txtProgress2.text = trophy2.ProgressText();
		}
		if (trophy3 != null)
		{
			txtObjective3.text = trophy3.GetTranslatedText();
			if (trophy3.IsUnlocked())
			{
				Star3.spriteName = "star_Lit";
			}
			txtProgress3.text = trophy3.ProgressText();
		}
		var hideX = 0;
		var pos = gameObject.transform.localPosition;
		pos.x = hideX;
		gameObject.transform.localPosition = pos;
		var originY = 0;
		pos = gameObject.transform.localPosition;
		pos.y = originY;
		gameObject.transform.localPosition = pos;
		gameObject.SetActive(true);
	}
	
	virtual public void RestartButton()
	{
		ShowRestartSubMenu();
	}
	
	/// <summary>
	/// The pushed dialog entry uses RestartCancel as its cancel callback, and RestartCancel pops
	/// the same RESTART entry. Infinite stamina and a rental both show the free-restart text.
	/// Enough stamina shows the cost, and otherwise the text offers the store.
	/// </summary>
	protected virtual void ShowRestartSubMenu()
	{
		Mgr<InputMgr>.inst.PushDialog(InputDialog.RESTART,new CallableAction(RestartCancel));
		restartSubMenu.gameObject.SetActive(true);
		var stamina = M3Model.instance.GetCurrentLevel().requiredStamina;
		M3Model.instance.GetNextStamina();
		if (M3Model.instance.HasInfiniteStamina())
		{
			txtRestartConfirm.text = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuRestartFreeConfirm",new Hash { { "stamina",stamina } });
			txtRestartConfirmButton.text = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuRestartOk");
		}
		else if (M3Model.instance.m_kPlayer.m_rentalStamina.HasRental())
		{
			txtRestartConfirm.text = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuRestartFreeConfirm",new Hash { { "stamina",stamina } });
			txtRestartConfirmButton.text = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuRestartOk");
		}
		else if (M3Model.instance.HasStamina(stamina))
		{
			txtRestartConfirm.text = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuRestartConfirm",new Hash { { "stamina",stamina } });
			txtRestartConfirmButton.text = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuRestartOk");
		}
		else
		{
			txtRestartConfirm.text = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuRestartNoStamina",new Hash { { "stamina",stamina } });
			txtRestartConfirmButton.text = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuRestartStore");
		}
		txtRestartNoButton.text = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuRestartCancel");
	}
	
	/// <summary>
	/// Decides by HasStamina alone. With enough stamina it clears the dialog stack and restarts
	/// through the scene; otherwise it goes to the store, which matches the store button label.
	/// </summary>
	virtual public void OnRestartConfirm()
	{
		var stamina = M3Model.instance.GetCurrentLevel().requiredStamina;
		if (M3Model.instance.HasStamina(stamina))
		{
			Mgr<InputMgr>.inst.ClearDialogStack();
			m_sceneGame.RestartButton();
		}
		else
		{
			m_sceneGame.GoToStore();
		}
	}
	
	virtual public void RestartCancel()
	{
		Mgr<InputMgr>.inst.PopDialog(InputDialog.RESTART);
		HideRestartSubMenu();
	}
	
	protected virtual void HideRestartSubMenu()
	{
		restartSubMenu.gameObject.SetActive(false);
	}
}
