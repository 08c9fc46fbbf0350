using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyvoRa;

using EventAgent = DordaZo.EventAgent;
using ICallable = Boo.Lang.ICallable;

/// <summary>
/// The game's client of its server. GameBootMgr adds it to the boot object once boot has completed, so
/// it lives as long as the game. Every server call is a coroutine that sends one request through WWW,
/// waits on M3ServerProcessResults for the reply { "serverTime": ..., "result": { ... } } and then calls
/// exactly one of the caller's callbacks: success (with the result table where the caller takes one) or
/// failure (with a localisation key). Where the game applies a change itself (gold spent, a consumable
/// used, a hero ranked up), a call only reports it to the server.
///
/// The server's address is the config's `data` key "serverUrl" (e.g. "http://127.0.0.1:8642/"). With no
/// address the client is offline: IsConnected() stays false and every call fails at once with
/// ERROR_OFFLINE, which is how the game runs by default. Requests are only sent over a live session, which
/// Login, AttemptToConnect, CodeAttemptToConnect and OnSocialMgrAuthenticated open.
///
/// A real-money purchase is credited here and nowhere else: the store's receipt is sent to the server, and
/// the gold of the store item is added only when the server answers { "verified": true }.
/// </summary>
[Serializable]
public class M3Server : MonoBehaviour
{
	[NonSerialized] public static M3Server inst;

	/// <summary>Server clock minus device clock, in seconds; written by M3ServerProcessResults from each reply.</summary>
	[NonSerialized] public static int deltaSeconds;

	/// <summary>Delay before the client logs in again after a request timed out.</summary>
	[NonSerialized] public static float RETRY_DURATION = 30f;

	/// <summary>Key of the config delta that the server sends and the client keeps in archive slot 0, key "delta".</summary>
	[NonSerialized] public static string DELTA_KEY = "REPLACE_WITH_DELTA_KEY";

	/// <summary>The config `data` key that holds the server's address.</summary>
	[NonSerialized] public static string SETTING_URL = "serverUrl";

	/// <summary>The error key of a call made without a session; every caller already shows it.</summary>
	[NonSerialized] public static string ERROR_OFFLINE = "ErrorNetworkTimeout";

	/// <summary>The error key of a reply that holds neither a result nor an error.</summary>
	[NonSerialized] public static string ERROR_NO_RESULT = "JsonDecodeError";

	public EventAgent eventError;
	public EventAgent eventDone;
	public EventAgent eventReady;
	public EventAgent eventFriends;
	public EventAgent eventFacebookReady;
	public EventAgent eventVerifyReceiptSuccess;
	public EventAgent eventVerifyReceiptFailure;
	public EventAgent eventSent;
	public EventAgent eventBusy;

	/// <summary>The server's address; empty means offline. Read from the config when the component wakes.</summary>
	public string m_serverUrl = string.Empty;

	/// <summary>Salt of the checksum of offline events (M3Model.AddOfflineEvent); sent by the server at login.</summary>
	public string m_playerHash = string.Empty;

	/// <summary>The player's own leaderboard entry.</summary>
	public M3Friend m_kYou;
	public List<M3Friend> m_aFBActiveFriends = new List<M3Friend>();
	public List<M3Friend> m_aPSNActiveFriends = new List<M3Friend>();

	protected string m_session = string.Empty;
	protected bool m_connected;
	protected bool m_ready;
	protected bool m_loggingIn;
	protected bool m_retryScheduled;
	protected bool m_retrying;
	protected bool m_verifyingPending;
	protected int m_busy;

	public M3Server()
	{
		eventError = new EventAgent(this);
		eventDone = new EventAgent(this);
		eventReady = new EventAgent(this);
		eventFriends = new EventAgent(this);
		eventFacebookReady = new EventAgent(this);
		eventVerifyReceiptSuccess = new EventAgent(this);
		eventVerifyReceiptFailure = new EventAgent(this);
		eventSent = new EventAgent(this);
		eventBusy = new EventAgent(this);
	}

	#region Engine

	public virtual void Awake()
	{
		inst = this;

		if (M3Model.instance != null && M3Model.instance.IsReady())
			m_serverUrl = M3Model.instance.GetData(SETTING_URL, string.Empty).Trim();

		GetYou();

		if (Mgr<StoreMgr>.inst != null)
			Mgr<StoreMgr>.inst.eventVerifyReceipt += OnVerifyReceipt;
		if (Mgr<SocialMgr>.inst != null && Mgr<SocialMgr>.inst.facebook != null)
			Mgr<SocialMgr>.inst.facebook.eventAuthenticated += OnSocialMgrAuthenticated;

		m_ready = true;
		eventReady.Dispatch();
	}

	public virtual void OnDestroy()
	{
		if (Mgr<StoreMgr>.inst != null)
			Mgr<StoreMgr>.inst.eventVerifyReceipt -= OnVerifyReceipt;
		if (Mgr<SocialMgr>.inst != null && Mgr<SocialMgr>.inst.facebook != null)
			Mgr<SocialMgr>.inst.facebook.eventAuthenticated -= OnSocialMgrAuthenticated;

		if (inst == this)
			inst = null;
	}

