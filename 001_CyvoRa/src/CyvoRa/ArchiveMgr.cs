/*
 * Manager that owns one archive platform and forwards the per-frame update and a save before each
 * level load to it. The platform is set once through RegisterPlatform. Values are grouped into the
 * Slots enum.
 */
namespace CyvoRa
{
    [System.Serializable]
    public class ArchiveMgr : Mgr<ArchiveMgr>
    {
		/// <summary>
		/// Index of the Preferences slot, which is 0.
		/// </summary>
		public static int slotdefault = (int)Slots.Preferences;

        protected IArchivePlatform	archivePlatformImpl = null;

        #region Mono
        public override void OnAwake()
        {
            base.OnAwake();
            // Registering with BootMgr is what makes OnUpdate below run each frame.
            BootMgr.inst.RegisterUpdate(this);
        }
        #endregion

        #region Enums
        public enum Slots
        {
            Preferences,
            Player,
            Offline,
            Stats,
            FacebookCache,
            Total
        }
        #endregion
        
        #region Platform Methods
        public void RegisterPlatform(IArchivePlatform impl)
        {
            // Only the first registration takes effect; later calls are ignored and OnRegister
            // runs once.
            if (platform == null)
            {
                archivePlatformImpl = impl;
                archivePlatformImpl.OnRegister();
            }
        }

        public IArchivePlatform platform
        {
            get { return archivePlatformImpl; }
        }
        #endregion

        #region Mgr Methods
        public override void OnUpdate()
        {
            if (platform != null)
            {
                platform.OnUpdate();
            }
        }

        public override void OnPreLoadLevel(bool bAdditive)
        {
            // Writes pending data before a level loads, so a platform must already be registered.
            platform.Save();
        }

        public virtual int GetSlotCount()
        {
            // Total follows the real slots, so this is 5.
            return (int)Slots.Total;
        }

        public virtual int GetSlotQuota(Slots slot)
        {
			// Unless overridden, logs an error and gives a quota of 0.
			DebugInternal.LogError("Needs game specific implementation");
            return (0);
        }
        #endregion
    }
}
