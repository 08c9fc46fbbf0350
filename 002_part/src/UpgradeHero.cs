/*
 * Drives the hero-upgrade dialog. ShowDialog pushes a HERO input layer, stores the chosen hero,
 * shows the object and calls Refresh. Refresh reads the hero's rank from M3Model, fills the level,
 * stat, boost and cost labels, and spawns a 3D model under placeholder if none exists. A CANCEL
 * input reaches OnCancel, which pops the layer and calls HideDialog, which destroys the model. The
 * upgrade buttons forward to kScene, and OnUpgradeGold checks the player's gold against m_gold,
 * which Refresh sets.
 */
using UnityEngine;

[System.Serializable]
public class UpgradeHero : MonoBehaviour {

	public UpgradeScene kScene;
	
	public UILabel	txtCurrLevel;
	
	public UILabel	txtCurrImprovement1a;
	public UILabel	txtCurrImprovement1b;
	
	public UILabel	txtCurrImprovement2a;
	public UILabel	txtCurrImprovement2b;
	
	public UISprite txtCurrImprovementArrow1;
	public UISprite txtCurrImprovementArrow2;
	
	public UILabel	txtWoodCost;
	public UILabel	txtGoldCost;
	
	public UIButton btnGold;
	public UIButton btnWood;
	
	public Transform	placeholder;
	
	public UISprite kTile1;
	public UISprite kTile2;
	public UISprite kBoost1;
	public UISprite kBoost2;
	
	public UILabel txtBoost1;
	public UILabel txtBoost2;
	
	public Transform GoldButtonObjects;
	public Transform DiamondButtonObjects;
	
	//NGUI
	
	public Transform	prefabWarrior;
	public Transform 	prefabRanger;
	public Transform	prefabWorker;
	public Transform	prefabPriest;
	
	/// <summary>
	/// Model instance spawned by DisplayModel. Refresh only spawns one while this is null, and
	/// HideDialog destroys it and clears it back to null.
	/// </summary>
	protected Transform	actor;
	
	protected HeroIndex iHero;
	/// <summary>
	/// Gold cost of the next rank, set by Refresh. OnUpgradeGold compares the player's gold against
	/// it, so it only holds a real cost after Refresh has run.
	/// </summary>
	protected int m_gold;
	protected int iLevel;
	
	/// <summary>
	/// Lets a typed handler be pushed to InputMgr as a Boo ICallable. Call casts the first argument
	/// to InputNavigation and returns null.
	/// </summary>
	class NavigationCallable : Boo.Lang.ICallable
	{
		System.Action<InputNavigation> handler;
		
		public NavigationCallable(System.Action<InputNavigation> handler)
		{
			this.handler = handler;
		}
		
		public object Call(object[] args)
		{
			handler((InputNavigation)args[0]);
			return null;
		}
	}
	
	// Use this for initialization
	public virtual void Start () {
		// The dialog stays hidden until ShowDialog activates it.
		gameObject.SetActive(false);
		
		M3Model.instance.eventGoldStoreCancelled += ReshowModels;
		M3Model.instance.eventFBRewardOpen += HideModels;
		M3Model.instance.eventFBRewardClosed += ReshowModels;
	}
	
	public virtual void OnDestroy()
	{
		//cleanup - gross!
		if(actor)
		{
			actor.parent = null;
			Destroy (actor.gameObject);
		}
		// Removes the three subscriptions made in Start, so the model's events no longer point at
		// this destroyed component.
		M3Model.instance.eventGoldStoreCancelled -= ReshowModels;
		M3Model.instance.eventFBRewardOpen -= HideModels;
		M3Model.instance.eventFBRewardClosed -= ReshowModels;
	}

	public virtual void ShowDialog(HeroIndex iHeroNum, Vector3 vStartLoc)
	{
		// OnCancel pops the same InputDialog.HERO layer pushed here.
		Mgr<InputMgr>.inst.PushNavigation(InputDialog.HERO, new NavigationCallable(OnNavigation)); //push dialog layer
		// Set before Refresh, because Refresh and DisplayModel both read iHero.
		iHero = iHeroNum;
		gameObject.SetActive(true);
		Refresh();
	}
	
	public virtual void HideDialog()
	{
		// Does not pop the input layer; OnCancel does that before calling this.
		kScene.OnUpgradeHeroClosed();
		gameObject.SetActive(false);
		if(actor)
			Destroy(actor.gameObject);
		actor = null;
	}
	
