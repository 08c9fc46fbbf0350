/*
 * Runs the end-of-level slot machine: it reports the level result to the server, lets the player
 * spin one, two or three reels and shows the rewards that come back. InitSlots calls ManualStart,
 * which resets state, subscribes to model and server events and either arms the reels or hides
 * them and grants a level-specific reward after one second. A spin button calls StartSpinning and
 * SendLevelEnd, and the server callbacks grant rewards and call SetReward. The result dialog opens
 * only once the reward is ready and the spin has finished. A nonzero m_reels freezes button, gold
 * and server updates, and OnDestroy removes the event handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SlotDialog : MonoBehaviour
{
	public SceneGame kSceneGame;
	public SlotReel kReel1;
	public SlotReel kReel2;
	public SlotReel kReel3;
	public UISprite kReel1Cover;
	public UISprite kReel2Cover;
	public UISprite kReel3Cover;
	public Transform kButton1;
	public Transform kButton2;
	public Transform kButton3;
	public UIButton kWeeklyButton1;
	public UIButton kWeeklyButton2;
	public UIButton kWeeklyButton3;
	public Transform kLogin;
	public SlotResultDialog kResultDialog;
	public EndOfLevelDialog kEndOfLevel;
	public UILabel iSlot2Cost;
	public UILabel iSlot3Cost;
	public UILabel kOfflineMessage;
	public Transform kSlotMachine;
	protected string transactionId;
	/// <summary>
	/// Set when the result dialog opens; after that SetReward returns early, so the shown rewards
	/// are not rebuilt.
	/// </summary>
	protected bool m_open;
	/// <summary>
	/// Reward data is ready; ShowReward needs this and m_spinning false together.
	/// </summary>
	protected bool m_reward;
	protected bool m_spinning;
	protected string m_levelName;
	protected M3LevelData m_kLevel;
	/// <summary>
	/// Level-specific reward that replaces the slot machine; while set, reels 2 and 3 stay covered
	/// and the server's reward list is ignored.
	/// </summary>
	protected M3RewardData m_customReward;
	protected bool m_bVoucher;
	/// <summary>
	/// Cleared when a custom reward exists or gold is short; BeginSpin2 then opens the gold store
	/// instead of spinning.
	/// </summary>
	protected bool bCanSpin2;
	protected bool bCanSpin3;
	protected bool m_bSkipSlots;
	/// <summary>
	/// Number of reels committed (1 to 3), or 0 before any spin or skip; nonzero stops
	/// UpdateButtons, OnGold and UpdateServer from changing the layout.
	/// </summary>
	protected int m_reels;
	/// <summary>
	/// Star bitmask built by UpdateStars: 1, 2 and 4 for the first, second and third star.
	/// </summary>
	protected int m_stars;
	/// <summary>
	/// Lets a server error without its own message show the timeout notice only once.
	/// </summary>
	protected bool m_firstError;

	public virtual void ManualStart()
	{
		DebugInternal.LogWarning("ManualStart");
		M3Model model = M3Model.instance;
		model.eventStoreTransactionComplete += OnRewardDone;
		model.eventGold += OnGold;
		SetTrophyActivity();
		bCanSpin2 = true;
		bCanSpin3 = true;
		m_open = false;
		m_reward = false;
		m_spinning = false;
		m_bVoucher = false;
		m_bSkipSlots = false;
		m_reels = 0;
		m_stars = 0;
		kReel1Cover.gameObject.SetActive(false);
		kReel2Cover.gameObject.SetActive(false);
		kReel3Cover.gameObject.SetActive(false);
		m_firstError = true;
		if (model.GetCombat() != null)
		{
			m_kLevel = model.GetCombat().GetLevel();
			m_levelName = m_kLevel.sId;
			// Weekly levels swap the normal chest buttons for the weekly ones; UpdateButtons later
			// enables one of them by star count.
			if (m_kLevel.bWeekly)
			{
				kButton1.gameObject.SetActive(false);
				kButton2.gameObject.SetActive(false);
				kButton3.gameObject.SetActive(false);
				kWeeklyButton1.gameObject.SetActive(true);
				kWeeklyButton2.gameObject.SetActive(true);
				kWeeklyButton3.gameObject.SetActive(true);
			}
			else if (m_kLevel.iType == M3LevelType.BONUS)
			{
				int completed = M3Model.instance.GetBonusLevelsCompleted();
				Mgr<TrophyMgr>.inst.CheckTrophies(M3Stats.LEVEL_FIRSTBONUS, completed + 1);
			}
			else
			{
				Mgr<TrophyMgr>.inst.CheckTrophies("LEVEL_1", 999);
				if (m_kLevel.iLevel >= 63)
				{
					Mgr<TrophyMgr>.inst.CheckTrophies("LEVEL_63", 999);
				}
				Mgr<TrophyMgr>.inst.CheckTrophies(m_kLevel.sId, 999);
			}
			// The first-time reward takes precedence, and an already set custom reward is kept.
			if (model.IsFirstTimeForCurrentLevel() && m_customReward == null)
			{
				m_customReward = model.GetReward("REWARD_FIRST_" + m_kLevel.sId);
			}
			if (m_customReward == null)
			{
				m_customReward = model.GetReward("REWARD_" + m_kLevel.sId);
				// A voucher reward is dropped when the player already has a non-empty voucher
				// code, so the slots are played normally.
				if (m_customReward != null && m_customReward.special == "voucher")
				{
					string vouch = model.GetVoucherCode();
					if (vouch != string.Empty)
					{
						m_customReward = null;
					}
				}
			}
		}
		if ((bool)M3Server.inst)
		{
			M3Server.inst.eventError += OnServerError;
			M3Server.inst.eventDone += OnServerConnected;
		}
		// Without a custom reward the machine is shown; otherwise it is hidden and SkipSlotMachine
		// runs one second later.
		if (m_customReward == null)
		{
			UpdateButtons();
			kSlotMachine.gameObject.SetActive(true);
		}
		else
		{
			kSlotMachine.gameObject.SetActive(false);
			Invoke("SkipSlotMachine", 1f);
		}
	}

	/// <summary>
	/// Reports the level as a one-reel chest and grants the custom reward locally. OnRewardSuccess
	/// returns early while a custom reward is set, so this SetReward call is the one that shows it.
	/// </summary>
	protected virtual void SkipSlotMachine()
	{
		SendLevelEnd("HIDDEN_CHEST1");
		m_reward = true;
		m_bSkipSlots = true;
		m_reels = 1;
		M3Model.instance.GrantReward(m_customReward.sId);
		SetReward();
	}

	protected virtual void SendLevelEnd(string reward)
	{
		M3Model model = M3Model.instance;
		// Clears earlier rewards so SetReward shows only what is granted for this level end.
		model.ClearRewardList();
		int damage = model.GetLevelStat(M3Stats.HERO_DAMAGE, 0);
		model.SetScore(m_kLevel.iLevel, damage);
		// Resources sent are the level's wood plus wood converted from cake.
		int resources = model.GetLevelWood(true);
		int cakeConvert = model.GetWood4Cake();
		// The stars bitmask reflects this level's result: UpdateAfterLevelEnd ran when the level
		// was completed.
		m_stars = UpdateStars();
		base.StartCoroutine(M3Server.inst.EndLevel(m_kLevel.sId, model.GetCombat().GetRounds(), damage, m_stars, resources + cakeConvert, reward, OnRewardSuccess, OnRewardFailure));
	}

	protected virtual void UpdateButtons()
	{
		// Once a reel is committed, the layout chosen for the spin must not change.
		if (m_reels > 0)
		{
			return;
		}
		M3Model gameModel = M3Model.instance;

		if (m_kLevel.bWeekly)
		{
			// Stars choose the single enabled weekly button and how many reels are uncovered:
			// third star gives all three, second star two, otherwise only reel 1.
			bool[] stars = gameModel.GetPlayerStars(0);
			kWeeklyButton1.isEnabled = false;
			kWeeklyButton2.isEnabled = false;
			kWeeklyButton3.isEnabled = false;
			if (stars[2])
			{
				kWeeklyButton3.isEnabled = true;
				kReel3Cover.gameObject.SetActive(false);
				kReel3.ResetReel();
				kReel2Cover.gameObject.SetActive(false);
				kReel2.ResetReel();
				kReel1Cover.gameObject.SetActive(false);
				kReel1.ResetReel();
			}
			else if (stars[1])
			{
				kWeeklyButton2.isEnabled = true;
				kReel3Cover.gameObject.SetActive(true);
				kReel3.DimReel();
				kReel2Cover.gameObject.SetActive(false);
				kReel2.ResetReel();
				kReel1Cover.gameObject.SetActive(false);
				kReel1.ResetReel();
			}
			else
			{
				kWeeklyButton1.isEnabled = true;
				kReel3Cover.gameObject.SetActive(true);
				kReel3.DimReel();
				kReel2Cover.gameObject.SetActive(true);
				kReel2.DimReel();
				kReel1Cover.gameObject.SetActive(false);
				kReel1.ResetReel();
			}
		}
		else
		{
			kWeeklyButton1.gameObject.SetActive(false);
			kWeeklyButton2.gameObject.SetActive(false);
			kWeeklyButton3.gameObject.SetActive(false);			
			int playerGold = M3Model.instance.GetGold();
			M3ConsumableData chest2item = gameModel.GetConsumableByName("HIDDEN_CHEST2");
			iSlot2Cost.text = chest2item.m_cost.ToString();
			// Example: cost 50 and gold 40 makes bCanSpin2 false and dims reel 2, so pressing its
			// button opens the gold store.
			if (m_customReward != null || chest2item.m_cost > playerGold)
			{
				bCanSpin2 = false;
				kReel2Cover.gameObject.SetActive(true);
				kReel2.DimReel();
			}
			else
			{
				bCanSpin2 = true;
				kReel2Cover.gameObject.SetActive(false);
				kReel2.ResetReel();
			}
			
			M3ConsumableData chest3item = gameModel.GetConsumableByName("HIDDEN_CHEST3");
			iSlot3Cost.text = chest3item.m_cost.ToString();
			if (m_customReward != null || chest3item.m_cost > playerGold)
			{
				bCanSpin3 = false;
				kReel3Cover.gameObject.SetActive(true);
				kReel3.DimReel();
			}
			else
			{
				bCanSpin3 = true;
				kReel3Cover.gameObject.SetActive(false);
				kReel3.ResetReel();
			}

		}
	}

	public virtual void OnDestroy() 
	{
		M3Model.instance.eventStoreTransactionComplete -= OnRewardDone;
		M3Model.instance.eventGold -= OnGold;
		if ((bool)M3Server.inst)
		{
			M3Server.inst.eventError -= OnServerError;
			M3Server.inst.eventDone -= OnServerConnected;
		}
	}

	protected virtual void OnServerConnected(EventData kEvent)
	{
		UpdateButtons();
		UpdateServer();
	}

	protected virtual void OnServerError(EventData kEvent)
	{
		// A server-supplied error key is localized and always shown; a bare error shows the
		// timeout text only the first time.
		if (kEvent.data != null && kEvent.data.ContainsKey("error"))
		{
			ServerConnectDialog.inst.ShowConnectDialog(Mgr<LocalizationMgr>.inst.StringLookup((string)kEvent.data["error"]));
		}
		else if (m_firstError)
		{
			ServerConnectDialog.inst.ShowConnectDialog(Mgr<LocalizationMgr>.inst.StringLookup("ErrorNetworkTimeout"));
		}
		m_firstError = false;
		UpdateServer();
	}

	protected virtual void UpdateServer()
	{
		// Only adjusts the layout before a spin. Online restores the paid reels and buttons;
		// offline leaves just the first reel playable, with the offline message and login button.
		if (m_reels == 0)
		{
			if (M3Server.inst.IsConnected())
			{
				ServerConnectDialog.inst.ShowConnectDialog(Mgr<LocalizationMgr>.inst.StringLookup("ServerReconnected"));
				kEndOfLevel.UpdatePlayerGold();
				if ((bool)kOfflineMessage)
				{
					kOfflineMessage.gameObject.SetActive(false);
				}
				kReel2.ResetReel();
				kReel3.ResetReel();
				if (!m_kLevel.bWeekly)
				{
					kButton2.gameObject.SetActive(true);
					kButton3.gameObject.SetActive(true);
				}
				else
				{
					kWeeklyButton2.gameObject.SetActive(true);
					kWeeklyButton3.gameObject.SetActive(true);
				}
				kLogin.gameObject.SetActive(false);
			}
			else
			{
				kButton2.gameObject.SetActive(false);
				kButton3.gameObject.SetActive(false);
				kWeeklyButton1.isEnabled = true;
				kWeeklyButton2.gameObject.SetActive(false);
				kWeeklyButton3.gameObject.SetActive(false);

				if ((bool)kOfflineMessage)
				{
					kOfflineMessage.gameObject.SetActive(true);
					kOfflineMessage.text = Mgr<LocalizationMgr>.inst.StringLookup("slotOffline");
				}

				kReel2.DimReel();
				kReel3.DimReel();
				kLogin.gameObject.SetActive(true);
			}
		}
	}

	public virtual void OnLogin()
	{
		// Hides the login button while the reconnect runs; OnServerConnected or OnServerError then
		// sets the layout again.
		kLogin.gameObject.SetActive(false);
		M3Server.inst.AttemptToConnect();
	}

	/// <summary>
	/// Packs the current level's stars into a bitmask, for example stars {true, false, true} gives
	/// 1 + 4 = 5.
	/// </summary>
	protected virtual int UpdateStars()
	{
		int result = 0;
		bool[] stars = M3Model.instance.GetCurrentLevelStars();
		if (stars[0])
		{
			result++;
		}
		if (stars[1])
		{
			result += 2;
		}
		if (stars[2])
		{
			result += 4;
		}
		return result;
	}

	/// <summary>
	/// Reads the trophy activity and then resets it, so each entry is collected once; unlocked
	/// entries are added to the text before updated ones.
	/// </summary>
	protected virtual void SetTrophyActivity()
	{
		TrophyActivity trophies = Mgr<TrophyMgr>.inst.GetTrophyActivity();
		Mgr<TrophyMgr>.inst.ResetTrophyActivity();
		string activityString = string.Empty;
		string key;
		foreach (object entry in trophies.m_kActivity.Keys)
		{
			key = entry as string;
			if (trophies.m_kActivity[key] == TrophyMgr.ACTIVITY_UNLOCKED)
			{
				activityString += Mgr<LocalizationMgr>.inst.StringLookup(key) + " UNLOCKED. ";
			}
		}
		foreach (object entry in trophies.m_kActivity.Keys)
		{
			key = entry as string;
			if (trophies.m_kActivity[key] == TrophyMgr.ACTIVITY_UPDATED)
			{
				activityString += Mgr<LocalizationMgr>.inst.StringLookup(key) + " UPDATED. ";
			}
		}
	}

	/// <summary>
	/// A completed store transaction marks the reward ready and opens the result if the reels have
	/// stopped.
	/// </summary>
	protected virtual void OnRewardDone(EventData kEvent)
	{
		M3TransactionEvent transaction = kEvent as M3TransactionEvent;
		m_reward = true;
		ShowReward();
	}

	protected virtual void OnGold(EventData kEvent)
	{
		// Before a spin, gold changes refresh the display and which paid reels are affordable.
		if (m_reels == 0)
		{
			kEndOfLevel.UpdatePlayerGold();
			UpdateButtons();
		}
	}

	protected virtual void SetReward()
	{
		if (m_open)
		{
			return;
		}
		// Saves the player before the rewards are displayed.
		M3Model.instance.m_kPlayer.ForceSave();
		m_reward = true;
		List<M3Reward> rewardList = M3Model.instance.GetRewardList();
		int max;
		max = 0;
		kResultDialog.InitSlotResultDialog();
		string customReward = string.Empty;
		if (m_customReward != null && Mgr<LocalizationMgr>.inst.HasKey(m_customReward.sId))
		{
			customReward = Mgr<LocalizationMgr>.inst.StringLookup(m_customReward.sId);
		}
		// Rewards go onto reels from the highest committed reel down: with m_reels 3 the first
		// three rewards land on reels 3, 2 and 1. With m_reels 1 a second reward reaches reel 0
		// and appears only in the result dialog. Null entries do not use up a reel.
		int reel = m_reels;
		for (max = 0; max < rewardList.Count; max++)
		{
			// At most three rewards are shown; any more are cleared unseen below.
			if (max > 2)
			{
				break;
			}
			M3Reward reward = (M3Reward)rewardList[max];
			if (reward != null)
			{
				string image = string.Empty;
				string text = reward.count.ToString();
				RewardType type = reward.type;
				if (type == RewardType.WOOD)
				{
					image = "justDiamond_HudIconLG";
					// Wood rewards also add their count to the end-of-level diamond display.
					kEndOfLevel.UpdateRewardDiamonds(reward.count);
				}
				else if (type == RewardType.GOLD)
				{
					image = "coinBig";
				}
				else if (type == RewardType.KEYS)
				{
					image = "TBD";
				}
				else if (type == RewardType.STAMINA)
				{
					image = "staminaIcon";
				}
				else if (type == RewardType.MAXSTAMINA)
				{
					image = "staminaIcon";
				}
				else if (type == RewardType.STARTINGCAKE)
				{
					image = "justCake_hudIconSM";
				}
				else if (type == RewardType.FPATTACKS)
				{
					image = "TBD";
					text = string.Empty;
				}
				else if (type == RewardType.VOUCHER)
				{
					// Makes ResultIsDone open the voucher dialog instead of the continue button.
					m_bVoucher = true;
					image = "voucher";
					text = Mgr<LocalizationMgr>.inst.StringLookup("slotVoucher");
				}
				else if (type == RewardType.ITEM)
				{
					image = "TBD";
					text = reward.item;
				}
				else if (type == RewardType.CONSUMABLE)
				{
					// The image stays empty if no consumable has this name; the text is always the
					// localized name.
					M3ConsumableData item = M3Model.instance.GetConsumableByName(reward.item);
					if (item != null)
					{
						image = item.m_image;
					}
					text = Mgr<LocalizationMgr>.inst.StringLookup(reward.item);
				}
				switch (reel)
				{
				case 1:
					kReel1.UpdateWinningIcon(image, text);
					break;
				case 2:
					kReel2.UpdateWinningIcon(image, text);
					break;
				case 3:
					kReel3.UpdateWinningIcon(image, text);
					break;
				}
				kResultDialog.SetReward(max, image, text, customReward);
				reel--;
			}
		}
		M3Model.instance.ClearRewardList();
		ShowReward();
	}

	public virtual void OnRewardFailure(string error)
	{
		DebugInternal.LogError("Failed to get a reward");
		// When paid reels were spun, they are covered and their cost refunded, and the result is
		// then shown as a single reel.
		if (m_reels > 1)
		{
			kReel2Cover.gameObject.SetActive(true);
			kReel3Cover.gameObject.SetActive(true);
			kReel2.DimReel();
			kReel3.DimReel();
			RefundGold(m_reels);
		}
		m_reels = 1;
		// A custom reward was already granted in SkipSlotMachine, so the offline chest is added
		// only without one.
		if (m_customReward == null)
			M3Model.instance.GrantOfflineChest("REWARD_CHESTOFFLINE");
		SetReward();
	}

	public virtual void OnRewardSuccess(Hashtable results)
	{
		kEndOfLevel.UpdatePlayerGold();
		// The custom reward was already granted and shown by SkipSlotMachine.
		if (m_customReward != null)
		{
			return;
		}
		if (results != null)
		{
			// Rewards arrive as a chain of tables linked by "child"; each link's "reward" name is
			// granted in order.
			for (Hashtable next = results["reward"] as Hashtable; next != null; next = next["child"] as Hashtable)
			{
				string sReward = next["reward"] as string;
				M3Model.instance.GrantReward(sReward);
			}
			SetReward();
		}
		else if (!M3Server.inst.IsConnected())
		{
			if (m_customReward != null)
			{
				M3Model.instance.GrantOfflineChest(m_customReward.sId);
			}
			else
			{
				M3Model.instance.GrantOfflineChest("REWARD_CHESTOFFLINE");
			}
			if (m_reels > 1)
			{
				kReel2Cover.gameObject.SetActive(true);
				kReel3Cover.gameObject.SetActive(true);
				kReel2.DimReel();
				kReel3.DimReel();
				RefundGold(m_reels);
			}
			m_reels = 1;
			SetReward();
		}
		else
		{
			// No results while still connected: grant the offline chest without a refund.
			M3Model.instance.GrantOfflineChest("REWARD_CHESTOFFLINE");
			m_reels = 1;
			SetReward();
		}
	}

	protected virtual void RefundGold(int reels)
	{
		// Only 2 or 3 reels have a price; any other count refunds nothing, though the gold display
		// is still refreshed.
		M3ConsumableData item = null;
		if (reels == 2)
		{
			item = M3Model.instance.GetConsumableByName("HIDDEN_CHEST2");
		}
		else if (reels == 3)
		{
			item = M3Model.instance.GetConsumableByName("HIDDEN_CHEST3");
		}
		if (item != null)
		{
			M3Model.instance.AddGold(item.m_cost);
		}
		kEndOfLevel.UpdatePlayerGold();
	}

	protected virtual void ShowVoucherDialog()
	{
		kEndOfLevel.ShowVoucherDialog();
	}

	/// <summary>
	/// Coroutine that runs ManualStart first, then spreads reel and result dialog setup over
	/// separate frames. If offline, it shows the offline layout and starts a reconnect whose server
	/// events update the layout.
	/// </summary>
	public virtual IEnumerator InitSlots()
	{
		DebugInternal.LogWarning("InitSlots");
		ManualStart();
		kReel1.InitReel();
		yield return null;
		kReel2.InitReel();
		yield return null;
		kReel3.InitReel();
		yield return null;
		kResultDialog.InitSlotResultDialog();
		yield return null;
		if ((bool)kOfflineMessage)
		{
			kOfflineMessage.gameObject.SetActive(false);
		}
		kLogin.gameObject.SetActive(false);
		if (!M3Server.inst.IsConnected())
		{
			UpdateServer();
			M3Server.inst.CodeAttemptToConnect();
		}
		DebugInternal.LogWarning("DoneInitSlots");
	}

	protected virtual void StartSpinning(int iReel)
	{
		// m_reels is set first so gold or server events during the spin leave the buttons alone.
		m_reels = iReel;
		// Reels stop in turn at 5, 5.6 and 6.2 seconds; the second argument is true for reels
		// numbered above iReel, for example only reel 3 when iReel is 2.
		kReel1.StartSpin(5f, iReel < 1);
		kReel2.StartSpin(5.6f, iReel < 2);
		kReel3.StartSpin(6.2f, iReel < 3);
		Mgr<SoundMgr>.inst.PlayFx("SlotReel1_Spin");
		Mgr<SoundMgr>.inst.PlayFx("SlotReel2_Spin");
		Mgr<SoundMgr>.inst.PlayFx("SlotReel3_Spin");
		Mgr<SoundMgr>.inst.PlayFx("SlotReelsActivate");
		m_spinning = true;
		HideButtons();
		if ((bool)kOfflineMessage)
		{
			kOfflineMessage.gameObject.SetActive(false);
		}
		kLogin.gameObject.SetActive(false);
		// Fires after the last reel's 6.2 seconds.
		Invoke("SpinComplete", 7f);
	}

	public virtual void SpinComplete()
	{
		m_spinning = false;
		ShowReward();
	}

	protected virtual void ShowReward()
	{
		// Both the reward and the end of the spin are needed, so whichever comes last opens the
		// dialog, and m_open then blocks SetReward.
		if (m_reward && !m_spinning)
		{
			base.StartCoroutine(M3Server.inst.SaveStats());
			kResultDialog.SetDialogPosition(m_bSkipSlots);
			kResultDialog.ShowDialog();
			m_open = true;
		}
	}

	public virtual void ResultIsDone()
	{
		kEndOfLevel.UpdatePlayerGold();
		if (m_bVoucher)
		{
			ShowVoucherDialog();
		}
		else
		{
			kEndOfLevel.ShowContinueButton();
		}
	}

	protected virtual void HideButtons()
	{
		kButton1.gameObject.SetActive(false);
		kButton2.gameObject.SetActive(false);
		kButton3.gameObject.SetActive(false);
		kWeeklyButton1.gameObject.SetActive(false);
		kWeeklyButton2.gameObject.SetActive(false);
		kWeeklyButton3.gameObject.SetActive(false);
	}

	/// <summary>
	/// The one-reel spin is free; the paid reels are covered first.
	/// </summary>
	public virtual void BeginSpin1()
	{
		kReel2Cover.gameObject.SetActive(true);
		kReel3Cover.gameObject.SetActive(true);
		kReel2.DimReel();
		kReel3.DimReel();
		StartSpinning(1);
		SendLevelEnd("HIDDEN_CHEST1");
	}

	public virtual void BeginSpin2()
	{
		if (bCanSpin2)
		{
			kReel3Cover.gameObject.SetActive(true);
			kReel3.DimReel();
			StartSpinning(2);
			// Weekly levels use the second reel without spending gold.
			if (!m_kLevel.bWeekly)
			{
				M3Model.instance.UseGold(M3Model.instance.GetConsumableByName("HIDDEN_CHEST2"));
				kEndOfLevel.UpdatePlayerGold();
			}
			SendLevelEnd("HIDDEN_CHEST2");
		}
		else
		{
			kSceneGame.ShowGoldStore("Chest2");
		}
	}

	public virtual void BeginSpin3()
	{
		if (bCanSpin3)
		{
			StartSpinning(3);
			// Weekly levels use the third reel without spending gold.
			if (!m_kLevel.bWeekly)
			{
				M3Model.instance.UseGold(M3Model.instance.GetConsumableByName("HIDDEN_CHEST3"));
				kEndOfLevel.UpdatePlayerGold();
			}
			SendLevelEnd("HIDDEN_CHEST3");
		}
		else
		{
			kSceneGame.ShowGoldStore("Chest3");
		}
	}
}
