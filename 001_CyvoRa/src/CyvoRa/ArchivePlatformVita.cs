/*
 * Keeps the Vita save data for each archive slot in memory and moves it to and from the platform's
 * saved-game plugin. Each slot holds a Hashtable of string values that the setters change and mark
 * dirty. Load and Save push BootMgr jobs that walk the slots in order, start one plugin operation
 * and wait until a plugin callback sets loaded or saved. The callbacks and JobLoaded all act on
 * the slot at m_active, so only one slot operation is in flight and m_active must stay put while a
 * job waits. Failed loads and saves hook the DialogMgr Yes and No events to retry the slot or move
 * past it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sony.Vita.SavedGame;
using PluginMessage = Sony.Vita.SavedGame.Messages.PluginMessage;

namespace CyvoRa {
    public class ArchivePlatformVita : IArchivePlatform {
        /// <summary>
        /// The buffer is allocated once at quota bytes and reused for every save; data is replaced
        /// by a table on every load path, so it is never left null.
        /// </summary>
        public class ArchiveData {
            public ArchiveData(int nQuota) {
                quota = nQuota;
                buffer = new byte[quota];
            }

            public int quota;
            public byte[] buffer;
            public Hashtable data = new Hashtable();
            public bool dirty = false;
            public bool saved = false;
            public bool loaded = false;
            public bool error = false;
        }

        protected int m_active = 0;
        protected bool m_ready = false;
        protected List<ArchiveData> m_list = new List<ArchiveData>();

        public ArchivePlatformVita() {
            Main.OnLog += OnLog;
            Main.OnLogWarning += OnLogWarning;
            Main.OnLogError += OnLogError;

            SaveLoad.OnGameSaved      += OnSavedGameSaved;
            SaveLoad.OnGameLoaded     += OnSavedGameLoaded;
            SaveLoad.OnCanceled       += OnSavedGameCanceled;
            SaveLoad.OnSaveError      += OnSaveError;
            SaveLoad.OnLoadError      += OnLoadError;
            SaveLoad.OnLoadNoData     += OnLoadNoData;
        }

        /// <summary>
        /// Bytes cleared per frame when padding the save buffer.
        /// </summary>
        protected static int ATOMIC_BUFFER_SIZE = 900 * 1024;

        /// <summary>
        /// ArchiveMgr must already report the slot count and quotas; entry ii is built from slot ii
        /// cast to ArchiveMgr.Slots, and the first load is queued at once.
        /// </summary>
        public override void OnRegister() {
            Main.Initialise();

            SaveLoad.SetEmptySlotIconPath(UnityEngine.Application.streamingAssetsPath + "/SaveIconEmpty.png");

            int nSlotCount = Mgr<ArchiveMgr>.inst.GetSlotCount();
            SaveLoad.SetSlotCount(nSlotCount);
            m_list.Capacity = nSlotCount;
            for(int ii = 0; ii < nSlotCount; ++ii) {
                m_list.Add(new ArchiveData(Mgr<ArchiveMgr>.inst.GetSlotQuota((ArchiveMgr.Slots)ii)));
            }

            Load();
        }

        public override void OnUpdate() {
            Main.Update();
        }

        /// <summary>
        /// Also pumps the plugin, so polling readiness keeps callbacks arriving. It stays false
        /// from Load until a load pass ends without a stopping error.
        /// </summary>
        public override bool IsReady() {
            Main.Update();
            return m_ready;
        }
        public override bool IsDirty() {
            bool bDirty = false;
            for(int ii = 0; ii < m_list.Count; ++ii) {
                if(m_list[ii].dirty) {
                    bDirty = true;
                    break;
                }
            }

            return bDirty;
        }

        protected ArchiveData archive {
            get { return m_list[m_active]; } 
        }


        protected void OnLog(PluginMessage msg) {
        }
        protected void OnLogWarning(PluginMessage msg) {
            DebugInternal.LogWarning(msg.Text);
        }
        protected void OnLogError(PluginMessage msg) {
            DebugInternal.LogError(msg.Text);
        }

        public void Load() {
            m_ready = false;
            BootMgr.inst.PushJob(JobLoad(0, false));
        }
        /// <summary>
        /// Each slot waits until JobLoaded, OnLoadError or OnLoadNoData sets loaded. Without
        /// bIgnoreErrors the first error ends the pass with m_ready false, and only the dialog's
        /// retry or ignore path can then finish loading.
        /// </summary>
        protected IEnumerator JobLoad(int nSlotStart, bool bIgnoreErrors) {
            while (SaveLoad.IsBusy) {
                yield return null;
            }

            bool bReady = true;
            m_active = nSlotStart;
            while (m_active < m_list.Count) {
                archive.error = false;
                archive.loaded = false;

                SaveLoad.AutoLoadGame(m_active);
                while (!archive.loaded) {
                    yield return null;
                }

                if (!bIgnoreErrors && archive.error) {
                    bReady = false;
                    break;
                }

                ++m_active;
            }
            m_ready = bReady;
        }
        protected void OnSavedGameLoaded(PluginMessage msg) {
            BootMgr.inst.StartCoroutine(JobLoaded());
        }
        /// <summary>
        /// The bytes are fetched in the callback's frame; decoding spreads over several frames and
        /// loaded is set last, so JobLoad keeps waiting until data is in place. A JSON value that
        /// is not an object casts to null and is replaced by an empty, dirty table.
        /// </summary>
        protected IEnumerator JobLoaded() {
            byte[] kBytes = SaveLoad.GetLoadedGame();
            yield return null;

            if (kBytes != null) {
                string strData = System.Text.Encoding.UTF8.GetString(kBytes);
                yield return null;

                MiniJSONAsync kJsonAsync = new MiniJSONAsync();
                yield return BootMgr.inst.StartCoroutine(kJsonAsync.JsonDecode(strData));

                archive.data = kJsonAsync.result as Hashtable;
                archive.dirty = false;
            }
            else {
                DebugInternal.LogWarning("No data");
                archive.data = null;
            }

            if (archive.data == null) {
                archive.data = new Hashtable();
                archive.dirty = true;
            }
            archive.loaded = true;
        }

        protected void OnLoadError(PluginMessage msg) {
            var kError = new ResultCode();
            SaveLoad.GetLastError(out kError);
            DebugInternal.LogWarning("Failed to load: " + kError.className + ": " + kError.lastError + ", sce error 0x" + kError.lastErrorSCE.ToString("X8"));

            // An empty dirty table lets reads return defaults and makes the next Save overwrite
            // the slot.
            archive.data = new Hashtable();
            archive.dirty = true;
            archive.loaded = true;
            archive.error = true;

            // Whichever button fires first unsubscribes both handlers; Yes reloads this slot, No
            // loads onward from the next slot and ignores further errors.
            Mgr<DialogMgr>.inst.eventButtonYes += OnRetryLoad;
            Mgr<DialogMgr>.inst.eventButtonNo  += OnIgnoreLoad;
        }
        protected void OnRetryLoad(EventData kEvent) {
            Mgr<DialogMgr>.inst.eventButtonYes -= OnRetryLoad;
            Mgr<DialogMgr>.inst.eventButtonNo  -= OnIgnoreLoad;
            BootMgr.inst.PushJob(JobLoad(m_active, false), BootMgr.JobPriority.Medium);
        }
        protected void OnIgnoreLoad(EventData kEvent) {
            Mgr<DialogMgr>.inst.eventButtonYes -= OnRetryLoad;
            Mgr<DialogMgr>.inst.eventButtonNo  -= OnIgnoreLoad;
            BootMgr.inst.PushJob(JobLoad(m_active + 1, true), BootMgr.JobPriority.Medium);
        }

        /// <summary>
        /// An empty slot is not an error: the new dirty table makes the next Save create it.
        /// </summary>
        protected void OnLoadNoData(PluginMessage msg) {
            archive.data = new Hashtable();
            archive.dirty = true;
            archive.loaded = true;
        }

        public override void Save() {
            BootMgr.inst.PushJob(JobSave(0, false));
        }
        protected IEnumerator JobSave(int nSlotStart, bool bIgnoreErrors) {
            while(SaveLoad.IsBusy) {
                yield return null;
            }

            m_active = nSlotStart;
            while (m_active < m_list.Count) {
                // Clean slots are skipped without touching the plugin.
                if(archive.dirty) {                    
                    archive.error = false;
                    archive.saved = false;
                    
                    string strData = MiniJSON.JsonEncode(archive.data);
                    // nLength starts as the character count and becomes the number of bytes
                    // written; the encoded JSON must fit in quota bytes, or Encoding.GetBytes
                    // throws ArgumentException.
                    int nLength = strData.Length;
                    nLength = System.Text.Encoding.UTF8.GetBytes(strData, 0, nLength, archive.buffer, 0);
                    yield return null;

                    // Fill the remainder with nulls..
                    for(int ii = nLength; ii < archive.quota; ii += ATOMIC_BUFFER_SIZE) {
                        // Example: quota 2,000,000 with 100,000 encoded bytes clears 921,600
                        // bytes, then 921,600, then the last 56,800, one chunk per frame.
                        Array.Clear(archive.buffer, ii, UnityEngine.Mathf.Min(archive.quota - ii, ATOMIC_BUFFER_SIZE));
                        yield return null;
                    }

                    var kSlotParams = new SaveLoad.SavedGameSlotParams();
                    kSlotParams.title = "Fat Princess";
                    kSlotParams.subTitle = "Piece of Cake";
                    kSlotParams.detail = "Fat Princess: Piece of Cake";
                    kSlotParams.iconPath = UnityEngine.Application.streamingAssetsPath + "/SaveIcon.png";

                    SaveLoad.AutoSaveGame(archive.buffer, m_active, kSlotParams, SaveLoad.ControlFlags.OverwritePrompt);
                    // Waits for OnSavedGameSaved, OnSavedGameCanceled or OnSaveError to set saved.
                    while (!archive.saved) {
                        yield return null;
                    }

                    // A cancel sets saved without error, so the loop moves on and the slot stays
                    // dirty for a later Save.
                    if (!bIgnoreErrors && archive.error) {
                        break;
                    }
                }

                ++m_active;
            }
        }
        protected void OnSavedGameSaved(PluginMessage msg) {
            archive.dirty = false;
            archive.saved = true;
        }
        protected void OnSavedGameCanceled(PluginMessage msg) {
            archive.saved = true;
        }
        protected void OnSaveError(PluginMessage msg) {
            var kError = new ResultCode();
            SaveLoad.GetLastError(out kError);
            DebugInternal.LogWarning("Failed to save: " + kError.className + ": " + kError.lastError + ", sce error 0x" + kError.lastErrorSCE.ToString("X8"));

            archive.saved = true;
            // The error flag stops the waiting JobSave unless it ignores errors; the branch below
            // decides which job carries on.
            archive.error = true;

            // dataTooBig moves on to the next slot at once, with no dialog; the slot stays dirty.
            if(kError.lastError == ErrorCode.dataTooBig) {
                BootMgr.inst.PushJob(JobSave(m_active + 1, false), BootMgr.JobPriority.Medium);
            }
            else {
                // Yes saves this slot again; No saves onward from the next slot and ignores
                // further errors. Either button unsubscribes both handlers.
                Mgr<DialogMgr>.inst.eventButtonYes += OnSaveRetry;
                Mgr<DialogMgr>.inst.eventButtonNo  += OnSaveIgnore;
            }
        }
        protected void OnSaveRetry(EventData kEvent) {
            Mgr<DialogMgr>.inst.eventButtonYes -= OnSaveRetry;
            Mgr<DialogMgr>.inst.eventButtonNo  -= OnSaveIgnore;
            BootMgr.inst.PushJob(JobSave(m_active, false), BootMgr.JobPriority.Medium);
        }
        protected void OnSaveIgnore(EventData kEvent) {
            Mgr<DialogMgr>.inst.eventButtonYes -= OnSaveRetry;
            Mgr<DialogMgr>.inst.eventButtonNo  -= OnSaveIgnore;
            BootMgr.inst.PushJob(JobSave(m_active + 1, true), BootMgr.JobPriority.Medium);
        }

        /// <summary>
        /// Slot indexes go straight into m_list, so one outside the slot range throws
        /// ArgumentOutOfRangeException. Every setter marks the slot dirty even when the value is
        /// unchanged.
        /// </summary>
        public void DeleteKey(int slot, string key) {
            m_list[slot].data.Remove(key);
            m_list[slot].dirty = true;
        }

        public bool HasKey(int slot, string key) {
            return m_list[slot].data.ContainsKey(key);
        }

        /// <summary>
        /// Values are stored as strings; a missing key returns defaultValue without any parsing.
        /// </summary>
        public float GetFloat(int slot, string key, float defaultValue) {
            return HasKey(slot, key) ? OlMathUtils.TryParse((string)m_list[slot].data[key], defaultValue) : defaultValue;
        }

        public void SetFloat(int slot, string key, float value) {
            if (HasKey(slot, key)) {
                m_list[slot].data[key] = value.ToString();
            }
            else {
                m_list[slot].data.Add(key, value.ToString());
            }
            m_list[slot].dirty = true;
        }

        public int GetInt(int slot, string key, int defaultValue) {
            return HasKey(slot, key) ? OlMathUtils.TryParse((string)m_list[slot].data[key], defaultValue) : defaultValue;
        }

        public void SetInt(int slot, string key, int value) {
            if (HasKey(slot, key)) {
                m_list[slot].data[key] = value.ToString();
            }
            else {
                m_list[slot].data.Add(key, value.ToString());
            }
            m_list[slot].dirty = true;
        }

        public string GetString(int slot, string key, string defaultValue) {
            return HasKey(slot, key) ? (string)m_list[slot].data[key] : defaultValue;
        }

        public void SetString(int slot, string key, string value) {
            if (HasKey(slot, key)) {
                m_list[slot].data[key] = value;
            }
            else {
                m_list[slot].data.Add(key, value);
            }
            m_list[slot].dirty = true;
        }
    }
}