	#endregion

	#region State

	/// <summary>Logged in, with a live session.</summary>
	public virtual bool IsConnected()
	{
		return m_connected;
	}

	/// <summary>Initialisation finished (set when the component wakes; eventReady is sent then).</summary>
	public virtual bool IsReady()
	{
		return m_ready;
	}

	/// <summary>An address is set, so the client may go online.</summary>
	public virtual bool HasAddress()
	{
		return !string.IsNullOrEmpty(m_serverUrl);
	}

	/// <summary>
	/// A request failed without a reply (timeout, HTTP error) or with a 401: the session counts as lost,
	/// listeners of eventError hear of it, and one login is tried again after retry seconds.
	/// </summary>
	public virtual void Timeout(string callee, string error, float retry)
	{
		DebugInternal.LogWarning("M3Server. " + callee + " failed: " + error);
		m_connected = false;

		Hashtable data = ErrorData(error, callee);
		// The automatic retry fails quietly: the screens already show the offline state.
		if (m_retrying && m_loggingIn)
			data["shown"] = true;
		eventError.Dispatch(new EventData(data));

		// A failed automatic retry does not schedule another; the player's connect buttons remain.
		if (HasAddress() && !m_retryScheduled && !m_retrying)
		{
			m_retryScheduled = true;
			Invoke("RetryLogin", retry);
		}
	}

	/// <summary>Ends a request (M3ServerProcessResults calls it on every path); eventSent tells that the session still holds.</summary>
	public virtual void StopBusy()
	{
		if (m_busy > 0)
			m_busy--;
		if (m_connected)
			eventSent.Dispatch();
	}

	protected virtual void StartBusy()
	{
		m_busy++;
		eventBusy.Dispatch();
	}

	protected virtual void RetryLogin()
	{
		m_retryScheduled = false;
		if (!m_connected && !m_loggingIn)
			StartCoroutine(JobLogin(true, true));
	}

	protected static Hashtable ErrorData(string error, string function)
	{
		Hashtable data = new Hashtable();
		data.Add("error", error);
		data.Add("function", function);
		return data;
	}

	#endregion

	#region Session

	/// <summary>Logs in; the outcome comes as eventDone or eventError. The login itself runs on this object, so it ends even if the caller's object goes.</summary>
	public virtual IEnumerator Login()
	{
		yield return StartCoroutine(JobLogin(true, false));
	}

	/// <summary>Starts a login in the background, from a player's button; callers listen to eventDone/eventError first.</summary>
	public virtual void AttemptToConnect()
	{
		StartCoroutine(JobLogin(false, false));
	}

	/// <summary>The same as AttemptToConnect, started by code: the caller shows its own offline state.</summary>
	public virtual void CodeAttemptToConnect()
	{
		StartCoroutine(JobLogin(true, false));
	}

	/// <summary>A social login is known (or changed): log in again, so the server links the social id.</summary>
	public virtual void OnSocialMgrAuthenticated(EventData kEvent)
	{
		if (Mgr<SocialMgr>.inst == null || !Mgr<SocialMgr>.inst.authenticated)
			return;
		if (!HasAddress())
			return;
		StartCoroutine(JobLogin(true, false));
	}

	/// <summary>
	/// One login at a time: a second request waits for the one under way, whose events answer both.
	/// Without an address the game is offline by design; quiet then marks the error as already shown
	/// (the screens show the offline state themselves), so only a player's own attempt gets a message.
	/// </summary>
	protected virtual IEnumerator JobLogin(bool quiet, bool retry)
	{
		if (m_loggingIn)
		{
			while (m_loggingIn)
				yield return null;
			yield break;
		}

		if (!HasAddress())
		{
			m_connected = false;
			Hashtable data = ErrorData(ERROR_OFFLINE, "M3Server.Login");
			if (quiet)
				data["shown"] = true;
			eventError.Dispatch(new EventData(data));
			yield break;
		}

		m_loggingIn = true;
		m_retrying = retry;

		M3PlayerData kPlayer = M3Model.instance.m_kPlayer;
		WWWForm form = new WWWForm();
		form.AddField("playerid", LoginPlayerId());
		form.AddField("secret", Mgr<ArchiveMgr>.inst.platform.GetString((int)ArchiveMgr.Slots.Player, "secret", string.Empty));
		form.AddField("fb", SocialId(Mgr<SocialMgr>.inst.facebook, kPlayer.m_facebookId));
		form.AddField("psn", SocialId(Mgr<SocialMgr>.inst.psn, kPlayer.m_psnId));
		form.AddField("version", Version.FULL);

		Reply reply = new Reply();
		IEnumerator exchange = Exchange("login", form, null, true, reply);
		while (exchange.MoveNext())
			yield return exchange.Current;

		m_loggingIn = false;
		m_retrying = false;
		if (reply.failed)
		{
			m_connected = false;
			yield break;
		}

		OnLoggedIn(reply.result);
	}

