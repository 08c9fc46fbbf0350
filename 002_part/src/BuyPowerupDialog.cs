/*
 * Runs a dialog for buying one consumable powerup with gold. ShowBuyPowerup fills the labels,
 * subscribes to gold and transaction events, and pushes an input dialog whose close action is
 * CloseButton. HideBuyPowerup removes the subscriptions and tells the game scene that the menu
 * closed. A completed store transaction starts a server purchase; its success shows a confirmation
 * that Update hides after a frame countdown, and its failures go to ErrorDialog when one exists.
 */
using UnityEngine;

[System.SerializableAttribute]
public class BuyPowerupDialog : MonoBehaviour 
{
	public UILabel m_kTitle;
	public UILabel m_kDescription;
	public UISprite m_kIcon;
	public UILabel m_kCost;
	public UILabel m_kCount;
	public Transform m_kBuyButton;
	public Transform m_kStoreButton;
	public UILabel m_kCannotBuyText;
	public Transform m_kPurchaseArea;
	public SceneGame m_kGameScene;
	public UILabel m_kPlayerGold;
	public Transform m_kBuyCompleteDialog;
	protected M3ConsumableData m_kItem;
	/// <summary>
	/// Frames left before the confirmation hides; -1 means no countdown is running.
	/// </summary>
	protected int m_iBuyCompleteCounter;		
	/// <summary>
	/// Blocks repeat OnBuy calls until HideBuySuccessMessage clears it.
	/// </summary>
	protected bool bItemPurchased;

	public BuyPowerupDialog ()
	{
	}

	public virtual void Start ()
	{
		// Hiding here also calls MenuClosed, so m_kGameScene must be assigned before Start runs.
		HideBuyPowerup();
		HideBuySuccessMessage();
		bItemPurchased = false;
	}

	public virtual void OnDestroy ()
	{
		HideBuyPowerup();
	}
	
	public virtual void ShowBuyPowerup (M3ConsumableData kInfo)
	{
		Mgr< InputMgr >.inst.PushDialog( InputDialog.BUYPOWERUP, CallableWrapper.From(CloseButton) );
		// Handlers are added on every show and removed in HideBuyPowerup. Showing twice without a
		// hide in between subscribes them twice.
		M3Model.instance.eventStoreTransactionComplete += TransactionDone;
		M3Model.instance.eventGold += OnGold;
		M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN,"BuyPowerupDialog");
		
		m_iBuyCompleteCounter = -1;
		m_kItem = kInfo;
		
		m_kTitle.text = Mgr<LocalizationMgr>.inst.StringLookup(kInfo.m_kPowerup.sId);
		m_kDescription.text = Mgr<LocalizationMgr>.inst.StringLookup((kInfo.m_kPowerup.sId + "_desc"));
		m_kIcon.spriteName = kInfo.m_image;
		m_kCost.text = kInfo.m_cost.ToString();
		
		// A locked item shows only the cannot-buy text and the player's gold, with no buy, store
		// or count controls.
		if( !kInfo.IsUnlocked() )
		{
			m_kCannotBuyText.gameObject.SetActive(true);
			m_kPurchaseArea.gameObject.SetActive(false);
			m_kCannotBuyText.text = Mgr<LocalizationMgr>.inst.StringLookup("cannotBuyPowerup");
			m_kBuyButton.gameObject.SetActive(false);
			m_kStoreButton.gameObject.SetActive(false);
			m_kCount.gameObject.SetActive(false);
			UpdatePlayerGold();
		}
		else
		{
			m_kCount.gameObject.SetActive(true);
			m_kCannotBuyText.gameObject.SetActive(false);
			m_kPurchaseArea.gameObject.SetActive(true);
			UpdateButton();
		}
		
		int START_X = 0;
		Vector3 temp = gameObject.transform.localPosition;
		float tempX = (float)START_X;
		temp.x = (float)tempX;
		gameObject.transform.localPosition = temp;
		
		int START_Y = 0;
		temp = gameObject.transform.localPosition;
		float tempY = (float)START_Y;
		temp.y = (float)tempY;
		gameObject.transform.localPosition = temp;
		
