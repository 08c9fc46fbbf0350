/*
 * Base archive platform whose virtual methods do nothing and return false, 0 or an empty string.
 * Subclasses override what they support. The two-argument getters forward to the three-argument
 * versions with a default of 0 or an empty string, so a subclass only needs to override the
 * three-argument form.
 */
using UnityEngine;

namespace CyvoRa
{
    /// <summary>
    /// I archive platform.
    /// </summary> 
    [System.Serializable]
    public class IArchivePlatform
    {
        public IArchivePlatform() {}

        #region Methods
        public virtual void OnRegister() {}
        public virtual void OnUpdate() {}

        /// <summary>
        /// Returns false unless overridden, so a platform must report itself ready.
        /// </summary>
        public virtual bool IsReady() {return false;}
        public virtual bool IsDirty() {return false;}

        public virtual void DeleteKey(ArchiveMgr.Slots slot, string key) {}

        public virtual bool HasKey(ArchiveMgr.Slots slot, string key) {return false;}

        /// <summary>
        /// Not virtual: it always forwards with 0 as the default, so overriding the three-argument
        /// version is enough.
        /// </summary>
        public float GetFloat(ArchiveMgr.Slots slot, string key) {return GetFloat(slot, key, 0);}
        public virtual float GetFloat(ArchiveMgr.Slots slot, string key, float defaultValue) {return 0;}
        public virtual void SetFloat(ArchiveMgr.Slots slot, string key, float value) {}

        public int GetInt(ArchiveMgr.Slots slot, string key) {return GetInt(slot, key, 0);}
        public virtual int GetInt(ArchiveMgr.Slots slot, string key, int defaultValue) {return 0;}
        public virtual void SetInt(ArchiveMgr.Slots slot, string key, int value) {}

        public string GetString(ArchiveMgr.Slots slot, string key) {return GetString(slot, key, string.Empty);}
        public virtual string GetString(ArchiveMgr.Slots slot, string key, string defaultValue) {return string.Empty;}
        public virtual void SetString(ArchiveMgr.Slots slot, string key, string value) {}

        public virtual void Save() {}

        /// <summary>
        /// Both size methods are not virtual and return fixed numbers, 1000 and 0, whatever the
        /// platform stores.
        /// </summary>
        public int GetMaxDataSize()
        {
            return 1000;
        }

        public int GetDataSize()
        {
            return 0;
        }
        #endregion
    }
}