	public virtual void Refresh()
	{
		M3Model model = M3Model.instance;
		iLevel = model.GetHeroRank(iHero);

		string txtLevel = Mgr<LocalizationMgr>.inst.StringLookup("upgradeCurrLevel", new Boo.Lang.Hash { {"levelNum", iLevel} });
		// Adding an empty string turns the enum into its name, which serves as the localization
		// key.
		string txtName =  Mgr<LocalizationMgr>.inst.StringLookup(iHero+ "");
		{ // Current Level Info
			txtCurrLevel.text = txtLevel + " - " + txtName;
		}
		
		bool bMax = false;
		if(iLevel >= M3Model.MAX_RANK) //at max level?
			bMax = true;
		
		M3Rank currRank = model.GetRank(iHero, iLevel);
		
		// At max rank the next rank is the current one, so the stat and cost code below still has
		// a rank to read.
		M3Rank nextRank;
		if(iLevel < M3Model.MAX_RANK)
			nextRank = model.GetRank(iHero, iLevel + 1);
		else
			nextRank = currRank;
		
		int iHealthBoost = model.m_kPlayer.m_boostHealth;
		int iDamageBoost = model.m_kPlayer.m_boostDamage;
		
		int iReviveBoost = model.m_kPlayer.m_boostRevive + model.m_kPlayer.m_rentalRevive.GetValue();
		
		// Multipliers are percentages starting at 100, raised by the rental and purchased percent
		// boosts. For example, a rental of 20 and a purchased 10 give 130.
		int iHealthMulti = 100 + model.m_kPlayer.m_rentalHealth.GetValue();
		int iDamageMulti = 100 + model.m_kPlayer.m_rentalDamage.GetValue();

		iHealthMulti += model.m_kPlayer.m_boostHealthPercent;
		iDamageMulti += model.m_kPlayer.m_boostDamagePercent;
		
		kBoost1.spriteName = "shopIcon_Damage";
		kBoost2.spriteName = "shopIcon_Health";
		
		// With both a flat boost and a multiplier, the label shows both on two lines, such as
		// "+5\n120%". With a multiplier only, it shows just the percent, such as "100%".
		if(iDamageBoost > 0)
				if(iDamageMulti != 100)
					txtBoost1.text = "+" + iDamageBoost + "\n" + iDamageMulti + "%";
				else
					txtBoost1.text = "+" + iDamageBoost;
		else
			txtBoost1.text = iDamageMulti + "%";
		
		if(iHealthBoost > 0)
			if(iHealthMulti != 100)
				txtBoost2.text = "+" + iHealthBoost + "\n" + iHealthMulti + "%";
			else
				txtBoost2.text = "+" + iHealthBoost;
		else
			txtBoost2.text = iHealthMulti + "%";
		
		{  // Upcoming improvements
			// Colour prefixes for the health line (redBegin) and the second stat line
			// (greenBegin). Each is set to the NGUI green tag only when a boost affects that stat,
			// and stays empty otherwise.
			string redBegin = "";
			string greenBegin = "";
			
			if(iDamageMulti != 100 || iDamageBoost > 0)
				greenBegin = "[00FF00]"; //green
			
			if(iHealthMulti != 100 || iHealthBoost > 0)
				redBegin = "[00FF00]"; //green
			
			if(iHero == HeroIndex.HERO_WARRIOR)
				kTile2.spriteName = "gt_Sword";
			else if(iHero == HeroIndex.HERO_RANGER)
				kTile2.spriteName = "gt_Gun";
			else if(iHero == HeroIndex.HERO_PRIEST)
			{
				// For the priest, the second tile shows revive instead of damage, and its colour
				// depends only on the revive boost.
				kTile2.spriteName = "gt_HealingStaff";
				kBoost1.spriteName = "shopIcon_Revive3";
				txtBoost1.text = "+" + iReviveBoost;
				
				if(iReviveBoost > 0)
					greenBegin = "[00FF00]"; //green
				else
					greenBegin = "";
				
			}
			else if(iHero == HeroIndex.HERO_WORKER)
				kTile2.spriteName = "gt_Bomb"; 
			
			int curr, next;
			// Shown health is (rank health + flat boost) * multiplier / 100, truncated. For
			// example, 200 health, +10 and 130% give 210 * 130 / 100 = 273.
			curr = (int)((currRank.iMaxHealth + iHealthBoost) * (iHealthMulti) / (100.0f));			
			next = (int)((nextRank.iMaxHealth + iHealthBoost) * (iHealthMulti) / (100.0f));
			
			// At max rank only the current value shows and the arrow is hidden.
			if(bMax)
			{
				txtCurrImprovement1a.text = redBegin + curr; 
				txtCurrImprovement1b.text = "";
				txtCurrImprovementArrow1.gameObject.SetActive(false);
			}	
			else
			{
				txtCurrImprovement1a.text = redBegin + curr; 
				txtCurrImprovement1b.text = redBegin + next;
				txtCurrImprovementArrow1.gameObject.SetActive(true);
			}	
			
			
			int curr2 = 0, next2 = 0;
			// The priest's second stat is heal plus the unscaled revive boost. Other heroes show
			// damage, scaled the same way as health.
			if(iHero == HeroIndex.HERO_PRIEST)
			{
				curr2 = currRank.m_heal + iReviveBoost; 
				next2 = nextRank.m_heal + iReviveBoost; 
			}
			else
			{
				curr2 = (int)((currRank.m_damage + iDamageBoost)  * (iDamageMulti) / (100.0f));
				next2 = (int)((nextRank.m_damage + iDamageBoost)  * (iDamageMulti)  / (100.0f));
			}
			
			if(bMax)
			{
				txtCurrImprovement2a.text = greenBegin + curr2;
				txtCurrImprovement2b.text = ""; 
				txtCurrImprovementArrow2.gameObject.SetActive(false);					
			}
			else
			{
				txtCurrImprovement2a.text = greenBegin + curr2;
				txtCurrImprovement2b.text = greenBegin + next2; 
				txtCurrImprovementArrow2.gameObject.SetActive(true);
			}
		}
		
		{ //Cost labels	
			txtWoodCost.text = nextRank.iWood.ToString();
			
			// The gold cost comes from the store consumable named by the next rank's sGold, not
			// from the rank itself.
			M3StoreItem item = M3Model.instance.GetConsumableByName(nextRank.sGold);
			m_gold = item.m_cost;
			txtGoldCost.text = m_gold.ToString();

			// Wood is enabled only when the player has enough. Gold stays enabled, because
			// OnUpgradeGold opens the gold store when gold is short.
			EnableButton(model.GetWood() >= nextRank.iWood, btnWood);
			EnableButton(true, btnGold);
			
			// At max rank this overrides the enabling above and blanks both costs.
			if(bMax)
			{
				EnableButton(false, btnWood);
				EnableButton(false, btnGold);
				txtGoldCost.text = "--"; 
				txtWoodCost.text = "--"; 
			}
		}
		// Spawns the model only once per showing; HideDialog sets actor to null again.
		if(!actor)
			DisplayModel();
	}

