using System.IO;
using System.Linq;
using EvdeRa;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

/// <summary>
/// One test for each job of the plugin, through its own code as the example starts it.
/// </summary>
public class JobTests
{
    /// <summary>
    /// The order matters: the Raven costs below and the Drop1 to Drop4 settings in the drop test
    /// are expected in this sequence.
    /// </summary>
    private static readonly string[] Essences = { "Essence_Poison", "Essence_Frost", "Essence_Fire", "Essence_Lightning" };

    [Fact]
    public void LoadPlugin_RegistersFifteenCultivatorPieces()
    {
        Assert.Contains("Prepared crystals: 15, Missing crystals: 0, Regrow registered: 5, Regrow missing: 0", Game.StartLog);
        // Seven methods must carry a Harmony patch owned by the plugin's id.
        Assert.Equal(7, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains("syrino.crystals")));
        Assert.True(File.Exists(Game.Plugin.Config.ConfigFilePath));
        Assert.Equal(new[] { "RavenCrystals" }, PieceManager.Instance.PieceCategories);
        // Registered pieces must appear in the same order as the definitions, not just as the same
        // set.
        Assert.Equal(CrystalConfigFile.Definitions.Select(d => d.PrefabName), PieceManager.Instance.Pieces.Select(p => p.PiecePrefab.name));
        foreach (CustomPiece piece in PieceManager.Instance.Pieces)
        {
            string name = piece.PiecePrefab.name;
            // The element is the text before the first underscore, so "Raven_Crystal_Small" gives
            // "Raven".
            string element = name.Substring(0, name.IndexOf('_'));
            int size = name.EndsWith("_Small") ? 0 : name.EndsWith("_Large") ? 2 : 1;
            // Worked cases: "Raven_Crystal_Small" (size 0) costs each of the four essences 33, and
            // "Frost_Crystal_Large" (size 2) costs "Essence_Frost 200". A name with neither suffix
            // takes the middle amount: 50 for Raven, 100 for the others.
            string[] costs = element == "Raven"
                ? Essences.Select(e => e + " " + new[] { 33, 50, 100 }[size]).ToArray()
                : new[] { "Essence_" + element + " " + new[] { 50, 100, 200 }[size] };
            Assert.Equal(costs, piece.Requirements.Select(r => r.Item + " " + r.Amount));
            Assert.Equal(("_CultivatorPieceTable", "RavenCrystals", ""), (piece.PieceTable, piece.Category, piece.CraftingStation));
            Assert.Equal(element.ToLowerInvariant() + "_crystal", piece.Piece.m_icon.name);
            Assert.Equal(new[] { "vfx_Place_stone", "sfx_build_hammer_stone" }, piece.Piece.m_placeEffect.m_effectPrefabs.Select(e => e.m_prefab.name));
            Assert.Equal(new[] { "vfx_destroyed", "sfx_clay_pot_break" }, piece.PiecePrefab.GetComponent<WearNTear>().m_destroyedEffect.m_effectPrefabs.Select(e => e.m_prefab.name));
            Assert.NotNull(piece.PiecePrefab.GetComponent<PlacementWatcher>());
        }

