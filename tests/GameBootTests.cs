/*
 * Boots a fresh player offline and steps one more 1/30 s frame, then checks that each manager
 * exists with its platform chosen and the model opens on LEVEL_1 with 200 gold. M3Server lives on
 * the boot object and has no connection.
 */
using UnityEngine;
using Xunit;

public class GameBootTests : GameTest
{
    [Fact]
    public void ANewPlayerBootsThroughEveryManagerToBootCompletedOffline()
    {
        Boot();
        Assert.True(boot.ready);
        Host.Step(1f / 30f);

        Assert.NotNull(Mgr<LocalizationMgr>.inst);
        Assert.NotNull(Mgr<LoadingMgr>.inst);
        Assert.Equal("LoadingScreen", Mgr<LoadingMgr>.inst.loadingLevel);
        Assert.NotNull(Mgr<DialogMgr>.inst.platform);
        Assert.IsType<ArchivePlatformDefault>(Mgr<ArchiveMgr>.inst.platform);
        Assert.NotNull(Mgr<NetworkMgr>.inst.platform);
        Assert.NotNull(Mgr<SocialMgr>.inst.facebook);
        Assert.IsType<StorePlatformUnibill>(Mgr<StoreMgr>.inst.platform);
        Assert.NotNull(Mgr<TrophyMgr>.inst.platform);
        Assert.Same(M3Model.instance, Mgr<GameModel>.inst);
        Assert.Equal("LEVEL_1", M3Model.instance.m_kPlayer.GetLastLevel());
        Assert.Equal(200, M3Model.instance.GetGold());
        Assert.NotNull(M3Server.inst);
        Assert.Same(boot.gameObject, M3Server.inst.gameObject);
        Assert.False(M3Server.inst.IsConnected());
    }
}