	public virtual void DisplayModel()
	{
		// Any hero not matched below uses the warrior prefab.
		Transform prefab = prefabWarrior;
		if(iHero == HeroIndex.HERO_RANGER)
			prefab = prefabRanger;
		else if(iHero == HeroIndex.HERO_WORKER)
			prefab = prefabWorker;
		else if(iHero == HeroIndex.HERO_PRIEST)
			prefab = prefabPriest;
		
		if(prefab != null)
		{
			// Clears old children first so that only the new model sits under placeholder.
			foreach(Transform t in placeholder)
			{
				Destroy(t.gameObject);
			}
			actor = (Transform)Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
			actor.parent = placeholder;
			actor.localPosition = Vector3.zero;
			actor.localRotation = Quaternion.Euler(0, 340, 0);
			actor.localScale = new Vector3(260.0f, 260.0f, 260.0f);
		}
		placeholder.gameObject.SetActive(true);
	}
	

	public virtual void EnableButton(bool bTrue, UIButton btn)
	{
		if(bTrue)
		{
			btn.isEnabled = true;
			if(btn == btnGold)
			{
			}
		}
		else
		{
			btn.isEnabled = false;
			if(btn == btnGold)
			{
			}
				
		}
	}
	
	public virtual void MakeActorDance()
	{
		// Needs actor to be set by DisplayModel, since GetComponent is called on it directly.
		FactionHero kActor = (FactionHero)actor.gameObject.GetComponent(typeof(FactionHero));
		kActor.CelebrateUpgradeBegin();
	}
	
	public virtual void StopDance()
	{
		FactionHero kActor = (FactionHero)actor.gameObject.GetComponent(typeof(FactionHero));
		kActor.CelebrateUpgradeEnd();
	}
	

	//-------------------------------- NGUI
	
	public virtual void OnNavigation(InputNavigation navigation)
	{
		// ENTER does nothing; only CANCEL closes the dialog.
		switch(navigation)
		{
		case InputNavigation.ENTER:
			break;
		case InputNavigation.CANCEL:
			OnCancel();
			break;
		}
	}
	
	public virtual void OnFacebook()
	{
		// The share key is per hero. If Facebook is not signed in, this only starts a login, and
		// the feed is shared on a later call once signed in.
		string fbKey = "F_UPGRADE_" + iHero;
		if(M3Model.instance.CanShareFeed(fbKey))
		{
			if(!Mgr<SocialMgr>.inst.facebook.authenticated)
				Mgr<SocialMgr>.inst.facebook.Login(true);
			else
			{
				Boo.Lang.Hash props = new Boo.Lang.Hash {
					{"level",  iLevel}
				};
				M3Model.instance.ShareFeed(fbKey, props);
			}
		}
	}
	
	public virtual void OnCancel()
	{
		// The activeSelf check stops a second cancel on a hidden dialog from popping the input
		// layer again.
		if(gameObject.activeSelf)
		{
			Mgr<InputMgr>.inst.PopNavigation(InputDialog.HERO);
			HideDialog();
		}
	}
	
	public virtual void OnUpgradeGold()
	{
		{
			// With too little gold, the models are hidden and the gold store opens.
			// eventGoldStoreCancelled then calls ReshowModels.
			if(M3Model.instance.GetGold() >= m_gold)
        		kScene.UpgradeGold();
			else
			{
				HideModels(null);
				kScene.ShowGoldStore();
			}
		}
	}
	
	public virtual void OnUpgradeDiamond()
	{
		kScene.UpgradeDiamond();
	}
	
	public virtual void HideModels(EventData kEvent)
	{
	}
	
	public virtual void ReshowModels(EventData kEvent)
	{
		// Reactivates the placeholder that holds the model.
		if(!placeholder.gameObject.activeSelf)
			placeholder.gameObject.SetActive(true);
	}
}
