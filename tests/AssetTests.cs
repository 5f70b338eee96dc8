/*
 * Checks AssetManager.I against the Addressables registry: each test restarts the host, registers
 * materials or prefabs under addresses, asks the manager for them in one or more AssetGroups, and
 * pumps frames until the returned tasks finish. The tests cover sharing one task per key, errors
 * that throw at once versus errors that fault the task, instantiation, unloading per group, wait
 * counts and the status text.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BeastBreaker.AssetManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

public class AssetTests
{
    public class Enemy : MonoBehaviour { }

    public class Boss : MonoBehaviour { }

    static AssetManager Manager => AssetManager.I;

    /// <summary>
    /// The material's name equals its key, so later asserts can tell reloaded assets apart by name
    /// and compare identity with what the manager returns.
    /// </summary>
    static Material Register(string key)
    {
        var material = new Material(Shader.Find("Sprites/Default")) { name = key };
        Addressables.Register(key, material);
        return material;
    }

    /// <summary>
    /// Only misuse that is caught at call time throws here; an address that cannot be found instead
    /// faults the returned task, as the test at 380 shows.
    /// </summary>
    static AssetManager.AssetLoadException Throws(System.Action load) => Assert.Throws<AssetManager.AssetLoadException>(load);

    /// <summary>
    /// Frames advance only inside Host.Until, so no task completes until this is called; Result on
    /// a faulted task throws an AggregateException.
    /// </summary>
    static T Wait<T>(Task<T> task)
    {
        Host.Until(() => task.IsCompleted);
        return task.Result;
    }

    [Fact]
    public void LoadsByAddressAndReferenceOnceForEachKey()
    {
        Host.Start();
        var red = Register("Materials/Red");
        var blue = Register("Materials/Blue");

        // One key loaded by address and by AssetReference, in two groups, gives back the very same
        // task, and it is not complete before any frame has run.
        var byAddress = Manager.Load<Material>("Materials/Red", AssetGroup.Battle);
        var byReference = Manager.Load<Material>(new AssetReference("Materials/Red"), AssetGroup.Dialogue);
        Assert.Same(byAddress, byReference);
        Assert.False(byAddress.IsCompleted);

        var several = Manager.Load<Material>(new[] { "Materials/Red", "Materials/Blue" }, AssetGroup.Global);
        Material fromCallback = null;
        Manager.Load<Material>(new AssetReference("Materials/Blue"), m => fromCallback = m, AssetGroup.Global);
        var into = new List<Material>();
        // LoadInto appends in the order of the keys given, so the list ends as blue then red, the
        // reverse of the order at 347.
        Manager.LoadInto<Material>(new[] { "Materials/Blue", "Materials/Red" }, into, AssetGroup.MainMenu);

        Assert.Same(red, Wait(byAddress));
        Assert.Equal(new[] { red, blue }, Wait(several));
        // The callback and the list fill on later frames, so the test waits on both before
        // checking them.
        Host.Until(() => fromCallback != null && into.Count == 2);
        Assert.Same(blue, fromCallback);
        Assert.Equal(new[] { blue, red }, into);
    }

    [Fact]
    public void LoadErrorsNameTheirCause()
    {
        Host.Start();
        var red = Register("Materials/Red");

        var none = Throws(() => { Manager.Load<Material>("Materials/Red", AssetGroup.None); });
        Assert.Contains("None is not a valid group", none.Message);
        var nullReference = Throws(() => { Manager.Load<Material>((AssetReference)null, AssetGroup.Battle); });
        Assert.Contains("null asset reference", nullReference.Message);

        var held = new AssetReference("Materials/Red");
        held.LoadAssetAsync<Material>();
        // The reference's own load is still pending, so the manager refuses the reference until
        // ReleaseAsset is called; after that the same reference loads normally.
        var invalid = Throws(() => { Manager.Load<Material>(held, AssetGroup.Battle); });
        Assert.Contains("invalid async operation handle", invalid.Message);
        held.ReleaseAsset();
        Assert.Same(red, Wait(Manager.Load<Material>(held, AssetGroup.Battle)));
        // The key was first loaded as a Material, so a request for it as a GameObject throws, and
        // the message names the first type.
        var otherType = Throws(() => { Manager.Load<GameObject>("Materials/Red", AssetGroup.Battle); });
        Assert.Contains("(which it was first loaded with)", otherType.Message);

        var unknown = Manager.Load<Material>("Materials/Nowhere", AssetGroup.Battle);
        Host.Until(() => unknown.IsCompleted);
        // Task.Exception wraps the failure in an AggregateException; the AssetLoadException is its
        // inner exception.
        var error = Assert.IsType<AssetManager.AssetLoadException>(unknown.Exception.InnerException);
        Assert.Contains("Could not load asset with address \"Materials/Nowhere\"", error.Message);
    }

    [Fact]
    public void InstantiatesALiveCopyAndGivesItsComponent()
    {
        Host.Start();
        var prefab = PlayerLoop.NewAsset("Enemy");
        prefab.AddComponent<Enemy>();
        Addressables.Register("Prefabs/Enemy", prefab);

        // The clone gets a new name and is the one that FindObjectOfType returns, not the
        // registered prefab asset.
        var enemy = Wait(Manager.Instantiate<Enemy>("Prefabs/Enemy", AssetGroup.Battle));
        Assert.Equal("Enemy (Clone)", enemy.name);
        Assert.NotSame(prefab, enemy.gameObject);
        Assert.Same(enemy, Object.FindObjectOfType<Enemy>());

        var boss = Manager.Instantiate<Boss>(new AssetReferenceGameObject("Prefabs/Enemy"), AssetGroup.Battle);
        Host.Until(() => boss.IsCompleted);
        // The missing component faults the task, and the message gives the nested type with the
        // runtime's "+" separator.
        Assert.Contains("did not have a component of type \"AssetTests+Boss\"", boss.Exception.InnerException.Message);
    }

    [Fact]
    public void UnloadReleasesOnlyWhatNoOtherGroupHolds()
    {
        Host.Start();
        Register("Shared");
        Register("BattleOnly");
        var shared = Manager.Load<Material>("Shared", AssetGroup.Battle);
        Manager.Load<Material>("Shared", AssetGroup.Dialogue);
        var battleOnly = Manager.Load<Material>("BattleOnly", AssetGroup.Battle);
        Wait(battleOnly);

        // Battle holds Shared and BattleOnly, and Dialogue still holds Shared, so only BattleOnly
        // is released: 1. A second call finds Battle empty: 0.
        Assert.Equal(1, Manager.Unload(AssetGroup.Battle));
        Assert.Equal(0, Manager.Unload(AssetGroup.Battle));
        // Shared stayed cached under Dialogue, so adding it back to Battle returns the original
        // task, while BattleOnly gets a fresh one.
        Assert.Same(shared, Manager.Load<Material>("Shared", AssetGroup.Battle));

        var again = Manager.Load<Material>("BattleOnly", AssetGroup.Battle);
        Assert.NotSame(battleOnly, again);
        Assert.Equal("BattleOnly", Wait(again).name);
        // Dialogue's only key is still held by Battle, so it releases 0; Battle then releases both
        // Shared and BattleOnly: 2.
        Assert.Equal(0, Manager.Unload(AssetGroup.Dialogue));
        Assert.Equal(2, Manager.Unload(AssetGroup.Battle));
    }

    [Fact]
    public void WaitingCountsEachAssetOnce()
    {
        Host.Start();
        Register("Shared");
        Register("BattleOnly");
        Manager.Load<Material>("Shared", AssetGroup.Battle);
        Manager.Load<Material>("Shared", AssetGroup.Dialogue);
        Manager.Load<Material>("BattleOnly", AssetGroup.Battle);

        // Three loads cover two distinct keys, so the count is 2. The count then shows only assets
        // still loading when the call is made: Battle is already done (0), and in Dialogue only
        // Late is pending (1).
        Assert.Equal(2, Wait(Manager.WaitUntilAllLoaded()));
        Assert.Equal(0, Wait(Manager.WaitUntilLoaded(AssetGroup.Battle)));

        Register("Late");
        Manager.Load<Material>("Late", AssetGroup.Dialogue);
        Assert.Equal(1, Wait(Manager.WaitUntilLoaded(AssetGroup.Dialogue)));
    }

    [Fact]
    public void StatusListsGroupsKeysTypesAndStates()
    {
        Host.Start();
        Register("Shared");
        Manager.Load<Material>("Shared", AssetGroup.Battle);
        Manager.Load<Material>("Shared", AssetGroup.Dialogue);
        var missing = Manager.Load<Material>("Missing", AssetGroup.Dialogue);
        // Before any frame the entry reads "loading", and it counts both groups that hold the key.
        Assert.Contains("Asset \"Shared\" as \"UnityEngine.Material\": in 2 groups, loading", Manager.GetAssetStatusDebugString());

        Host.Until(() => missing.IsCompleted);
        var status = Manager.GetAssetStatusDebugString();
        Assert.Contains("Group \"Battle\": \"Shared\"", status);
        // A group lists its keys in the order they were added, and a failed load stays listed as
        // "failed".
        Assert.Contains("Group \"Dialogue\": \"Shared\", \"Missing\"", status);
        Assert.Contains("Asset \"Shared\" as \"UnityEngine.Material\": in 2 groups, loaded", status);
        Assert.Contains("Asset \"Missing\" as \"UnityEngine.Material\": in 1 group, failed", status);
    }
}
