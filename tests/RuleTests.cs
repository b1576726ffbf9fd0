/*
 * Tests for the crystal mod's rules: drop ranges built from config, category-to-tab and icon
 * lookup, hover names, piece removal, single spawning of drops, and logging when the asset bundle
 * or its prefabs are missing. Private static methods are reached by reflection through the Private
 * helper. Drop lists are flattened to "Item min-max" strings by Describe so they compare as plain
 * arrays. Several tests share the static Game helper, and one Harmony patch is undone in a finally
 * block so later tests see the plugin's usual patches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using EvdeRa;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public class RuleTests
{
    [Fact]
    public void DropRanges_AreClampedAndBlankItemsOrRavenSlotsSkipped()
    {
        // A fresh, uniquely named config file means every Bind starts from the default given here,
        // not from a value saved by an earlier run.
        var config = new ConfigFile(Path.Combine(Path.GetTempPath(), "evdera-rules-" + Guid.NewGuid() + ".cfg"), false);
        var crystal = new CrystalConfigFile.CrystalDefinition
        {
            DropItem = config.Bind("Fire", "DropItem", "Essence_Fire", ""),
            DropMin = config.Bind("Fire", "DropMin", -3, ""),
            DropMax = config.Bind("Fire", "DropMax", -5, "")
        };
        var raven = new CrystalConfigFile.CrystalDefinition { IsRavenCrystal = true, DefaultDropMin = 2, DefaultDropMax = 3 };
        raven.RavenDropItems[0] = config.Bind("Raven", "Drop1Item", "Essence_Poison", "");
        raven.RavenDropItems[1] = config.Bind("Raven", "Drop2Item", " ", "");
        raven.RavenDropMins[0] = config.Bind("Raven", "Drop1Min", 4, "");
        raven.RavenDropMaxs[0] = config.Bind("Raven", "Drop1Max", 1, "");

        // Min -3 and max -5 both come out as 0, so negative bounds are clamped to zero.
        Assert.Equal(new[] { "Essence_Fire 0-0" }, Describe(crystal));
        crystal.DropMin.Value = 8;
        crystal.DropMax.Value = 4;
        // Min 8 with max 4 yields 8-8: a max below the min is raised to the min.
        Assert.Equal(new[] { "Essence_Fire 8-8" }, Describe(crystal));
        crystal.DropItem.Value = "";
        Assert.Empty(Describe(crystal));
        // The second raven slot holds only a space and is skipped. Slot one's 4 and 1 become 4-4,
        // and the definition's defaults of 2 and 3 are not used.
        Assert.Equal(new[] { "Essence_Poison 4-4" }, Describe(raven));

        GameObject placed = Game.Place("Frost_Crystal", 100f);
        // The null entry in the list is tolerated. The expected gain of 3 shows that the entry
        // built from 3 and 1 gives 3 items.
        placed.GetComponent<CrystalRuntimeState>().Configure(new List<CrystalDropEntry> { new CrystalDropEntry("Essence_Frost", 3, 1), null });
        int before = Game.Count("Essence_Frost");
        placed.GetComponent<Interactable>().Interact(Game.Player, false, false);
        Assert.Equal(before + 3, Game.Count("Essence_Frost"));
    }

    [Fact]
    public void Registrar_MapsCategoriesToTabsAndFallsBackForIcons()
    {
        // CreateDelegate throws if the private method's signature differs from the delegate type,
        // so a signature change fails here first.
        var toTab = (Func<string, string>)Delegate.CreateDelegate(typeof(Func<string, string>), Private(typeof(RelicRegistrar), "CategoryToTab"));
        var icon = (Func<AssetBundle, string, Sprite>)Delegate.CreateDelegate(typeof(Func<AssetBundle, string, Sprite>), Private(typeof(RelicRegistrar), "ResolveCrystalIcon"));
        // The bytes list three sprite names, one per line, and the icon assertions below depend on
        // exactly these names.
        AssetBundle sprites = AssetBundle.LoadFromMemory(Encoding.UTF8.GetBytes("Sprite fire_crystal\nSprite Fire_Crystal_Large\nSprite stone_crystal"));

        // A blank category and "Raven Crystals" both map to RavenCrystals, while Furniture passes
        // through unchanged.
        Assert.Equal(new[] { "RavenCrystals", "RavenCrystals", "Furniture" }, new[] { " ", "Raven Crystals", "Furniture" }.Select(toTab));
        Assert.Equal("Fire_Crystal_Large", icon(sprites, "Fire_Crystal_Large").name);
        // With no exact match for Fire_Crystal_Small, the lowercase fire_crystal sprite is used.
        // Stone_Crystal_Small still gets null although stone_crystal is listed.
        Assert.Equal("fire_crystal", icon(sprites, "Fire_Crystal_Small").name);
        Assert.Null(icon(sprites, "Stone_Crystal_Small"));
    }

    [Fact]
    public void HoverNames_AreBuiltFromObjectNames()
    {
        // "(Clone)" is dropped, Regrow reads as Medium, and the size word is moved first.
        Assert.Equal("Medium Raven Crystal", new GameObject("Raven_Crystal_Regrow(Clone)").AddComponent<CrystalHoverText>().GetHoverName());
        Assert.Equal("Small Lightning Crystal", new GameObject("lightning_crystal_small").AddComponent<CrystalHoverText>().GetHoverName());
        // A blank object name falls back to plain "Crystal".
        Assert.Equal("Crystal", new GameObject(" ").AddComponent<CrystalHoverText>().GetHoverName());
    }

    [Fact]
    public void Removal_NeedsTheCultivatorAndWardAccessWhileOtherPiecesGoToTheGame()
    {
        GameObject crystal = Game.Place("Poison_Crystal", 110f);
        var piece = crystal.GetComponent<Piece>();
        var ward = new GameObject("Ward").AddComponent<PrivateArea>();
        ward.transform.position = crystal.transform.position;
        Game.Aim(110f);
        Game.Player.m_rightItem = Game.Cultivator;
        int before = Game.Count("Essence_Poison");

        // Holding the cultivator inside a ward is refused with the private-zone message.
        Assert.Equal("[Message] $msg_privatezone", Game.Capture(() => Game.Player.RemovePiece()).Trim());
        Assert.False(Game.Player.CheckCanRemovePiece(piece));
        UnityEngine.Object.Destroy(ward.gameObject);
        Game.Player.m_rightItem = null;
        // Without the cultivator the crystal also cannot be removed. The steps below confirm that
        // it survives and drops nothing.
        Assert.False(Game.Player.CheckCanRemovePiece(piece));
        Game.Player.RemovePiece();
        Game.Step(4);
        Assert.True(crystal);
        Assert.Equal(before, Game.Count("Essence_Poison"));

        var stone = new GameObject("Stone");
        stone.transform.position = new Vector3(111f, 0f, 10f);
        stone.AddComponent<BoxCollider>();
        stone.AddComponent<Piece>();
        Game.Aim(111f);
        Game.Player.m_rightItem = Game.Cultivator;
        // A piece without crystal components is left to the game's own removal check and is
        // destroyed.
        Assert.True(Game.Player.CheckCanRemovePiece(stone.GetComponent<Piece>()));
        Assert.True(Game.Player.RemovePiece());
        Assert.False(stone);
    }

    [Fact]
    public void Drops_SpawnOnceWhicheverPathDestroysTheCrystal()
    {
        GameObject picked = Game.Place("Frost_Crystal_Small", 120f);
        int before = Game.Count("Essence_Frost");

        picked.GetComponent<Interactable>().Interact(Game.Player, false, false);
        picked.GetComponent<WearNTear>().RPC_Damage(0L, new HitData { m_damage = 1000f });
        Game.Step(4);

        Assert.False(picked);
        // Picking and then breaking the same crystal adds 2 in total, so drops are spawned once,
        // not once per path.
        Assert.Equal(before + 2, Game.Count("Essence_Frost"));
    }

    [Fact]
    public void MissingBundle_LogsTheErrorAndRegistersNothing()
    {
        var harmony = new Harmony("evdera.tests");
        // NoBundle is installed as a prefix, so LoadBundle returns null without running.
        harmony.Patch(AccessTools.Method(typeof(EmbeddedAssetBundleLoader), nameof(EmbeddedAssetBundleLoader.LoadBundle)), new HarmonyMethod(typeof(RuleTests), nameof(NoBundle)));
        var host = new GameObject("NoBundle");
        string log;
        try
        {
            log = Game.Capture(() => host.AddComponent<EvdeRa.EvdeRa>());
        }
        finally
        {
            // The second plugin applied its patches again: back to one set.
            harmony.UnpatchAll("evdera.tests");
            harmony.UnpatchAll("syrino.crystals");
            new Harmony("syrino.crystals").PatchAll(typeof(EvdeRa.EvdeRa).Assembly);
            UnityEngine.Object.Destroy(host);
        }

        Assert.Equal("[Error  :EvdeRa] Failed to load embedded AssetBundle.", log.Trim());
    }

    [Fact]
    public void PrefabMissingFromBundle_WarnsAndItsPieceIsSkipped()
    {
        AssetBundle spritesOnly = AssetBundle.LoadFromMemory(Encoding.UTF8.GetBytes("Sprite fire_crystal"));
        // Clearing the static flag lets registration run again even if an earlier test already
        // registered prefabs.
        typeof(CrystalManager).GetField("prefabsRegistered", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        string log = Game.Capture(() => CrystalManager.RegisterCrystalPrefabs(spritesOnly));
        int pieces = PieceManager.Instance.Pieces.Count;
        // Fire_Crystal_Huge has no prefab in the sprites-only bundle, so RegisterRelic must skip
        // it.
        var missing = new RelicRegistration("Fire_Crystal_Huge", "Huge Fire Crystal", new RequirementConfig[0], "", "Cultivator", "_CultivatorPieceTable", 0, "");
        Private(typeof(RelicRegistrar), "RegisterRelic").Invoke(null, new object[] { spritesOnly, missing });

        Assert.Contains("[Warning] Crystal prefab missing from asset bundle: Fire_Crystal_Large", log);
        Assert.Contains("Prepared crystals: 0, Missing crystals: 15, Regrow registered: 0, Regrow missing: 5", log);
        // The piece count is unchanged, so nothing was registered for the missing prefab.
        Assert.Equal(pieces, PieceManager.Instance.Pieces.Count);
    }

    /// <summary>
    /// A Harmony prefix that returns false skips the original method, leaving __result as the
    /// return value.
    /// </summary>
    private static bool NoBundle(ref AssetBundle __result)
    {
        __result = null;
        return false;
    }

    /// <summary>
    /// Only non-public static methods are searched. A wrong name yields null, and the caller then
    /// fails.
    /// </summary>
    private static MethodInfo Private(Type type, string name)
    {
        return type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
    }

    private static IEnumerable<string> Describe(CrystalConfigFile.CrystalDefinition crystal)
    {
        return CrystalConfigFile.BuildDropEntries(crystal).Select(e => e.ItemName + " " + e.Min + "-" + e.Max);
    }
}
