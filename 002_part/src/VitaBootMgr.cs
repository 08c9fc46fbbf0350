using System.Collections;

[System.Serializable]
public class VitaBootMgr : GameBootMgr
{
    public VitaBootMgr () { yieldInit = true; }

    protected override IEnumerator JobPhase ( bool bDone ) {
        // Each Vita platform is registered as soon as its manager is among this boot's managers,
        // before the default one, since a manager keeps the first platform registered. Each phase
        // waits a frame, so the platforms' jobs and plugins run while boot waits on them.
        if (mgrList.Contains(Mgr<DialogMgr>.inst) && Mgr<DialogMgr>.inst.platform == null) Mgr<DialogMgr>.inst.RegisterPlatform(new DialogPlatformVita());
        if (mgrList.Contains(Mgr<ArchiveMgr>.inst) && Mgr<ArchiveMgr>.inst.platform == null) Mgr<ArchiveMgr>.inst.RegisterPlatform(new ArchivePlatformVita());
        if (mgrList.Contains(Mgr<NetworkMgr>.inst) && Mgr<NetworkMgr>.inst.platform == null) Mgr<NetworkMgr>.inst.RegisterPlatform(new NetworkPlatformVita());
        if (mgrList.Contains(Mgr<SocialMgr>.inst) && Mgr<SocialMgr>.inst.psn == null) Mgr<SocialMgr>.inst.RegisterPlatform(SocialPlatform.Psn, new SocialPlatformVita());
        if (mgrList.Contains(Mgr<StoreMgr>.inst) && Mgr<StoreMgr>.inst.platform == null) Mgr<StoreMgr>.inst.RegisterPlatform(new StorePlatformVita());
        if (mgrList.Contains(Mgr<TrophyMgr>.inst) && Mgr<TrophyMgr>.inst.platform == null) Mgr<TrophyMgr>.inst.RegisterPlatform(new TrophyPlatformVita());
        if (bDone) yieldInit = false;
        yield return null;
    }
}