	/// <summary>The player id the server knows: the archive's, which the developer login may have changed, else the model's.</summary>
	protected virtual string LoginPlayerId()
	{
		string id = Mgr<ArchiveMgr>.inst.platform.GetString((int)ArchiveMgr.Slots.Player, "player", string.Empty);
		if (string.IsNullOrEmpty(id))
			id = M3Model.instance.m_kPlayer.m_playerId;
		return id ?? string.Empty;
	}

	protected static string SocialId(ISocialPlatform kPlatform, string fallback)
	{
		if (kPlatform != null && kPlatform.authenticated && kPlatform.user != null && !string.IsNullOrEmpty(kPlatform.user.id))
			return kPlatform.user.id;
		return fallback ?? string.Empty;
	}

	/// <summary>
	/// Takes the login result: "session" (token sent with every request), "hash" (m_playerHash),
	/// "player" (the player record, restored into the model), "friends" (list of friend records),
	/// "delta" and "release" (config overlay kept for the next start). Every key is optional.
	/// </summary>
	protected virtual void OnLoggedIn(Hashtable result)
	{
		m_session = Text(result["session"]);
		if (result["hash"] != null)
			m_playerHash = Text(result["hash"]);
		m_connected = true;

		Hashtable record = result["player"] as Hashtable;
		if (record != null)
			M3Model.instance.NetworkRestorePlayer(record);

		StoreConfigDelta(result["delta"] as Hashtable, result["release"] as string);

		M3PlayerData kPlayer = M3Model.instance.m_kPlayer;
		M3Friend you = GetYou();
		you.sId = kPlayer.m_playerId;
		you.fbId = SocialId(Mgr<SocialMgr>.inst.facebook, kPlayer.m_facebookId);
		you.bFB = you.fbId != string.Empty;
		if (Mgr<SocialMgr>.inst.facebook != null && Mgr<SocialMgr>.inst.facebook.authenticated)
			you.SetSocialUser(Mgr<SocialMgr>.inst.facebook.user);
		ParseFriends(result["friends"] as ArrayList);

		eventSent.Dispatch();
		eventFriends.Dispatch();
		if (Mgr<SocialMgr>.inst.facebook != null && Mgr<SocialMgr>.inst.facebook.authenticated)
			eventFacebookReady.Dispatch();
		eventDone.Dispatch();

		// A receipt that could not be checked in an earlier session is checked now.
		if (kPlayer.GetPendingPurchase() != string.Empty && !m_verifyingPending)
			StartCoroutine(JobVerifyPendingPurchase());
	}

	/// <summary>Keeps the server's config overlay encrypted in slot 0 ("delta"), read back by M3Model.PostProcessConfig at the next start.</summary>
	protected virtual void StoreConfigDelta(Hashtable delta, string release)
	{
		if (delta == null && release == null)
			return;
		if (delta != null)
			Mgr<ArchiveMgr>.inst.platform.SetString((int)ArchiveMgr.Slots.Preferences, "delta", DordaZoCrypto.Encrypt(MiniJSON.JsonEncode(delta), DELTA_KEY));
		if (release != null)
			Mgr<ArchiveMgr>.inst.platform.SetString((int)ArchiveMgr.Slots.Preferences, "release", release);
		Mgr<ArchiveMgr>.inst.platform.Save();
	}

	#endregion

	#region Friends and scores

	public virtual M3Friend GetYou()
	{
		if (m_kYou == null)
		{
			string id = (M3Model.instance != null && M3Model.instance.m_kPlayer != null) ? M3Model.instance.m_kPlayer.m_playerId : null;
			m_kYou = new M3Friend(id ?? string.Empty);
		}
		return m_kYou;
	}

	public virtual M3Friend GetFriendById(string id)
	{
		if (string.IsNullOrEmpty(id))
			return null;
		foreach (M3Friend friend in AllFriends())
			if (friend.sId == id || (friend.fbId != string.Empty && friend.fbId == id) || (friend.psn != string.Empty && friend.psn == id))
				return friend;
		return null;
	}

	/// <summary>The first friend whose progress stands at the level, for the map node.</summary>
	public virtual M3Friend GetFriendAtLevel(int level)
	{
		foreach (M3Friend friend in AllFriends())
			if (friend.iLevel == level)
				return friend;
		return null;
	}

	protected virtual IEnumerable<M3Friend> AllFriends()
	{
		foreach (M3Friend friend in m_aFBActiveFriends)
			yield return friend;
		foreach (M3Friend friend in m_aPSNActiveFriends)
			yield return friend;
	}

