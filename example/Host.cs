using System;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

/// <summary>
/// Plays the host with the stand-ins in stubs/: BepInEx loads the plugin, then the game starts
/// its side, and the registered build tabs and pieces are printed.
/// </summary>
public static class Host
{
    /// <summary>
    /// Items of the game that the plugin uses; the essences are not the plugin's own.
    /// </summary>
    private static readonly string[] Items = { "Cultivator", "Essence_Poison", "Essence_Frost", "Essence_Fire", "Essence_Lightning" };
    private static readonly string[] Effects = { "vfx_Place_stone", "sfx_build_hammer_stone", "vfx_destroyed", "sfx_clay_pot_break" };

    public static void Main(string[] args)
    {
        BaseUnityPlugin plugin = Start(args.Length > 0 ? args[0] : "run").Plugin;
        Console.WriteLine("Build tabs: " + string.Join(", ", PieceManager.Instance.PieceCategories));
        foreach (CustomPiece piece in PieceManager.Instance.Pieces)
        {
            string station = string.IsNullOrEmpty(piece.CraftingStation) ? "none" : piece.CraftingStation;
            string costs = string.Join(", ", piece.Requirements.Select(r => r.Amount + " " + r.Item));
            Console.WriteLine(piece.PiecePrefab.name + ": table " + piece.PieceTable + ", tab " + piece.Category + ", station " + station + ", costs " + costs);
        }

        Console.WriteLine("Config file: " + Path.GetFullPath(plugin.Config.ConfigFilePath));
    }

    /// <summary>
    /// Loads the plugin with its config under root/BepInEx/config, starts the game's side with
    /// its blank prefabs, steps frames until the plugin's delayed registration has run, and
    /// creates the local player and the camera.
    /// </summary>
    public static (BaseUnityPlugin Plugin, Player Player) Start(string root)
    {
        Paths.ConfigPath = Path.Combine(root, "BepInEx", "config");
        BaseUnityPlugin plugin = Chainloader.LoadPlugins(typeof(EvdeRa.EvdeRa).Assembly).Single();

        // The game's prefabs are assets, not scene objects.
        string prefabList = string.Join("\n", Items.Concat(Effects).Append("_CultivatorPieceTable").Select(name => "GameObject " + name));
        AssetBundle gameAssets = AssetBundle.LoadFromMemory(Encoding.UTF8.GetBytes(prefabList));

        var main = new GameObject("_GameMain");
        main.SetActive(false);
        main.AddComponent<ZNet>();
        ObjectDB objectDb = main.AddComponent<ObjectDB>();
        ZNetScene scene = main.AddComponent<ZNetScene>();
        foreach (string name in Items)
        {
            GameObject item = gameAssets.LoadAsset<GameObject>(name);
            ItemDrop drop = item.AddComponent<ItemDrop>();
            drop.m_itemData.m_dropPrefab = item;
            drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            objectDb.m_items.Add(item);
            scene.m_prefabs.Add(item);
        }

        objectDb.GetItemPrefab("Cultivator").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces =
            gameAssets.LoadAsset<GameObject>("_CultivatorPieceTable").AddComponent<PieceTable>();
        scene.m_prefabs.AddRange(Effects.Select(name => gameAssets.LoadAsset<GameObject>(name)));
        // ZNet, ObjectDB and ZNetScene wake in that order, as the game's scene loads.
        main.SetActive(true);

        for (int frame = 0; frame < 10 && PieceManager.Instance.Pieces.Count == 0; frame++)
        {
            EngineLoop.Step(0.02f);
        }

        Player player = new GameObject("Player").AddComponent<Player>();
        new GameObject("_GameCamera").AddComponent<GameCamera>();
        return (plugin, player);
    }
}
