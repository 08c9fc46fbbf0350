/*
 * Keeps each save slot's key/value data in memory as a hashtable and moves it to and from the Vita
 * saved-game plugin as UTF-8 JSON. Registration creates one ArchiveData per slot from ArchiveMgr's
 * slot count and quotas, then starts a load. Load and save run as coroutines on BootMgr that walk
 * the slots in order, issue one plugin request for the slot at m_active, and wait until a plugin
 * callback sets that slot's loaded or saved flag. Callbacks reach the slot through m_active, so
 * the code relies on one request at a time. Setters mark slots dirty, and saving writes only dirty
 * slots.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using Sony.Vita;
using Sony.Vita.SavedGame;
using SavedGame = Sony.Vita.SavedGame;
using CyvoRa;

[System.Serializable]
public class ArchivePlatformVita : IArchivePlatform
{
	/// <summary>
	/// State for one slot: data holds the decoded JSON table, and the flags pass results from the
	/// plugin callbacks back to the waiting jobs.
	/// </summary>
	[System.Serializable]
	public class ArchiveData
	{
		public System.Collections.Hashtable data;

		public int quota;
		/// <summary>
		/// Allocated once at the full quota and reused on every save, so the whole quota-sized
		/// array goes to the plugin each time.
		/// </summary>
		public byte[] buffer;

		/// <summary>
		/// Set by every setter, DeleteKey and any load that yields no usable table; cleared only by
		/// a successful decode or a completed save.
		/// </summary>
		public bool dirty;
		/// <summary>
		/// Each of saved and loaded is set true by every outcome callback for its request,
		/// including errors, cancel and no data, so the waiting loop always ends.
		/// </summary>
		public bool saved;
		public bool loaded;
		public bool error;

		public ArchiveData(int nQuota)
		{
			data = new System.Collections.Hashtable();

			quota = nQuota;
			buffer = new byte[quota];
		}
	}

	/// <summary>
	/// Index is the slot number, filled once in OnRegister.
	/// </summary>
	protected System.Collections.Generic.List<ArchiveData> m_list;
	/// <summary>
	/// Slot of the load or save in progress; the archive property and all plugin callbacks resolve
	/// through it.
	/// </summary>
	protected int m_active;

	/// <summary>
	/// Cleared by Load and set only when JobLoad finishes; stays false if a load error stopped the
	/// pass.
	/// </summary>
	protected bool m_ready;

	public ArchivePlatformVita()
	{
		m_list = new System.Collections.Generic.List<ArchiveData>();

		SavedGame.Main.OnLog += OnLog;
		SavedGame.Main.OnLogWarning += OnLogWarning;
		SavedGame.Main.OnLogError += OnLogError;
		
		SavedGame.SaveLoad.OnGameSaved += OnSavedGameSaved;
		SavedGame.SaveLoad.OnGameLoaded += OnSavedGameLoaded;
		SavedGame.SaveLoad.OnCanceled += OnSavedGameCanceled;
		SavedGame.SaveLoad.OnSaveError += OnSaveError;
		SavedGame.SaveLoad.OnLoadError += OnLoadError;
		SavedGame.SaveLoad.OnLoadNoData += OnLoadNoData;
	}

	/// <summary>
	/// Bytes of the save buffer zeroed per frame. Example: quota 2,000,000 and 100,000 bytes of
	/// JSON clear 921600 from 100000, 921600 from 1021600, then 56800 from 1943200, over three
	/// frames.
	/// </summary>
	[System.NonSerialized]
	protected static int ATOMIC_BUFFER_SIZE = 921600;

	/// <summary>
	/// Initialise runs before any other plugin setup, and the slot list must be filled before Load,
	/// whose job indexes it.
	/// </summary>
	public override void OnRegister()
	{
		SavedGame.Main.Initialise();
		SavedGame.SaveLoad.SetEmptySlotIconPath(Application.streamingAssetsPath+"/SaveIconEmpty.png");

		int kSlots = Mgr<ArchiveMgr>.inst.GetSlotCount();
		SavedGame.SaveLoad.SetSlotCount(kSlots);
		m_list.Capacity = kSlots;

		for(int i=0; i<kSlots; ++i)
			m_list.Add(new ArchiveData(Mgr<ArchiveMgr>.inst.GetSlotQuota(i)));

		Load();
	}

	public override void OnUpdate()		{ SavedGame.Main.Update(); }

	/// <summary>
	/// Also pumps the plugin, so a caller polling readiness drives the callbacks that finish the
	/// load.
	/// </summary>
	public override bool IsReady()
	{
		SavedGame.Main.Update();

		return m_ready;
	}

	public override bool IsDirty()
	{
		bool bDirty = false;
		for(int i=0; i<m_list.Count; ++i)
		{
			if(m_list[i].dirty)
			{
				bDirty = true;
				break;
			}
		}

		return bDirty;
	}

	protected virtual ArchiveData archive {
		get {
			return m_list[m_active];
		}
	}
												#region SavedGame.Main

	protected virtual void OnLog(SavedGame.Messages.PluginMessage msg) {}
	protected virtual void OnLogWarning(SavedGame.Messages.PluginMessage msg)
	{
		DebugInternal.LogWarning(msg.Text);
	}
	protected virtual void OnLogError(SavedGame.Messages.PluginMessage msg)
	{
		DebugInternal.LogError(msg.Text);
	}

	#endregion

	#region Load

	public virtual void Load()
	{
		m_ready = false;
		BootMgr.inst.PushJob(JobLoad(0, false));
	}

	/// <summary>
	/// Loads slots from nSlotStart upward once the plugin is idle. The first error stops the pass
	/// with m_ready false unless bIgnoreErrors is set, in which case every later slot is tried and
	/// m_ready ends true.
	/// </summary>
	protected virtual IEnumerator JobLoad(int nSlotStart, bool bIgnoreErrors)
	{
		while(SavedGame.SaveLoad.IsBusy) yield return null;

		bool bReady = true;

		m_active = nSlotStart;
		while(m_active < m_list.Count)
		{
			archive.error = false;
			archive.loaded = false;
			// The result arrives through OnSavedGameLoaded, OnLoadError or OnLoadNoData, each of
			// which sets loaded.
			SavedGame.SaveLoad.AutoLoadGame(m_active);
			while(!archive.loaded) yield return null;

			if((bIgnoreErrors == false) && archive.error)
			{
				bReady = false;
				break;
			}

			++m_active;
		}

		m_ready = bReady;
	}

	/// <summary>
	/// Decoding runs as its own coroutine and loaded is set only at its end, so JobLoad cannot
	/// advance m_active mid-decode.
	/// </summary>
	protected virtual void OnSavedGameLoaded(SavedGame.Messages.PluginMessage msg)
	{
		MonoBehaviour kBootMonoBehaviour = BootMgr.inst;
		kBootMonoBehaviour.StartCoroutine(JobLoaded());
	}

	/// <summary>
	/// Yields between fetch, UTF-8 decode and asynchronous JSON decode to spread the work over
	/// frames. A null result or a JSON root that is not a hashtable leaves the slot with an empty
	/// table marked dirty, so the next save writes it.
	/// </summary>
	protected virtual IEnumerator JobLoaded()
	{
		byte[] kBytes = SavedGame.SaveLoad.GetLoadedGame();
		yield return null;

		if(kBytes != null)
		{
			string strData = System.Text.Encoding.UTF8.GetString(kBytes, 0, kBytes.Length);
			yield return null;

			MiniJSONAsync kJsonAsync = new MiniJSONAsync();
			yield return BootMgr.inst.StartCoroutine(kJsonAsync.JsonDecode(strData));
			archive.data = kJsonAsync.result as System.Collections.Hashtable;
			archive.dirty = false;
		}
		else
		{
			DebugInternal.LogWarning("No data");
			archive.data = null;
		}

		if(archive.data == null)
		{
			archive.data = new System.Collections.Hashtable();
			archive.dirty = true;
		}

		archive.loaded = true;
	}

	/// <summary>
	/// The slot gets an empty dirty table and is released with error set, so JobLoad stops. Yes
	/// restarts loading at this slot; no resumes at the next slot with errors ignored.
	/// </summary>
	protected virtual void OnLoadError(SavedGame.Messages.PluginMessage msg)
	{
		SavedGame.ResultCode kCode = new SavedGame.ResultCode();
		SavedGame.SaveLoad.GetLastError(out kCode);
		DebugInternal.LogWarning("Failed to load: " + kCode.className + ": " + kCode.lastError + ", sce error 0x" + kCode.lastErrorSCE.ToString("X8"));

		archive.data = new Hashtable();
		archive.dirty = true;
		archive.loaded = true;

		// error
		archive.error = true;
		Mgr<DialogMgr>.inst.platform.ShowDialogYesNo(Mgr<LocalizationMgr>.inst.StringLookup("DialogVitaLoadFailed", new Boo.Lang.Hash(){{"slot", m_active}}), BootMgr.JobPriority.High);
		Mgr<DialogMgr>.inst.eventButtonYes += OnRetryLoad;
		Mgr<DialogMgr>.inst.eventButtonNo += OnIgnoreLoad;
	}

	/// <summary>
	/// Both handlers unsubscribe both events, so only one answer is acted on.
	/// </summary>
	protected virtual void OnRetryLoad(EventData kEvent)
	{
		Mgr<DialogMgr>.inst.eventButtonYes -= OnRetryLoad;
		Mgr<DialogMgr>.inst.eventButtonNo -= OnIgnoreLoad;

		BootMgr.inst.PushJob(JobLoad(m_active, false), BootMgr.JobPriority.High);
	}
	protected virtual void OnIgnoreLoad(EventData kEvent)
	{
		Mgr<DialogMgr>.inst.eventButtonYes -= OnRetryLoad;
		Mgr<DialogMgr>.inst.eventButtonNo -= OnIgnoreLoad;

		BootMgr.inst.PushJob(JobLoad(m_active + 1, true), BootMgr.JobPriority.High);
	}

	/// <summary>
	/// A slot with no saved data becomes a fresh empty table, marked dirty but not an error.
	/// </summary>
	protected virtual void OnLoadNoData(SavedGame.Messages.PluginMessage msg)
	{
		archive.data = new Hashtable();
		archive.dirty = true;
		archive.loaded = true;
	}

	#endregion

	#region Save

	public override void Save()
	{
		BootMgr.inst.PushJob(JobSave(0, false));
	}

	/// <summary>
	/// For each dirty slot from nSlotStart, encodes JSON into the buffer, zeroes the tail, starts
	/// the save and waits for a callback. Clean slots are skipped; an error stops the pass unless
	/// bIgnoreErrors is set.
	/// </summary>
	protected virtual IEnumerator JobSave(int nSlotStart, bool bIgnoreErrors)
	{
		while(SavedGame.SaveLoad.IsBusy) yield return null;

		m_active = nSlotStart;
		while(m_active < m_list.Count)
		{
			if(archive.dirty)
			{
				archive.error = false;
				archive.saved = false;
				
				// stringify json
				string strData = MiniJSON.JsonEncode(archive.data);
				int nLength = strData.Length;

				// blit str to buffer
				nLength = System.Text.Encoding.UTF8.GetBytes(strData, 0, nLength, archive.buffer, 0);
				yield return null;

				// clear out the rest of the buffer in atomic chunks
				for(int ii=nLength; ii<archive.quota; ii += ATOMIC_BUFFER_SIZE)
				{
					System.Array.Clear(archive.buffer, ii, Mathf.Min(archive.quota - ii, ATOMIC_BUFFER_SIZE));
					yield return null;
				}

				// push onto save operation
				SaveLoad.SavedGameSlotParams kSlotParams = new SaveLoad.SavedGameSlotParams();
				kSlotParams.title = "Fat Princess";
				kSlotParams.subTitle = "Piece of Cake";
				kSlotParams.detail = "Fat Princess: Piece of Cake";
				kSlotParams.iconPath = Application.streamingAssetsPath+"/SaveIcon.png";
				SavedGame.SaveLoad.AutoSaveGame(archive.buffer, m_active, kSlotParams, SavedGame.SaveLoad.ControlFlags.NOSPACE_DIALOG_CONTINUABLE);

				while(!archive.saved) yield return null;

				if((bIgnoreErrors == false) && archive.error)
					break;
			}

			// next slot, please
			++m_active;
		}
	}

	protected virtual void OnSavedGameSaved(SavedGame.Messages.PluginMessage msg)
	{
		archive.dirty = false;
		archive.saved = true;
	}

	/// <summary>
	/// Releases the wait without clearing dirty or setting error, so the pass continues and the
	/// slot is written again on the next Save.
	/// </summary>
	protected virtual void OnSavedGameCanceled(SavedGame.Messages.PluginMessage msg)
	{
		archive.saved = true;
	}

	protected virtual void OnSaveError(SavedGame.Messages.PluginMessage msg)
	{
		SavedGame.ResultCode kCode = new SavedGame.ResultCode();
		SavedGame.SaveLoad.GetLastError(out kCode);
		DebugInternal.LogWarning("Failed to save: " + kCode.className + ": " + kCode.lastError + ", sce error 0x" + kCode.lastErrorSCE.ToString("X8"));

		archive.saved = true;
		archive.error = true;

		// This error retries the same slot at once without asking; any other error asks, with yes
		// retrying this slot and no moving on with errors ignored.
		if(kCode.lastError == SavedGame.ErrorCode.E_NOT_INITIALIZED)
		{
			BootMgr.inst.PushJob(JobSave(m_active, false), BootMgr.JobPriority.High);
		}
		else
		{
			Mgr<DialogMgr>.inst.platform.ShowDialogYesNo(Mgr<LocalizationMgr>.inst.StringLookup("DialogVitaSaveFailed", new Boo.Lang.Hash(){{"slot", m_active}}), BootMgr.JobPriority.High);
			Mgr<DialogMgr>.inst.eventButtonYes += OnSaveRetry;
			Mgr<DialogMgr>.inst.eventButtonNo += OnSaveIgnore;
		}
	}

	protected virtual void OnSaveRetry(EventData kEvent)
	{
		Mgr<DialogMgr>.inst.eventButtonYes -= OnSaveRetry;
		Mgr<DialogMgr>.inst.eventButtonNo -= OnSaveIgnore;

		BootMgr.inst.PushJob(JobSave(m_active, false), BootMgr.JobPriority.High);
	}

	protected virtual void OnSaveIgnore(EventData kEvent)
	{
		Mgr<DialogMgr>.inst.eventButtonYes -= OnSaveRetry;
		Mgr<DialogMgr>.inst.eventButtonNo -= OnSaveIgnore;

		BootMgr.inst.PushJob(JobSave(m_active + 1, true), BootMgr.JobPriority.High);
	}

	#endregion

														#region IArchivePlatform
	/// <summary>
	/// Marks the slot dirty even when the key was absent.
	/// </summary>
	public override void DeleteKey(int slot, string key)
	{
		m_list[slot].data.Remove(key);
		m_list[slot].dirty = true;
	}

	public override bool HasKey(int slot, string key)
	{
		return m_list[slot].data.ContainsKey(key);
	}

	public override float GetFloat(int slot, string key, float defaultValue)
	{
		// Values are stored as strings, so reads coerce to string and parse, using defaultValue
		// when the key is missing.
		return HasKey(slot, key) ? OlMathUtils.TryParse((string)Boo.Lang.Runtime.RuntimeServices.Coerce(m_list[slot].data[key], typeof(string)), defaultValue) : defaultValue;
	}
	public override void SetFloat(int slot, string key, float value)
	{
		// Stored as the value's string form, so the saved JSON holds strings rather than numbers.
		if(HasKey(slot, key))	m_list[slot].data[key] = value.ToString();
		else					m_list[slot].data.Add(key, value.ToString());

		m_list[slot].dirty = true;
	}

	public override int GetInt(int slot, string key, int defaultValue)
	{
		return HasKey(slot, key) ? OlMathUtils.TryParse((string)Boo.Lang.Runtime.RuntimeServices.Coerce(m_list[slot].data[key], typeof(string)), defaultValue) : defaultValue;
	}
	public override void SetInt(int slot, string key, int value)
	{
		if(HasKey(slot, key))	m_list[slot].data[key] = value.ToString();
		else					m_list[slot].data.Add(key, value.ToString());

		m_list[slot].dirty = true;
	}

	public override string GetString(int slot, string key, string defaultValue)
	{
		// The default also passes through the string coercion.
		return (string)Boo.Lang.Runtime.RuntimeServices.Coerce(HasKey(slot, key) ? m_list[slot].data[key] : defaultValue, typeof(string));
	}
	public override void SetString(int slot, string key, string value)
	{
		if(HasKey(slot, key))	m_list[slot].data[key] = value;
		else					m_list[slot].data.Add(key, value);

		m_list[slot].dirty = true;
	}
															#endregion
}
