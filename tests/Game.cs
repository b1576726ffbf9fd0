using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

// The plugin's static state and Harmony patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The plugin started once per test run, exactly as the example starts it.
/// </summary>
internal static class Game
{
    public static readonly BaseUnityPlugin Plugin;
    public static readonly Player Player;
    public static readonly string StartLog;

    static Game()
    {
        (BaseUnityPlugin, Player) started = default;
        StartLog = Capture(() => started = Host.Start(Path.Combine(Path.GetTempPath(), "evdera-tests-" + Guid.NewGuid())));
        (Plugin, Player) = started;
    }

    public static ItemDrop.ItemData Cultivator
    {
        get { return ObjectDB.instance.GetItemPrefab("Cultivator").GetComponent<ItemDrop>().m_itemData; }
    }

    /// <summary>
    /// Places a registered piece as the game does: instantiate, then set its creator.
    /// </summary>
    public static GameObject Place(string prefabName, float x)
    {
        GameObject placed = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefabName), new Vector3(x, 0f, 10f), Quaternion.identity);
        placed.GetComponent<Piece>().SetCreator(ZNet.GetUID());
        return placed;
    }

    /// <summary>
    /// Puts the camera and the player's eye three units in front of what Place put at x.
    /// </summary>
    public static void Aim(float x)
    {
        GameCamera.instance.transform.position = new Vector3(x, 0f, 7f);
        Player.transform.position = new Vector3(x, 0f, 7f);
    }

    public static int Count(string prefabName)
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == prefabName + "(Clone)");
    }

    public static int ActiveChunks(GameObject crystal)
    {
        return crystal.GetComponentsInChildren<Transform>().Length - 1;
    }

    public static void Step(int frames, float deltaTime = 0.1f)
    {
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Step(deltaTime);
        }
    }

    public static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }

        return output.ToString();
    }
}
