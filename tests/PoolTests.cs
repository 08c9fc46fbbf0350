/*
 * Checks the two pools: a data list that hands out instances and counts spare ones, and a prefab
 * pool that clones its prefab and reuses released clones.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PoolTests : WorldTest
{
    [Fact]
    public void APoolDataListHandsBackReleasedItemsAndTracksThoseInUse()
    {
        var list = new OlPoolDataList<List<int>>();
        // Two spares are made in advance; acquiring both leaves none spare and two in use.
        list.quantity = 2;
        List<int> a = list.Acquire(), b = list.Acquire();
        Assert.Equal(0, list.quantity);
        Assert.Equal(2, list.Count);

        Assert.True(list.Release(a));
        Assert.Same(a, list.Acquire());
        // Nothing is spare now, so a new list is made.
        Assert.NotSame(a, list.Acquire());

        list.ReleaseAll();
        Assert.Empty(list);
        // ReleaseAll returns all three as spares, and quantity does not drop below that.
        Assert.Equal(3, list.quantity);
        list.quantity = 1;
        Assert.Equal(3, list.quantity);
    }

    [Fact]
    public void APrefabPoolMakesCopiesOfItsPrefab()
    {
        var prefab = new GameObject("Bullet");
        var pool = new OlPoolPrefab(prefab);

        GameObject made = pool.Acquire();
        pool.Release(made);

        Assert.Equal("Bullet(Clone)", made.name);
        Assert.NotSame(prefab, made);
        Assert.Same(made, pool.Acquire());
    }
}
