/*
 * Archive platform backed by PlayerPrefs. Every value is stored under a key made of the slot name,
 * a dot and the caller's key. The three setters mark the archive dirty. Save writes to disk only
 * when dirty and then clears the flag.
 */
using UnityEngine;

namespace CyvoRa
{
    [System.Serializable]
    public class ArchivePlatformDefault : IArchivePlatform
    {
        protected bool m_dirty = false;

        public ArchivePlatformDefault()
        {
            m_dirty = false;
        }

        public override bool IsReady()
        {
            // PlayerPrefs is available at once, so this platform is always ready.
            return true;
        }

        public override bool IsDirty()
        {
            return m_dirty;
        }

        protected string GetFullKey(ArchiveMgr.Slots slot, string key)
        {
            // For example, slot Player and key "coins" give "Player.coins", so equal keys in
            // different slots do not collide.
            return slot.ToString() + "." + key;
        }

        public override void DeleteKey(ArchiveMgr.Slots slot, string key)
        {
            // Unlike the setters, this leaves the dirty flag as it is.
            PlayerPrefs.DeleteKey(GetFullKey(slot, key));
        }

        public override bool HasKey(ArchiveMgr.Slots slot, string key)
        {
            return PlayerPrefs.HasKey(GetFullKey(slot, key));
        }

        public override float GetFloat(ArchiveMgr.Slots slot, string key, float defaultValue)
        {
            // When the key is missing, PlayerPrefs returns defaultValue.
            return PlayerPrefs.GetFloat(GetFullKey(slot, key), defaultValue);
        }

        public override void SetFloat(ArchiveMgr.Slots slot, string key, float value)
        {
            m_dirty = true;
            PlayerPrefs.SetFloat(GetFullKey(slot, key), value);
        }

        public override int GetInt(ArchiveMgr.Slots slot, string key, int defaultValue)
        {
            return PlayerPrefs.GetInt(GetFullKey(slot, key), defaultValue);
        }

        public override void SetInt(ArchiveMgr.Slots slot, string key, int value)
        {
            m_dirty = true;
            PlayerPrefs.SetInt(GetFullKey(slot, key), value);
        }

        public override string GetString(ArchiveMgr.Slots slot, string key, string defaultValue)
        {
            return PlayerPrefs.GetString(GetFullKey(slot, key), defaultValue);
        }

        public override void SetString(ArchiveMgr.Slots slot, string key, string value)
        {
            m_dirty = true;
            PlayerPrefs.SetString(GetFullKey(slot, key), value);
        }

        public override void Save()
        {
            // Skipping the write when nothing changed avoids a disk save on every level load; the
            // flag is cleared only after the save.
            if (m_dirty)
            {
                PlayerPrefs.Save();
                m_dirty = false;
            }
        }
    }
}