	/// <summary>
	/// Fills a friend's scores from the server's "hs" text: a JSON object, or "key:value" pairs separated
	/// by ',', ';' or new lines (keys such as "hsDiamondsW0"; the value "None" keeps the old score).
	/// </summary>
	public virtual void ParseScores(M3Friend who, string scores)
	{
		if (who == null || string.IsNullOrEmpty(scores))
			return;

		string text = scores.Trim();
		if (text.StartsWith("{"))
		{
			Hashtable table = MiniJSON.JsonDecode(text) as Hashtable;
			if (table != null)
				foreach (DictionaryEntry entry in table)
					who.AddHighScore(entry.Key.ToString(), entry.Value == null ? "None" : Text(entry.Value));
			return;
		}

		foreach (string pair in text.Split(new char[] { ',', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int colon = pair.IndexOfAny(new char[] { ':', '=' });
			if (colon > 0)
				who.AddHighScore(pair.Substring(0, colon).Trim(), pair.Substring(colon + 1).Trim());
		}
	}

	/// <summary>Wood collected from a reward: the player's own leaderboard entry counts it, and the server hears of it.</summary>
	public virtual void IncrementDiamonds(int n)
	{
		GetYou().IncrementDiamonds(n);
		if (IsConnected())
		{
			WWWForm form = NewForm();
			form.AddField("count", n);
			StartCoroutine(JobReport("incrementDiamonds", form));
		}
	}

	/// <summary>Friend records { "id", "name", "fb", "psn", "level", "hs" }; those with a PSN id go to the PSN list, the others to the Facebook list.</summary>
	protected virtual void ParseFriends(ArrayList friends)
	{
		if (friends == null)
			return;

		m_aFBActiveFriends = new List<M3Friend>();
		m_aPSNActiveFriends = new List<M3Friend>();
		ISocialPlatform kFacebook = Mgr<SocialMgr>.inst.facebook;
		foreach (object item in friends)
		{
			Hashtable data = item as Hashtable;
			if (data == null || data["id"] == null)
				continue;

			M3Friend friend = new M3Friend(Text(data["id"]));
			if (data["name"] != null) friend.sName = Text(data["name"]);
			friend.fbId = Text(data["fb"]);
			friend.psn = Text(data["psn"]);
			friend.bFB = friend.fbId != string.Empty;
			friend.bPSN = friend.psn != string.Empty;
			friend.iLevel = OlMathUtils.TryParse(Text(data["level"]), 0);
			if (data["hs"] is Hashtable)
				ParseScores(friend, MiniJSON.JsonEncode(data["hs"]));
			else
				ParseScores(friend, Text(data["hs"]));
			if (friend.bFB && kFacebook != null)
				friend.SetSocialUser(kFacebook.FindFriend(friend.fbId));

			if (friend.bPSN)
				m_aPSNActiveFriends.Add(friend);
			else
				m_aFBActiveFriends.Add(friend);
		}
	}

	#endregion

	#region Level

	public virtual IEnumerator StartLevel(string level, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("level", level ?? string.Empty);
		return Request("startLevel", form, onSuccess, onFailure, false);
	}

	/// <summary>
	/// The level result; the chest id names the slot reels paid for. The result may hold "reward", a
	/// chain of tables { "reward": id, "child": next }. Without a session success gets null, and the
	/// caller grants the offline chest.
	/// </summary>
	public virtual IEnumerator EndLevel(string levelId, int rounds, int damage, int starsMask, int wood, string chestId, ICallable onSuccess, ICallable onFailure)
	{
		if (!IsConnected())
		{
			CallSuccess(onSuccess, true, null);
			yield break;
		}

		WWWForm form = NewForm();
		form.AddField("level", levelId ?? string.Empty);
		form.AddField("rounds", rounds);
		form.AddField("damage", damage);
		form.AddField("stars", starsMask);
		form.AddField("wood", wood);
		form.AddField("chest", chestId ?? string.Empty);
		IEnumerator call = Request("endLevel", form, onSuccess, onFailure, true);
		while (call.MoveNext())
			yield return call.Current;
	}

	/// <summary>Giving up; the caller keeps keepWood itself.</summary>
	public virtual IEnumerator FailLevel(int keepWood, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("level", CurrentLevel());
		form.AddField("wood", keepWood);
		return Request("failLevel", form, onSuccess, onFailure, false);
	}

	/// <summary>A paid continue; the model spends the gold itself.</summary>
	public virtual IEnumerator ContinueLevel(ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("level", CurrentLevel());
		return Request("continueLevel", form, onSuccess, onFailure, false);
	}

	/// <summary>A consumable the model has already used.</summary>
	public virtual IEnumerator UseConsumable(M3ConsumableData kItem, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("item", kItem != null ? kItem.m_sId : string.Empty);
		form.AddField("level", CurrentLevel());
		return Request("useConsumable", form, onSuccess, onFailure, false);
	}

	/// <summary>Fire and forget: the player's totals.</summary>
	public virtual IEnumerator SaveStats()
	{
		if (!IsConnected())
			yield break;
		WWWForm form = NewForm();
		if (M3Model.instance.m_kStats != null)
			form.AddField("totalStats", MiniJSON.JsonEncode(M3Model.instance.m_kStats.Serialize()));
		IEnumerator job = JobReport("saveStats", form);
		while (job.MoveNext())
			yield return job.Current;
	}

	protected virtual string CurrentLevel()
	{
		return M3Model.instance != null ? (M3Model.instance.GetLevelName() ?? string.Empty) : string.Empty;
	}

	#endregion

	#region Store, heroes, rewards

	/// <summary>An item the model has already bought with gold or keys.</summary>
	public virtual IEnumerator BuyItem(string itemId, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("item", itemId ?? string.Empty);
		return Request("buyItem", form, onSuccess, onFailure, false);
	}

	/// <summary>A rank the model has already raised; bGold tells the currency (true gold, false wood).</summary>
	public virtual IEnumerator UpgradeHero(HeroIndex hero, bool bGold, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("hero", (int)hero);
		form.AddField("gold", bGold ? 1 : 0);
		form.AddField("rank", M3Model.instance.GetHeroRank(hero));
		return Request("upgradeHero", form, onSuccess, onFailure, false);
	}

	/// <summary>Claims a pending reward; success gets the result, whose "reward" chain the caller grants.</summary>
	public virtual IEnumerator ConsumePendingReward(string rewardId, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("reward", rewardId ?? string.Empty);
		return Request("consumePendingReward", form, onSuccess, onFailure, true);
	}

	public virtual IEnumerator DailyChallenge(string questId, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("quest", questId ?? string.Empty);
		return Request("dailyChallenge", form, onSuccess, onFailure, true);
	}

	public virtual IEnumerator SetPollResult(string source, int rank, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("source", source ?? string.Empty);
		form.AddField("rank", rank);
		return Request("setPollResult", form, onSuccess, onFailure, false);
	}

	/// <summary>Stores the region with the server, then in the player data.</summary>
	public virtual IEnumerator SetSonyRegion(string region, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("region", region ?? string.Empty);
		Reply reply = new Reply();
		IEnumerator call = Request("setSonyRegion", form, null, onFailure, false, reply);
		while (call.MoveNext())
			yield return call.Current;
		if (reply.failed)
			yield break;
		M3Model.instance.SetSonyRegion(region);
		CallSuccess(onSuccess, false, reply.result);
	}

	/// <summary>Asks the server for the player's support ticket id (result "support") and keeps it in the model.</summary>
	public virtual IEnumerator GetSupport(ICallable onSuccess, ICallable onFailure)
	{
		Reply reply = new Reply();
		IEnumerator call = Request("getSupport", NewForm(), null, onFailure, false, reply);
		while (call.MoveNext())
			yield return call.Current;
		if (reply.failed)
			yield break;
		string support = Text(reply.result["support"]);
		if (support == string.Empty)
		{
			DebugInternal.LogError("M3Server.GetSupport: the reply holds no ticket id");
			CallFailure(onFailure, ERROR_OFFLINE);
			yield break;
		}
		M3Model.instance.SetSupport(support);
		CallSuccess(onSuccess, false, reply.result);
	}

	/// <summary>
	/// Asks the server for the player's voucher code (result "voucher") and keeps it in the player data.
	/// A reply without a code is a failure: the caller asks again on every success.
	/// </summary>
	public virtual IEnumerator AssignVoucherCode(ICallable onSuccess, ICallable onFailure)
	{
		Reply reply = new Reply();
		IEnumerator call = Request("assignVoucherCode", NewForm(), null, onFailure, false, reply);
		while (call.MoveNext())
			yield return call.Current;
		if (reply.failed)
			yield break;
		string voucher = Text(reply.result["voucher"]);
		if (voucher == string.Empty || voucher == "UNLOCKED")
		{
			DebugInternal.LogError("M3Server.AssignVoucherCode: the reply holds no voucher code");
			CallFailure(onFailure, ERROR_OFFLINE);
			yield break;
		}
		M3Model.instance.AssignVoucherCode(voucher);
		M3Model.instance.m_kPlayer.ForceSave();
		CallSuccess(onSuccess, false, reply.result);
	}

	#endregion

	#region Bridge teams

	/// <summary>Success gets the invitations as two arrays: "invites" and "fbInvites" (lists, or texts joined with ';').</summary>
	public virtual IEnumerator BridgeTeamCheck(ICallable onSuccess, ICallable onFailure)
	{
		Reply reply = new Reply();
		IEnumerator call = Request("bridgeTeamCheck", NewForm(), null, onFailure, false, reply);
		while (call.MoveNext())
			yield return call.Current;
		if (reply.failed)
			yield break;
		if (onSuccess != null)
			onSuccess.Call(new object[] { TextArray(reply.result["invites"]), TextArray(reply.result["fbInvites"]) });
	}

	/// <summary>Registers a new team; once the server has it, the team is STARTED (as a team read back from the server is).</summary>
	public virtual IEnumerator BridgeTeamStart(M3BridgeTeam bt, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("team", bt != null ? bt.sName : string.Empty);
		if (bt != null)
		{
			form.AddField("bridge", bt.iBridgeIndex);
			form.AddField("region", bt.iRegion);
			form.AddField("required", bt.iRequiredFriends);
			form.AddField("requiredDaily", bt.iRequiredDaily);
			form.AddField("requiredStars", bt.iRequiredStars);
		}
		Reply reply = new Reply();
		IEnumerator call = Request("bridgeTeamStart", form, null, onFailure, false, reply);
		while (call.MoveNext())
			yield return call.Current;
		if (reply.failed)
			yield break;
		if (bt != null && bt.status == M3BridgeTeamStatus.NEW)
		{
			bt.status = M3BridgeTeamStatus.STARTED;
			M3Model.instance.m_kPlayer.SetDirty();
		}
		CallSuccess(onSuccess, false, reply.result);
	}

	/// <summary>The caller unlocks the bridge on success.</summary>
	public virtual IEnumerator BridgeTeamBuild(string teamName, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("team", teamName ?? string.Empty);
		return Request("bridgeTeamBuild", form, onSuccess, onFailure, false);
	}

	/// <summary>Helpers bought with gold; the caller spends the gold on success.</summary>
	public virtual IEnumerator BridgeTeamGold(string teamName, int count, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("team", teamName ?? string.Empty);
		form.AddField("count", count);
		return Request("bridgeTeamGold", form, onSuccess, onFailure, false);
	}

	/// <summary>Friends invited through the social platform, ids joined with ';'.</summary>
	public virtual IEnumerator BridgeTeamInvite(string teamName, string ids, int count, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("team", teamName ?? string.Empty);
		form.AddField("ids", ids ?? string.Empty);
		form.AddField("count", count);
		return Request("bridgeTeamInvite", form, onSuccess, onFailure, false);
	}

	/// <summary>
	/// Answers a friend's invitation. bFacebook tells an invitation that came through Facebook (the check
	/// returns server and Facebook invitations apart); the only caller passes false.
	/// </summary>
	public virtual IEnumerator BridgeTeamAccept(string teamName, string friendId, bool bFacebook, ICallable onSuccess, ICallable onFailure)
	{
		return BridgeTeamAnswer("bridgeTeamAccept", teamName, friendId, bFacebook, onSuccess, onFailure);
	}

	public virtual IEnumerator BridgeTeamDecline(string teamName, string friendId, bool bFacebook, ICallable onSuccess, ICallable onFailure)
	{
		return BridgeTeamAnswer("bridgeTeamDecline", teamName, friendId, bFacebook, onSuccess, onFailure);
	}

	protected virtual IEnumerator BridgeTeamAnswer(string name, string teamName, string friendId, bool bFacebook, ICallable onSuccess, ICallable onFailure)
	{
		WWWForm form = NewForm();
		form.AddField("team", teamName ?? string.Empty);
		form.AddField("friend", friendId ?? string.Empty);
		form.AddField("facebook", bFacebook ? 1 : 0);
		return Request(name, form, onSuccess, onFailure, false);
	}

	#endregion

	#region Receipts of real-money purchases

	/// <summary>
	/// The store has a receipt for a gold pack (data "item", "receipt"; on Vita also the ticket "data").
	/// It is kept as the pending purchase until the server has answered, so it survives a lost session.
	/// </summary>
	protected virtual void OnVerifyReceipt(EventData kEvent)
	{
		if (kEvent == null || kEvent.data == null)
			return;
		IStoreItem item = kEvent.data["item"] as IStoreItem;
		string itemId = (item != null && item.id != null) ? item.id.ToString() : string.Empty;
		string receipt = Text(kEvent.data["receipt"]);
		byte[] ticket = kEvent.data["data"] as byte[];

		Hashtable pending = new Hashtable();
		pending.Add("item", itemId);
		pending.Add("receipt", receipt);
		if (ticket != null)
			pending.Add("ticket", Convert.ToBase64String(ticket));
		string record = MiniJSON.JsonEncode(pending);
		// Only one receipt is kept pending; a second one is still checked now.
		if (M3Model.instance.GetGoldStoreItemById(itemId) != null)
			M3Model.instance.m_kPlayer.AddPendingPurchase(record);

		StartCoroutine(JobVerifyReceipt(pending, record));
	}

	protected virtual IEnumerator JobVerifyPendingPurchase()
	{
		m_verifyingPending = true;
		string record = M3Model.instance.m_kPlayer.GetPendingPurchase();
		Hashtable pending = MiniJSON.JsonDecode(record) as Hashtable;
		if (pending == null)
		{
			M3Model.instance.m_kPlayer.ClearPendingPurchase();
		}
		else
		{
			IEnumerator job = JobVerifyReceipt(pending, record);
			while (job.MoveNext())
				yield return job.Current;
		}
		m_verifyingPending = false;
	}

	/// <summary>
	/// Gold is credited only when the server's result holds "verified": true (a JSON true, nothing else).
	/// A refused receipt is dropped; one that could not be checked (offline, no reply) stays pending.
	/// </summary>
	protected virtual IEnumerator JobVerifyReceipt(Hashtable pending, string record)
	{
		// Every listener of the store's event sees it before the outcome arrives.
		yield return null;

		string itemId = Text(pending["item"]);
		M3StoreItem kItem = M3Model.instance.GetGoldStoreItemById(itemId);
		if (kItem == null)
		{
			DebugInternal.LogError("M3Server: receipt for an unknown gold pack '" + itemId + "'");
			ClearPendingPurchase(record);
			eventVerifyReceiptFailure.Dispatch();
			yield break;
		}
		if (!IsConnected())
		{
			eventVerifyReceiptFailure.Dispatch();
			yield break;
		}

		WWWForm form = NewForm();
		form.AddField("item", itemId);
		form.AddField("receipt", Text(pending["receipt"]));
		if (pending["ticket"] != null)
			form.AddField("ticket", Text(pending["ticket"]));
		Reply reply = new Reply();
		IEnumerator exchange = Exchange("verifyReceipt", form, null, false, reply);
		while (exchange.MoveNext())
			yield return exchange.Current;

		if (reply.failed)
		{
			eventVerifyReceiptFailure.Dispatch();
			yield break;
		}

		M3PlayerData kPlayer = M3Model.instance.m_kPlayer;
		ClearPendingPurchase(record);
		object verified = reply.result["verified"];
		if (verified is bool && (bool)verified)
		{
			M3Model.instance.AddGold(kItem.m_quantity);
			kPlayer.ForceSave();
			eventVerifyReceiptSuccess.Dispatch();
		}
		else
		{
			DebugInternal.LogError("M3Server: the server refused the receipt for '" + itemId + "'");
			eventVerifyReceiptFailure.Dispatch();
		}
	}

	/// <summary>Drops the pending purchase if it is this receipt's record (another one may be waiting).</summary>
	protected virtual void ClearPendingPurchase(string record)
	{
		if (M3Model.instance.m_kPlayer.GetPendingPurchase() == record)
			M3Model.instance.m_kPlayer.ClearPendingPurchase();
	}

	#endregion

	#region Requests

	/// <summary>What a request came back with; failed means the failure callback has been called.</summary>
	protected class Reply
	{
		public Hashtable result;
		public bool failed;
	}

	/// <summary>Passes on the failure at most once and remembers that it happened.</summary>
	protected class FailureGuard : ICallable
	{
		private readonly ICallable m_inner;
		public bool called;

		public FailureGuard(ICallable inner)
		{
			m_inner = inner;
		}

		public object Call(object[] args)
		{
			if (called)
				return null;
			called = true;
			return m_inner != null ? m_inner.Call(args) : null;
		}
	}

	/// <summary>Every request carries the player id and the session token.</summary>
	protected virtual WWWForm NewForm()
	{
		WWWForm form = new WWWForm();
		form.AddField("playerid", (M3Model.instance != null && M3Model.instance.m_kPlayer != null) ? (M3Model.instance.m_kPlayer.m_playerId ?? string.Empty) : string.Empty);
		form.AddField("session", m_session ?? string.Empty);
		return form;
	}

	protected virtual string Url(string name)
	{
		return m_serverUrl.EndsWith("/") ? m_serverUrl + name : m_serverUrl + "/" + name;
	}

	protected IEnumerator Request(string name, WWWForm form, ICallable onSuccess, ICallable onFailure, bool passResult)
	{
		return Request(name, form, onSuccess, onFailure, passResult, new Reply());
	}

	/// <summary>
	/// One call with callbacks: without a session the failure comes at once with ERROR_OFFLINE; otherwise
	/// the request goes out, and success follows a reply that holds a result (a null onSuccess leaves the
	/// success to the caller, which reads the reply).
	/// </summary>
	protected virtual IEnumerator Request(string name, WWWForm form, ICallable onSuccess, ICallable onFailure, bool passResult, Reply reply)
	{
		if (!IsConnected())
		{
			reply.failed = true;
			CallFailure(onFailure, ERROR_OFFLINE);
			yield break;
		}

		IEnumerator exchange = Exchange(name, form, onFailure, false, reply);
		while (exchange.MoveNext())
			yield return exchange.Current;

		if (!reply.failed)
			CallSuccess(onSuccess, passResult, reply.result);
	}

	/// <summary>Fire and forget: sent only over a live session, and nobody is called back.</summary>
	protected virtual IEnumerator JobReport(string name, WWWForm form)
	{
		if (!IsConnected())
			yield break;
		IEnumerator exchange = Exchange(name, form, null, false, new Reply());
		while (exchange.MoveNext())
			yield return exchange.Current;
	}

	/// <summary>
	/// Sends the request and waits for M3ServerProcessResults on the boot manager. It calls the failure on
	/// a timeout, an HTTP error or an error in the reply; a reply with neither a result nor an error fails
	/// here with ERROR_NO_RESULT. A successful reply leaves its result table in reply.result.
	/// </summary>
	protected virtual IEnumerator Exchange(string name, WWWForm form, ICallable onFailure, bool login, Reply reply)
	{
		FailureGuard guard = new FailureGuard(onFailure);
		StartBusy();
		WWW loader = new WWW(Url(name), form);
		M3ServerProcessResults processor = new M3ServerProcessResults();
		IEnumerator job = login ? processor.ProcessResultsLogin(loader, guard) : processor.ProcessResults(loader, guard);
		MonoBehaviour host = BootMgr.inst != null ? (MonoBehaviour)BootMgr.inst : this;
		yield return host.StartCoroutine(job);

		reply.result = processor.result;
		if (!guard.called && reply.result == null)
		{
			DebugInternal.LogError("M3Server. " + name + ": the reply holds no result");
			eventError.Dispatch(new EventData(ErrorData(ERROR_NO_RESULT, "M3Server." + name)));
			guard.Call(new object[] { ERROR_NO_RESULT });
		}
		reply.failed = guard.called;
	}

	protected static void CallSuccess(ICallable onSuccess, bool passResult, Hashtable result)
	{
		if (onSuccess == null)
			return;
		if (passResult)
			onSuccess.Call(new object[] { result });
		else
			onSuccess.Call(new object[0]);
	}

	protected static void CallFailure(ICallable onFailure, string error)
	{
		if (onFailure != null)
			onFailure.Call(new object[] { error });
	}

	/// <summary>A reply value as text; null gives "".</summary>
	protected static string Text(object value)
	{
		if (value == null)
			return string.Empty;
		if (value is double)
		{
			double d = (double)value;
			if (d == Math.Floor(d) && Math.Abs(d) < 1e15)
				return ((long)d).ToString();
		}
		return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>A list of texts from a reply: a JSON list, or a text joined with ';'. Never null.</summary>
	protected static string[] TextArray(object value)
	{
		ArrayList list = value as ArrayList;
		if (list != null)
		{
			string[] texts = new string[list.Count];
			for (int i = 0; i < list.Count; i++)
				texts[i] = Text(list[i]);
			return texts;
		}
		string text = Text(value);
		return text == string.Empty ? new string[0] : text.Split(';');
	}

	#endregion

	#region Callback forms of the call sites that pass method groups

	// These callers hand over plain methods (void(), void(string), void(Hashtable)); each form is wrapped
	// into the ICallable that M3ServerProcessResults calls.

	public virtual IEnumerator StartLevel(string level, Action onSuccess, Action<string> onFailure)
	{
		return StartLevel(level, Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator EndLevel(string levelId, int rounds, int damage, int starsMask, int wood, string chestId, Action<Hashtable> onSuccess, Action<string> onFailure)
	{
		return EndLevel(levelId, rounds, damage, starsMask, wood, chestId, Wrap(onSuccess), Wrap(onFailure));
	}

	/// <summary>ContinueMenu's failure handler takes no error.</summary>
	public virtual IEnumerator FailLevel(int keepWood, Action onSuccess, Action onFailure)
	{
		return FailLevel(keepWood, Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator ContinueLevel(Action onSuccess, Action<string> onFailure)
	{
		return ContinueLevel(Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator UseConsumable(M3ConsumableData kItem, Action onSuccess, Action<string> onFailure)
	{
		return UseConsumable(kItem, Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator UpgradeHero(HeroIndex hero, bool bGold, Action onSuccess, Action<string> onFailure)
	{
		return UpgradeHero(hero, bGold, Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator ConsumePendingReward(string rewardId, Action<Hashtable> onSuccess, Action<string> onFailure)
	{
		return ConsumePendingReward(rewardId, Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator DailyChallenge(string questId, Action<Hashtable> onSuccess, Action<string> onFailure)
	{
		return DailyChallenge(questId, Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator SetSonyRegion(string region, Action onSuccess, Action<string> onFailure)
	{
		return SetSonyRegion(region, Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator AssignVoucherCode(Action onSuccess, Action<string> onFailure)
	{
		return AssignVoucherCode(Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator BridgeTeamStart(M3BridgeTeam bt, Action onSuccess, Action<string> onFailure)
	{
		return BridgeTeamStart(bt, Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator BridgeTeamBuild(string teamName, Action onSuccess, Action<string> onFailure)
	{
		return BridgeTeamBuild(teamName, Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator BridgeTeamGold(string teamName, int count, Action onSuccess, Action<string> onFailure)
	{
		return BridgeTeamGold(teamName, count, Wrap(onSuccess), Wrap(onFailure));
	}

	public virtual IEnumerator BridgeTeamInvite(string teamName, string ids, int count, Action onSuccess, Action<string> onFailure)
	{
		return BridgeTeamInvite(teamName, ids, count, Wrap(onSuccess), Wrap(onFailure));
	}

	protected static ICallable Wrap(Action callback)
	{
		return callback == null ? null : CallableWrapper.From(callback);
	}

	protected static ICallable Wrap(Action<string> callback)
	{
		return callback == null ? null : CallableWrapper.From(callback);
	}

	protected static ICallable Wrap(Action<Hashtable> callback)
	{
		return callback == null ? null : new ResultCallable(callback);
	}

	/// <summary>A success handler that takes the result table (null when there is none).</summary>
	protected sealed class ResultCallable : ICallable
	{
		private readonly Action<Hashtable> m_callback;

		public ResultCallable(Action<Hashtable> callback)
		{
			m_callback = callback;
		}

		public object Call(object[] args)
		{
			m_callback((args != null && args.Length > 0) ? args[0] as Hashtable : null);
			return null;
		}
	}

	#endregion
}
