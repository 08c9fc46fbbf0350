/*
 * Per-hero upgrade button showing level, next-rank costs and whether the player has enough wood,
 * along with a small 3D model. DisplayModel spawns the model and calls Refresh, and eventHeroRank
 * reruns Refresh whenever a rank changes. A click passes the hero and this button's local position
 * to the parent's HeroSelected.
 */
using UnityEngine;

//NGUI
[System.Serializable]
public class UpgradeSmallButton : MonoBehaviour {
	
	public UpgradeScene kParent;
	
	public UILabel		txtName;
	
	public UILabel		txtDiamondCost;
	public UILabel		txtGoldCost;
	public UILabel		txtCurrLevel;
	
	public HeroIndex  iHero;
	
	public Transform placeholder;
	public UISprite IsUpgradeableIcon;

	//---------------- NGUI
	public Transform	prefabWarrior;
	public Transform 	prefabRanger;
	public Transform	prefabWorker;
	public Transform	prefabPriest;
	
	protected Transform actor;
	
	protected int iLevel;
	protected int iNextLevel;
	
	// Use this for initialization
	public virtual void Start () 
	{
		
		M3Model.instance.eventHeroRank	+= OnRank;
		
		txtName.text = Mgr<LocalizationMgr>.inst.StringLookup("" + iHero);
	}
	
	public virtual void OnDestroy()
	{
		M3Model.instance.eventHeroRank -= OnRank;
		
		//cleanup - gross!
		if(actor)
		{
			actor.parent = null;
			Destroy (actor.gameObject);
		}
	}

	protected virtual void Refresh()
	{
		iLevel = M3Model.instance.GetHeroRank(iHero);
		iNextLevel = M3Model.instance.GetNextHeroRank(iHero);
		
		// The icon is hidden first and shown again only when the wood check below passes.
		ShowUpgradeableIcon(false);
		
		txtCurrLevel.text = "" + iLevel;
		if(iLevel < M3Model.MAX_RANK)
		{
			// Costs are read from the rank one above the current level. txtDiamondCost displays
			// that rank's wood cost.
			M3Rank currRank = M3Model.instance.GetRank(iHero, iLevel + 1);
			
			txtDiamondCost.text = "" + currRank.iWood;
			
			M3StoreItem item = M3Model.instance.GetConsumableByName(currRank.sGold);
			txtGoldCost.text = "" + item.m_cost;

			if(M3Model.instance.GetWood() >= currRank.iWood)
				ShowUpgradeableIcon(true);
		}
		else
		{
			// At max rank both cost labels show the localized max text instead of a number.
			txtDiamondCost.text = Mgr<LocalizationMgr>.inst.StringLookup("upgradeHeroMax");
			txtGoldCost.text = Mgr<LocalizationMgr>.inst.StringLookup("upgradeHeroMax");		
		}
		
	}
	
	public virtual void DisplayModel()
	{
		Transform prefab = prefabWarrior;
		if(iHero == HeroIndex.HERO_RANGER)
			prefab = prefabRanger;
		else if(iHero == HeroIndex.HERO_WORKER)
			prefab = prefabWorker;
		else if(iHero == HeroIndex.HERO_PRIEST)
			prefab = prefabPriest;
		
		if(prefab != null)
		{
			actor = (Transform)Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
			actor.parent = placeholder;
			actor.localPosition = Vector3.zero;
			actor.localRotation = Quaternion.Euler(0, 322, 0);
			actor.localScale = new Vector3(150, 150, 150);
		}
		Refresh();
	}
	
	//refresh when a hero's rank changes
	protected virtual void OnRank(EventData kEvent)
	{
		Refresh();
	}
	
	protected virtual void ShowUpgradeableIcon(bool bShow)
	{
		IsUpgradeableIcon.gameObject.SetActive(bShow);
	}
	
	public virtual void MakeActorDance()
	{
		FactionHero kActor = (FactionHero)actor.gameObject.GetComponent(typeof(FactionHero));
		kActor.CelebrateUpgradeBegin();
		
		Refresh();
	}
	
	public virtual void StopDance()
	{
		FactionHero kActor = (FactionHero)actor.gameObject.GetComponent(typeof(FactionHero));
		kActor.CelebrateUpgradeEnd();
	}
	
	//-------------------------------- NGUI
	public virtual void OnButtonClick()
	{
		// The button's local position is passed as the offset for the selected hero.
		Vector3 vOffset = gameObject.transform.localPosition;
		kParent.HeroSelected(iHero, vOffset);
	}
	
	public virtual void HideModels(EventData kEvent)
	{
		DebugInternal.LogError("Hide model");
		// Needs actor to exist; it is only set when DisplayModel found a prefab.
		actor.gameObject.SetActive(false);
	}
	
	public virtual void ReshowModels(EventData kEvent)
	{
		DebugInternal.LogError("reshow model");
		actor.gameObject.SetActive(true);
	}

}