		gameObject.SetActive(true);
	}

	protected virtual void UpdatePlayerGold()
	{
		m_kPlayerGold.text = M3Model.instance.GetGold().ToString();
	}

	protected virtual void UpdateButton()
	{
		UpdatePlayerGold();
		
		m_kCount.text = m_kItem.GetCount().ToString();
		// Gold equal to the cost is enough: with a cost of 100, 100 gold shows the buy button and
		// 99 shows the store button instead.
		if( M3Model.instance.GetGold() >= m_kItem.m_cost )
		{
			m_kBuyButton.gameObject.SetActive(true);
			m_kStoreButton.gameObject.SetActive(false);
		}
		else
		{
			m_kBuyButton.gameObject.SetActive(false);
			m_kStoreButton.gameObject.SetActive(true);
		}
	}

	public virtual void HideBuyPowerup ()
	{
		// Moves to y = 1200 in world space, whereas ShowBuyPowerup resets the local x and y to 0.
		int HIDE_Y = 1200;
		Vector3 temp = gameObject.transform.position;
		float tempY = (float)HIDE_Y;
		temp.y = (float)tempY;
		gameObject.transform.position = temp;
		gameObject.SetActive(false);
		M3Model.instance.eventStoreTransactionComplete -= TransactionDone;
		M3Model.instance.eventGold -= OnGold;
		
		m_kGameScene.MenuClosed();
	}

	public virtual void CloseButton ()
	{
		Mgr< InputMgr >.inst.PopDialog( InputDialog.BUYPOWERUP );
		HideBuyPowerup();
		HideBuySuccessMessage();
		m_kGameScene.ResumeGame();
	}

	public virtual void OnBuy ()
	{
		// The flag stays set after buying, so another purchase has to wait until the success
		// message is hidden or the dialog is closed.
		if(!bItemPurchased)
		{
			bItemPurchased = true;
			M3Model.instance.BuyStoreItem(m_kItem);
			UpdateButton();
		}
	}

	public virtual void OnGold(EventData kEvent)
	{
		UpdateButton();
	}

	public virtual void TransactionDone(EventData kEvent)
	{
		if(gameObject.activeSelf)
		{
			M3TransactionEvent transEvent = kEvent as M3TransactionEvent;
			if(transEvent != null)
			{
				// Only EVENT_ITEM_COMPLETED starts the server purchase; any other sType is used as
				// the localization key for the error text.
				if( transEvent.sType == M3TransactionEvent.EVENT_ITEM_COMPLETED )
					StartCoroutine(M3Server.inst.BuyItem(transEvent.sItemId, CallableWrapper.From(OnStoreSuccess), CallableWrapper.From(OnStoreFailure)));
				else if ((bool)ErrorDialog.inst)
					ErrorDialog.inst.ShowErrorDialog(ErrorDialogCategory.STORE, Mgr< LocalizationMgr >.inst.StringLookup("StoreErrorTitle"), Mgr< LocalizationMgr >.inst.StringLookup(transEvent.sType), CallableWrapper.From(OnErrorClose));
			}
			else if( (bool)ErrorDialog.inst )
				ErrorDialog.inst.ShowErrorDialog(ErrorDialogCategory.STORE, Mgr< LocalizationMgr >.inst.StringLookup("StoreErrorTitle"), Mgr< LocalizationMgr >.inst.StringLookup("StoreErrorGeneric"), CallableWrapper.From(OnErrorClose));
			
			UpdateButton();
		}
	}

	protected virtual void OnErrorClose()
	{
		return;
	}

	protected virtual void OnStoreSuccess()
	{
		ShowBuySuccessMessage();
	}

	protected virtual void OnStoreFailure(string error)
	{
		if( (bool)ErrorDialog.inst ) ErrorDialog.inst.ShowErrorDialog(ErrorDialogCategory.STORE,
		                                                              Mgr< LocalizationMgr >.inst.StringLookup("StoreErrorTitle"),
		                                                              Mgr< LocalizationMgr >.inst.StringLookup(error), CallableWrapper.From(OnErrorClose));
	}
	
	
	
	
	protected virtual void HideBuySuccessMessage()
	{
		m_iBuyCompleteCounter = -1;
		m_kBuyCompleteDialog.gameObject.SetActive(false);
		bItemPurchased = false;
	}

	public virtual void ShowBuySuccessMessage ()
	{
		if(!m_kBuyCompleteDialog.gameObject.activeSelf)
		{
			m_kBuyCompleteDialog.gameObject.SetActive(true);
			m_kBuyCompleteDialog.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			iTween.ScaleTo(m_kBuyCompleteDialog.gameObject, iTween.Hash("scale", new Vector3(1,1,1), "islocal", true, "ignoretimescale", true, "easetype", "easeOutQuad", "time", 0.2f));

			// The countdown is 150 frames, so its length depends on frame rate; at 60 fps it lasts
			// 2.5 seconds.
			m_iBuyCompleteCounter = 150;
		}
	}

	public virtual void Update ()
	{
		// At 0 the message hides and the counter becomes -1, which stops the countdown.
		if( m_iBuyCompleteCounter >= 0 )
		{
			m_iBuyCompleteCounter--;
			if( m_iBuyCompleteCounter <= 0 ) HideBuySuccessMessage();
		}
	}

	public virtual void OnStore ()
	{
		// Tags the store visit with the dialog name and the item id, as "BuyPowerupDialog."
		// followed by m_sId.
		m_kGameScene.ShowGoldStore("BuyPowerupDialog." + m_kItem.m_sId);
	}
}