        // Each of the five regrow markers is tracked by the same watcher as the placeable
        // crystals.
        Assert.All(new[] { "Poison", "Frost", "Fire", "Lightning", "Raven" }, e => Assert.NotNull(ZNetScene.instance.GetPrefab(e + "_Crystal_Regrow").GetComponent<PlacementWatcher>()));
    }

    [Fact]
    public void DropSettings_EditedValuesAreUsedOnTheNextStart()
    {
        string path = Game.Plugin.Config.ConfigFilePath;
        var lines = File.ReadAllLines(path).ToList();
        int section = lines.IndexOf("[Crystal.Raven_Crystal_Large]");
        // The search starts at the section header. It confirms that the default Drop4Max of 5 sits
        // inside the Raven large section before Drop2Max is edited there.
        Assert.True(lines.FindIndex(section, l => l == "Drop4Max = 5") > section);
        lines[lines.FindIndex(section, l => l.StartsWith("Drop2Max"))] = "Drop2Max = 9";
        File.WriteAllLines(path, lines);

        // A fresh ConfigFile rereads the edited file, so the entries built next come from disk
        // rather than from the values already in memory.
        CrystalConfigFile.Initialize(new BepInEx.Configuration.ConfigFile(path, true));
        var entries = CrystalConfigFile.BuildDropEntries(CrystalConfigFile.FindCrystalDefinition("Raven_Crystal_Large"));
        // Restores the plugin's own configuration so that later tests see it. The file on disk
        // keeps the Drop2Max edit.
        CrystalConfigFile.Initialize(Game.Plugin.Config);

        // Frost is the second essence, so only it picks up the edited maximum: 5-9, while the
        // other three stay 5-5.
        Assert.Equal(new[] { "Essence_Poison 5-5", "Essence_Frost 5-9", "Essence_Fire 5-5", "Essence_Lightning 5-5" }, entries.Select(e => e.ItemName + " " + e.Min + "-" + e.Max));
    }

    [Fact]
    public void HoverText_NamesThePlacedCrystal()
    {
        GameObject crystal = Game.Place("Frost_Crystal_Large", 30f);

        Assert.Equal("Large Frost Crystal\n[<color=yellow><b>E</b></color>] Pick up", crystal.GetComponent<Hoverable>().GetHoverText());
    }

    [Fact]
    public void PickUpByHand_BreaksDropsAndVanishes()
    {
        GameObject crystal = Game.Place("Raven_Crystal_Small", 40f);
        var interactable = crystal.GetComponent<Interactable>();
        int[] before = Essences.Select(Game.Count).ToArray();
        int effects = Game.Count("vfx_destroyed");

        // A held interaction must return false and drop nothing.
        Assert.False(interactable.Interact(Game.Player, true, false));
        Assert.Equal(before, Essences.Select(Game.Count));

        Assert.True(interactable.Interact(Game.Player, false, false));
        // Two taps are needed to break this crystal; after them each of the four essences has
        // exactly two more drops.
        Assert.True(interactable.Interact(Game.Player, false, false));
        Assert.Equal(before.Select(n => n + 2), Essences.Select(Game.Count));
        Assert.Equal(effects + 1, Game.Count("vfx_destroyed"));
        // The parameter true includes colliders on inactive chunks, so every collider in the
        // broken crystal is checked.
        Assert.All(crystal.GetComponentsInChildren<Collider>(true), c => Assert.False(c.enabled));
        // Drops within one unit of x = 40 must spawn at a height of at least 0.5.
        Assert.All(Object.FindObjectsOfType<ItemDrop>().Where(i => System.Math.Abs(i.transform.position.x - 40f) < 1f), i => Assert.True(i.transform.position.y >= 0.5f));

        // Three frames of 0.1 s hide every chunk while the object still exists; the fourth frame
        // removes it. The counts stay the same afterwards, so removal adds no refund.
        Game.Step(3);
        Assert.Equal(0, Game.ActiveChunks(crystal));
        Assert.True(crystal);
        Game.Step(1);
        Assert.False(crystal);
        Assert.Equal(before.Select(n => n + 2), Essences.Select(Game.Count));
    }

    [Fact]
    public void RemoveWithCultivator_BreaksAndDrops()
    {
        GameObject crystal = Game.Place("Fire_Crystal", 50f);
        // Camera and eye sit at z = 7, three units from the crystal at z = 10, which is within the
        // player's place distance of 5.
        Game.Aim(50f);
        Game.Player.m_rightItem = Game.Cultivator;
        int before = Game.Count("Essence_Fire");

        Assert.True(Game.Cultivator.m_shared.m_buildPieces.m_canRemovePieces);
        Assert.True(Game.Player.CheckCanRemovePiece(crystal.GetComponent<Piece>()));
        Game.Player.RemovePiece();
        // Four frames give the break the same time it took after the taps above, before the
        // crystal is checked as gone.
        Game.Step(4);

        Assert.False(crystal);
        // A normal Fire crystal drops exactly five Essence_Fire through the plugin's break.
        Assert.Equal(before + 5, Game.Count("Essence_Fire"));
    }

    [Fact]
    public void BreakByDamage_HidesChunksThenDropsOnceInsteadOfTheRefund()
    {
        GameObject crystal = Game.Place("Fire_Crystal_Large", 60f);
        var wear = crystal.GetComponent<WearNTear>();
        int before = Game.Count("Essence_Fire");

        wear.RPC_Damage(0L, new HitData { m_damage = 100f });
        Game.Step(1);
        // One frame after 100 damage, two chunks are still shown, so the break reveals damage
        // before the piece dies.
        Assert.Equal(2, Game.ActiveChunks(crystal));
        wear.RPC_Damage(0L, new HitData { m_damage = 250f });
        Game.Step(1);

        Assert.False(crystal);
        // Exactly ten more, so the piece's 200-essence requirement was not also refunded by
        // DropResources.
        Assert.Equal(before + 10, Game.Count("Essence_Fire"));

        // WearNTear added after the visual's Awake is found in Update and hits still count.
        var late = new GameObject("Late_Crystal");
        // One child chunk makes ActiveChunks start at 1, so 0 at the end shows that the late hit
        // reached the visual.
        new GameObject("Chunk1").transform.parent = late.transform;
        late.AddComponent<CrystalBreakVisual>();
        var lateWear = late.AddComponent<WearNTear>();
        Game.Step(1);
        lateWear.RPC_Damage(0L, new HitData { m_damage = 10f });
        Game.Step(1);
        Assert.Equal(0, Game.ActiveChunks(late));
    }

    [Fact]
    public void RegrowMarker_IsRemovedSilentlyOrGrowsIntoItsCrystal()
    {
        GameObject prefab = ZNetScene.instance.GetPrefab("Fire_Crystal_Regrow");
        GameObject removed = Object.Instantiate(prefab, new Vector3(70f, 0f, 10f), Quaternion.identity);
        GameObject growing = Object.Instantiate(prefab, new Vector3(71f, 0f, 10f), Quaternion.identity);
        int before = Game.Count("Essence_Fire");
        int effects = Game.Count("vfx_destroyed");
        // A marker has 1 health, no hover text and no drop or pick-up components, so it cannot
        // yield essence.
        Assert.Equal(1f, removed.GetComponent<WearNTear>().m_health);
        Assert.Null(removed.GetComponent<Hoverable>());
        Assert.Empty(removed.GetComponentsInChildren<ItemDrop>(true));
        Assert.Empty(removed.GetComponentsInChildren<Pickable>(true));

        Game.Aim(70f);
        Game.Player.m_rightItem = Game.Cultivator;
        Game.Player.RemovePiece();
        Assert.False(removed);
        // Removing the marker changes neither the essence count nor the destroyed-effect count.
        Assert.Equal((before, effects), (Game.Count("Essence_Fire"), Game.Count("vfx_destroyed")));

        // A single frame of 1800 s must turn the remaining marker at x = 71 into a Fire_Crystal
        // clone at the same spot.
        Game.Step(1, 1800f);
        Assert.False(growing);
        GameObject grown = Object.FindObjectsOfType<CrystalRuntimeState>().Single(c => c.transform.position.x == 71f).gameObject;
        Assert.Equal("Fire_Crystal(Clone)", grown.name);
        grown.GetComponent<Interactable>().Interact(Game.Player, false, false);
        // Interacting with the grown crystal gives the same five Essence_Fire as a placed normal
        // Fire crystal.
        Assert.Equal(before + 5, Game.Count("Essence_Fire"));
    }

    [Fact]
    public void PlayerPlaced_IsMarkedAndNotRemovableByTheHammer()
    {
        GameObject crystal = Game.Place("Lightning_Crystal_Small", 80f);
        var runtime = crystal.GetComponent<CrystalRuntimeState>();
        var piece = crystal.GetComponent<Piece>();

        // Placement stores 1 under "rwc_playerplaced" in the object's ZDO.
        Assert.Equal(1, crystal.GetComponent<ZNetView>().GetZDO().GetInt("rwc_playerplaced"));
        Assert.True(runtime.IsPlayerPlaced());
        Assert.False(piece.m_canBeRemoved);
        Assert.False(piece.m_groundOnly);

        var hammer = new ItemDrop.ItemData();
        // A table that may remove pieces, so RemovePiece gets past the table check and is stopped
        // only because the piece cannot be removed.
        hammer.m_shared.m_buildPieces = new GameObject("_HammerPieceTable").AddComponent<PieceTable>();
        hammer.m_shared.m_buildPieces.m_canRemovePieces = true;
        Game.Player.m_rightItem = hammer;
        Game.Aim(80f);
        Assert.False(Game.Player.RemovePiece());
        Assert.True(crystal);
    }

    [Fact]
    public void RestoreOnLoad_ConfiguresSavedCrystalsByName()
    {
        // The "(Clone)" suffix matches a loaded object's name; restoring works from that name
        // alone.
        var loaded = new GameObject("Poison_Crystal_Large(Clone)");
        var runtime = loaded.AddComponent<CrystalRuntimeState>();
        var hover = loaded.AddComponent<CrystalHoverText>();
        int before = Game.Count("Essence_Poison");

        Assert.True(CrystalManager.TryRestoreExistingCrystalState(runtime));
        Assert.Equal("Large Poison Crystal", hover.GetHoverName());
        runtime.Interact(Game.Player, false, false);
        // A restored large Poison crystal yields ten Essence_Poison on interaction.
        Assert.Equal(before + 10, Game.Count("Essence_Poison"));
        // A name that matches no definition is not restored.
        Assert.False(CrystalManager.TryRestoreExistingCrystalState(new GameObject("Stone_Crystal(Clone)").AddComponent<CrystalRuntimeState>()));
    }

    [Fact]
    public void PlacementTracking_ListsLiveInstancesOnce()
    {
        var list = PlacementWatcher.RegisterList;
        GameObject crystal = Game.Place("Lightning_Crystal", 90f);

        // Two frames let the watcher record the placed crystal, which must then be listed exactly
        // once.
        Game.Step(2);
        Assert.Equal(1, list.Count(o => ReferenceEquals(o, crystal)));
        Object.Destroy(crystal);
        Assert.DoesNotContain(list, o => ReferenceEquals(o, crystal));
    }

    [Fact]
    public void Localization_KeepsTranslationsAndHandsThemToJotunn()
    {
        Localizer.Add("$evdera_test", "Crystal");
        Localizer.Register();

        Assert.Equal("Crystal", LocalizationCache.Get("$evdera_test", "fallback"));
        // An unknown key gives the fallback when one is passed, and the key itself when none is.
        Assert.Equal("fallback", LocalizationCache.Get("$evdera_missing", "fallback"));
        Assert.Equal("$evdera_missing", LocalizationCache.Get("$evdera_missing"));
        Assert.Equal("Crystal", LocalizationManager.Instance.GetLocalization().GetTranslations("English")["$evdera_test"]);
    }

    [Fact]
    public void EmbeddedBundle_LoadsTheNamedResourceOrLogsItsAbsence()
    {
        AssetBundle bundle = EmbeddedAssetBundleLoader.LoadBundle("EvdeRa.evdera");
        AssetBundle missing = null;
        // The console is captured because the absence of the resource is reported there rather
        // than thrown.
        string log = Game.Capture(() => missing = EmbeddedAssetBundleLoader.LoadBundle("EvdeRa.missing"));

        // The large Raven crystal in the bundle has three child chunks below its root.
        Assert.Equal(3, Game.ActiveChunks(bundle.LoadAsset<GameObject>("Raven_Crystal_Large")));
        Assert.Null(missing);
        Assert.Contains("AssetBundle resource not found: EvdeRa.missing", log);
    }
}
