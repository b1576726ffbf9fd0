/*
 * Tracks one placed crystal piece and controls how it breaks, what it drops and who may remove it.
 * Harmony patches send game events into the instance: damage and object destruction reach
 * TryHandleDestroyed, assigning a creator marks the piece as player-placed in its ZDO, and the
 * piece's resource drop is replaced by HandleToolRemove. Interaction and cultivator removal first
 * claim network ownership. They then run a short coroutine that breaks the visual, spawns drops
 * and effects, disables colliders and destroys the object. Every drop-spawning path checks or sets
 * the shared handledDestroyed flag before spawning, so drops come at most once per instance.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace EvdeRa
{
    /// <summary>
    /// Implements Interactable so that pressing use on the crystal picks it up; UseItem always
    /// declines.
    /// </summary>
    public class CrystalRuntimeState : MonoBehaviour, Interactable
    {
        /// <summary>
        /// ZDO key that holds 1 once the piece has been given a creator; IsPlayerPlaced treats any
        /// other value, or no value, as not player-placed.
        /// </summary>
        private const string PlayerPlacedZdoKey = "rwc_playerplaced";
        /// <summary>
        /// IsCultivator compares this name ordinally with the cleaned drop prefab name and the
        /// shared item name, and it is also the ObjectDB lookup name for the cultivator prefab.
        /// </summary>
        private const string CultivatorPrefabName = "Cultivator";
        /// <summary>
        /// Maximum length of the camera ray in TryFindManagedPiece; a hit must also lie within the
        /// player's place distance.
        /// </summary>
        private const float RemoveRayDistance = 50f;
        /// <summary>
        /// Holds this instance's own copies of the configured entries, so later changes to the
        /// caller's list do not affect drops.
        /// </summary>
        private readonly List<CrystalDropEntry> dropEntries = new List<CrystalDropEntry>();
        /// <summary>
        /// Set once the destruction has been dealt with; every path that spawns drops sets or
        /// checks it first.
        /// </summary>
        private bool handledDestroyed;
        private bool restoredExistingState;
        /// <summary>
        /// When set, TryHandleDestroyed only marks the crystal as handled, because the pickup,
        /// cultivator or tool path has already spawned the drops.
        /// </summary>
        private bool suppressDropSpawn;
        /// <summary>
        /// Blocks a second interact or cultivator request while the break coroutine is waiting.
        /// </summary>
        private bool pickupInProgress;
        private WearNTear wear;
        private ZNetView znv;
        private CrystalBreakVisual breakVisual;
        private Piece piece;
        /// <summary>
        /// Reflection handles for the humanoid's right-hand item; GetEquippedRightItem tries the
        /// field first and the method second, and either handle may be null if the lookup failed.
        /// </summary>
        private static readonly FieldInfo RightItemField = AccessTools.Field(typeof(Humanoid), "m_rightItem");
        private static readonly MethodInfo GetRightItemMethod = AccessTools.Method(typeof(Humanoid), "GetRightItem");
        /// <summary>
        /// The removal ray ignores every layer not listed here.
        /// </summary>
        private static readonly int RemoveRayMask = LayerMask.GetMask("piece", "piece_nonsolid", "item", "Default_small", "Default");

        /// <summary>
        /// Runs after every damage RPC on any WearNTear; only pieces that carry this component
        /// continue, and TryHandleDestroyed returns early until health is at or below zero.
        /// </summary>
        [HarmonyPatch(typeof(WearNTear), nameof(WearNTear.RPC_Damage))]
        private static class WearNTear_RPC_Damage_Patch
        {
            private static void Postfix(WearNTear __instance)
            {
                if (__instance == null)
                {
                    return;
                }

                CrystalRuntimeState runtime = __instance.GetComponent<CrystalRuntimeState>();
                if (runtime == null)
                {
                    return;
                }

                runtime.TryHandleDestroyed(false);
            }
        }

        /// <summary>
        /// Giving a piece a creator makes it count as player-placed, and the piece rules are
        /// applied again at that point.
        /// </summary>
        [HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
        private static class Piece_SetCreator_Patch
        {
            private static void Postfix(Piece __instance)
            {
                if (__instance == null)
                {
                    return;
                }

                CrystalRuntimeState runtime = __instance.GetComponent<CrystalRuntimeState>();
                if (runtime == null)
                {
                    return;
                }

                runtime.MarkPlayerPlaced();
                runtime.EnsurePieceRules();
            }
        }

        /// <summary>
        /// EnsureCultivatorRemoveEnabled does nothing while ObjectDB.instance is null, so it is
        /// called from here and again when a player wakes.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
        private static class ObjectDB_Awake_Patch
        {
            private static void Postfix()
            {
                EnsureCultivatorRemoveEnabled();
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Awake))]
        private static class Player_Awake_Patch
        {
            private static void Postfix()
            {
                EnsureCultivatorRemoveEnabled();
            }
        }

        /// <summary>
        /// For crystal pieces the game's own check is skipped. Removal is allowed only with the
        /// cultivator in the right hand and private-area access. Other pieces return true and fall
        /// through to the normal check.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.CheckCanRemovePiece))]
        private static class Player_CheckCanRemovePiece_Patch
        {
            private static bool Prefix(Player __instance, Piece piece, ref bool __result)
            {
                if (!IsManagedCrystalPiece(piece))
                {
                    return true;
                }

                EnsureCultivatorRemoveEnabled();

                ItemDrop.ItemData rightItem = GetEquippedRightItem(__instance);
                if (!IsCultivator(rightItem))
                {
                    // With the wrong tool, removal is refused without a message.
                    __result = false;
                    return false;
                }

                bool canRemove = CanCultivatorRemovePiece(piece);
                if (!canRemove && __instance != null)
                {
                    __instance.Message(MessageHud.MessageType.Center, "$msg_privatezone");
                }

                __result = canRemove;
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.RemovePiece))]
        private static class Player_RemovePiece_Patch
        {
            /// <summary>
            /// Acts only when the cultivator is held and the camera ray hits a crystal piece;
            /// otherwise the game's RemovePiece runs. Returning false after a request stops the
            /// normal removal, so the crystal handles its own break and drops.
            /// </summary>
            private static bool Prefix(Player __instance)
            {
                EnsureCultivatorRemoveEnabled();

                ItemDrop.ItemData rightItem = GetEquippedRightItem(__instance);
                if (!IsCultivator(rightItem))
                {
                    return true;
                }

                if (!TryFindManagedPiece(__instance, out Piece targetPiece))
                {
                    return true;
                }

                if (!CanCultivatorRemovePiece(targetPiece))
                {
                    if (__instance != null)
                    {
                        __instance.Message(MessageHud.MessageType.Center, "$msg_privatezone");
                    }

                    return false;
                }

                // A piece with runtime state breaks and drops items; a piece with only a regrow
                // timer is removed silently; a piece with neither falls back to normal removal.
                CrystalRuntimeState crystal = targetPiece.GetComponent<CrystalRuntimeState>();
                if (crystal != null)
                {
                    crystal.RequestCultivatorMiddleMouseRemove();
                    return false;
                }

                CrystalRegrowTimer timer = targetPiece.GetComponent<CrystalRegrowTimer>();
                if (timer != null)
                {
                    timer.RequestSilentRemove();
                    return false;
                }

                return true;
            }
        }

        [HarmonyPatch(typeof(Piece), nameof(Piece.DropResources))]
        private static class Piece_DropResources_Patch
        {
            /// <summary>
            /// For crystal pieces the normal resource drop is replaced by HandleToolRemove, so
            /// removal yields the configured drops instead.
            /// </summary>
            private static bool Prefix(Piece __instance)
            {
                if (__instance == null)
                {
                    return true;
                }

                CrystalRuntimeState runtime = __instance.GetComponent<CrystalRuntimeState>();
                if (runtime == null)
                {
                    return true;
                }

                runtime.HandleToolRemove();
                return false;
            }
        }

        /// <summary>
        /// Replaces the drop table. Null clears it, null entries are skipped, and each kept entry
        /// is rebuilt as a new object rather than shared.
        /// </summary>
        public void Configure(List<CrystalDropEntry> entries)
        {
            this.dropEntries.Clear();
            if (entries == null)
            {
                return;
            }

            for (int i = 0; i < entries.Count; i++)
            {
                CrystalDropEntry entry = entries[i];
                if (entry == null)
                {
                    continue;
                }

                this.dropEntries.Add(new CrystalDropEntry(entry.ItemName, entry.Min, entry.Max));
            }
        }

        /// <summary>
        /// Writes the flag only when the network view is valid; with a missing or invalid view the
        /// piece stays unmarked and no error is raised.
        /// </summary>
        public void MarkPlayerPlaced()
        {
            this.znv = this.znv != null ? this.znv : this.GetComponent<ZNetView>();
            if (this.znv == null || !this.znv.IsValid())
            {
                return;
            }

            ZDO zdo = this.znv.GetZDO();
            if (zdo == null)
            {
                return;
            }

            zdo.Set(PlayerPlacedZdoKey, 1);
        }

        /// <summary>
        /// Reads the same key with a default of 0, so crystals that were never marked return false.
        /// </summary>
        public bool IsPlayerPlaced()
        {
            this.znv = this.znv != null ? this.znv : this.GetComponent<ZNetView>();
            if (this.znv == null || !this.znv.IsValid())
            {
                return false;
            }

            ZDO zdo = this.znv.GetZDO();
            if (zdo == null)
            {
                return false;
            }

            return zdo.GetInt(PlayerPlacedZdoKey, 0) == 1;
        }

        /// <summary>
        /// Holding the key does nothing. A press during a pickup or after destruction is consumed
        /// without starting another coroutine. If ownership cannot be obtained, the press is also
        /// consumed and has to be repeated.
        /// </summary>
        public bool Interact(Humanoid character, bool hold, bool alt)
        {
            if (hold)
            {
                return false;
            }

            if (this.pickupInProgress || this.handledDestroyed)
            {
                return true;
            }

            if (!this.TryClaimOwnership())
            {
                return true;
            }

            this.StartCoroutine(this.PickupRoutine());
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        /// <summary>
        /// Uses the same guards as Interact and is called from the RemovePiece prefix.
        /// </summary>
        public void RequestCultivatorMiddleMouseRemove()
        {
            if (this.pickupInProgress || this.handledDestroyed)
            {
                return;
            }

            if (!this.TryClaimOwnership())
            {
                return;
            }

            this.StartCoroutine(this.CultivatorRemoveRoutine());
        }

        /// <summary>
        /// If the crystal is already handled, this only suppresses further drops. Otherwise it
        /// breaks the visual at once and spawns drops and effects. It does not destroy the object
        /// itself.
        /// </summary>
        public void HandleToolRemove()
        {
            if (this.handledDestroyed)
            {
                this.suppressDropSpawn = true;
                return;
            }

            this.suppressDropSpawn = true;
            this.handledDestroyed = true;

            this.breakVisual = this.breakVisual != null ? this.breakVisual : this.GetComponent<CrystalBreakVisual>();
            if (this.breakVisual != null)
            {
                this.breakVisual.ForceBreakImmediate();
            }

            this.SpawnDrops();
            this.CreateDestroyedEffects();
        }

        /// <summary>
        /// Components are cached, piece rules are applied, and they are applied again after the
        /// saved state is restored.
        /// </summary>
        private void Awake()
        {
            this.wear = this.GetComponent<WearNTear>();
            this.znv = this.GetComponent<ZNetView>();
            this.breakVisual = this.GetComponent<CrystalBreakVisual>();
            this.piece = this.GetComponent<Piece>();
            this.EnsurePieceRules();
            this.TryRestoreExistingState();
        }

        /// <summary>
        /// Destruction from any cause runs the same destroyed check that damage uses.
        /// </summary>
        private void OnDestroy()
        {
            this.TryHandleDestroyed(true);
        }

        /// <summary>
        /// The flags are set first, so the damage and OnDestroy checks that run during destruction
        /// see the crystal as handled and spawn nothing more. Colliders are disabled so the crystal
        /// cannot be hit or used during the 0.32 s wait, which outlasts the 0.28 s passed to
        /// ForceBreak.
        /// </summary>
        private IEnumerator PickupRoutine()
        {
            this.pickupInProgress = true;
            this.suppressDropSpawn = true;
            this.handledDestroyed = true;

            this.breakVisual = this.breakVisual != null ? this.breakVisual : this.GetComponent<CrystalBreakVisual>();
            if (this.breakVisual != null)
            {
                this.breakVisual.ForceBreak(0.28f);
            }

            this.SpawnDrops();
            this.CreateDestroyedEffects();
            this.DisableInteraction();

            yield return new WaitForSeconds(0.32f);
            this.DestroySelf();
        }

        /// <summary>
        /// Runs the same sequence as PickupRoutine, but is started by cultivator removal.
        /// </summary>
        private IEnumerator CultivatorRemoveRoutine()
        {
            this.pickupInProgress = true;
            this.suppressDropSpawn = true;
            this.handledDestroyed = true;

            this.breakVisual = this.breakVisual != null ? this.breakVisual : this.GetComponent<CrystalBreakVisual>();
            if (this.breakVisual != null)
            {
                this.breakVisual.ForceBreak(0.28f);
            }

            this.SpawnDrops();
            this.CreateDestroyedEffects();
            this.DisableInteraction();

            yield return new WaitForSeconds(0.32f);
            this.DestroySelf();
        }

        private void DisableInteraction()
        {
            // Passing true also collects colliders on inactive children.
            Collider[] colliders = this.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i] != null)
                {
                    colliders[i].enabled = false;
                }
            }
        }

        /// <summary>
        /// Prefers ZNetScene.Destroy so the networked object is removed through the scene; uses a
        /// plain Unity destroy only when no scene exists.
        /// </summary>
        private void DestroySelf()
        {
            if (this.gameObject == null)
            {
                return;
            }

            if (ZNetScene.instance != null)
            {
                ZNetScene.instance.Destroy(this.gameObject);
            }
            else
            {
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Allows placement off the ground and turns off normal removability; for crystals the
        /// CheckCanRemovePiece prefix decides removal instead.
        /// </summary>
        private void EnsurePieceRules()
        {
            this.piece = this.piece != null ? this.piece : this.GetComponent<Piece>();
            if (this.piece == null)
            {
                return;
            }

            this.piece.m_groundOnly = false;
            this.piece.m_canBeRemoved = false;
        }

        /// <summary>
        /// Keeps trying on each call until a restore succeeds; a false result leaves the flag clear
        /// so that a later call tries again.
        /// </summary>
        private void TryRestoreExistingState()
        {
            if (this.restoredExistingState)
            {
                return;
            }

            this.restoredExistingState = CrystalManager.TryRestoreExistingCrystalState(this);
            this.EnsurePieceRules();
        }

        /// <summary>
        /// Counts as owner when there is no valid network view or the code runs on the server. A
        /// client attempts ClaimOwnership and then checks again, so false means ownership was not
        /// obtained.
        /// </summary>
        private bool TryClaimOwnership()
        {
            this.znv = this.znv != null ? this.znv : this.GetComponent<ZNetView>();
            if (this.znv == null || !this.znv.IsValid())
            {
                return true;
            }

            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                return true;
            }

            if (!this.znv.IsOwner())
            {
                this.znv.ClaimOwnership();
            }

            return this.znv.IsOwner();
        }

        /// <summary>
        /// Server, no view or an invalid view all allow handling; otherwise only the owner may, so
        /// peers without ownership do not spawn drops as well.
        /// </summary>
        private bool CanHandleDestroyedState()
        {
            this.znv = this.znv != null ? this.znv : this.GetComponent<ZNetView>();
            if (ZNet.instance != null && ZNet.instance.IsServer())
            {
                return true;
            }

            if (this.znv == null)
            {
                return true;
            }

            return !this.znv.IsValid() || this.znv.IsOwner();
        }

        /// <summary>
        /// Already handled does nothing; suppressed drops only marks the crystal handled; without
        /// permission it returns so a later call can try again. Drops then require WearNTear health
        /// at or below zero. Example: a hit that leaves health at 12 returns, and the next hit that
        /// leaves 0 spawns drops once. Without a WearNTear no drops are spawned on either path.
        /// </summary>
        private void TryHandleDestroyed(bool fromOnDestroy)
        {
            if (this.handledDestroyed)
            {
                return;
            }

            if (this.suppressDropSpawn)
            {
                this.handledDestroyed = true;
                return;
            }

            if (!this.CanHandleDestroyedState())
            {
                return;
            }

            this.wear = this.wear != null ? this.wear : this.GetComponent<WearNTear>();
            if (this.wear == null)
            {
                if (!fromOnDestroy)
                {
                    return;
                }
            }
            else
            {
                if (this.wear.m_health > 0f)
                {
                    return;
                }

                this.handledDestroyed = true;
                this.SpawnDrops();
            }
        }

        /// <summary>
        /// Instantiates each enabled prefab from the piece's destroyed-effect list locally, at the
        /// crystal's position and rotation.
        /// </summary>
        private void CreateDestroyedEffects()
        {
            this.wear = this.wear != null ? this.wear : this.GetComponent<WearNTear>();
            if (this.wear == null || this.wear.m_destroyedEffect == null || this.wear.m_destroyedEffect.m_effectPrefabs == null)
            {
                return;
            }

            for (int i = 0; i < this.wear.m_destroyedEffect.m_effectPrefabs.Length; i++)
            {
                EffectList.EffectData effectData = this.wear.m_destroyedEffect.m_effectPrefabs[i];
                if (effectData == null || !effectData.m_enabled || effectData.m_prefab == null)
                {
                    continue;
                }

                UnityEngine.Object.Instantiate(effectData.m_prefab, this.transform.position, this.transform.rotation);
            }
        }

        private void SpawnDrops()
        {
            // ZNetScene is needed for prefab lookup; prefabs that are not found are logged and
            // skipped.
            if (ZNetScene.instance == null || this.dropEntries.Count == 0)
            {
                return;
            }

            for (int i = 0; i < this.dropEntries.Count; i++)
            {
                CrystalDropEntry entry = this.dropEntries[i];
                if (entry == null || string.IsNullOrWhiteSpace(entry.ItemName))
                {
                    continue;
                }

                GameObject prefab = ZNetScene.instance.GetPrefab(entry.ItemName);
                if (prefab == null)
                {
                    Debug.LogWarning("Crystal drop prefab not found: " + entry.ItemName);
                    continue;
                }

                // A negative minimum is clamped to 0 and max is raised to at least min. The
                // integer Random.Range excludes its upper bound, hence max + 1. Example: Min 2,
                // Max 1 always gives 2; Min -1, Max 3 gives 0 to 3.
                int min = Mathf.Max(0, entry.Min);
                int max = Mathf.Max(min, entry.Max);
                int amount = Random.Range(min, max + 1);
                for (int spawnIndex = 0; spawnIndex < amount; spawnIndex++)
                {
                    // Each item appears about one unit above the crystal, offset within a 0.15
                    // radius, and never lower than half a unit above its origin.
                    Vector3 pos = this.transform.position + (Vector3.up * 1f) + (Random.insideUnitSphere * 0.15f);
                    pos.y = Mathf.Max(pos.y, this.transform.position.y + 0.5f);
                    UnityEngine.Object.Instantiate(prefab, pos, Quaternion.identity);
                }
            }
        }

        /// <summary>
        /// Matches the cleaned drop prefab name first, then the shared name token or the raw name;
        /// all comparisons are case-sensitive.
        /// </summary>
        private static bool IsCultivator(ItemDrop.ItemData item)
        {
            if (item == null)
            {
                return false;
            }

            if (item.m_dropPrefab != null)
            {
                string prefabName = CleanPrefabName(item.m_dropPrefab.name);
                if (string.Equals(prefabName, CultivatorPrefabName, System.StringComparison.Ordinal))
                {
                    return true;
                }
            }

            if (item.m_shared != null)
            {
                if (string.Equals(item.m_shared.m_name, "$item_cultivator", System.StringComparison.Ordinal) ||
                    string.Equals(item.m_shared.m_name, CultivatorPrefabName, System.StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads the right-hand slot through reflection; an exception from either access is
        /// swallowed and treated as nothing equipped.
        /// </summary>
        private static ItemDrop.ItemData GetEquippedRightItem(Player player)
        {
            if (player == null)
            {
                return null;
            }

            if (RightItemField != null)
            {
                try
                {
                    return RightItemField.GetValue(player) as ItemDrop.ItemData;
                }
                catch
                {
                }
            }

            if (GetRightItemMethod != null)
            {
                try
                {
                    return GetRightItemMethod.Invoke(player, null) as ItemDrop.ItemData;
                }
                catch
                {
                }
            }

            return null;
        }

        /// <summary>
        /// A piece counts as a managed crystal if it has either the runtime state or a regrow
        /// timer.
        /// </summary>
        private static bool IsManagedCrystalPiece(Piece targetPiece)
        {
            if (targetPiece == null)
            {
                return false;
            }

            return targetPiece.GetComponent<CrystalRuntimeState>() != null || targetPiece.GetComponent<CrystalRegrowTimer>() != null;
        }

        private static bool CanCultivatorRemovePiece(Piece targetPiece)
        {
            if (!IsManagedCrystalPiece(targetPiece))
            {
                return false;
            }

            // Private-area access is checked at the piece's position with a radius of zero.
            return PrivateArea.CheckAccess(targetPiece.transform.position, 0f, true, false);
        }

        /// <summary>
        /// Sets m_canRemovePieces on the cultivator's build piece table. It is called repeatedly
        /// because each link from ObjectDB to prefab, ItemDrop, shared data and table may be
        /// missing at a given moment, and the call does nothing then.
        /// </summary>
        private static void EnsureCultivatorRemoveEnabled()
        {
            ObjectDB objectDb = ObjectDB.instance;
            if (objectDb == null)
            {
                return;
            }

            GameObject prefab = objectDb.GetItemPrefab(CultivatorPrefabName);
            if (prefab == null)
            {
                return;
            }

            ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null)
            {
                return;
            }

            PieceTable pieceTable = itemDrop.m_itemData.m_shared.m_buildPieces;
            if (pieceTable == null)
            {
                return;
            }

            pieceTable.m_canRemovePieces = true;
        }

        /// <summary>
        /// Casts from the camera up to 50 units, then rejects hits farther than m_maxPlaceDistance
        /// from the player's eye. The Piece is searched through the collider's parents, so hits on
        /// child colliders still count.
        /// </summary>
        private static bool TryFindManagedPiece(Player player, out Piece targetPiece)
        {
            targetPiece = null;
            if (player == null || GameCamera.instance == null)
            {
                return false;
            }

            Transform cameraTransform = GameCamera.instance.transform;
            if (cameraTransform == null)
            {
                return false;
            }

            if (!Physics.Raycast(cameraTransform.position, cameraTransform.forward, out RaycastHit hit, RemoveRayDistance, RemoveRayMask))
            {
                return false;
            }

            if (Vector3.Distance(hit.point, player.m_eye.position) > player.m_maxPlaceDistance)
            {
                return false;
            }

            targetPiece = hit.collider != null ? hit.collider.GetComponentInParent<Piece>() : null;
            return IsManagedCrystalPiece(targetPiece);
        }

        /// <summary>
        /// Trims whitespace and a trailing "(Clone)" ignoring case, so "Cultivator(Clone)" becomes
        /// "Cultivator"; null or blank input returns empty.
        /// </summary>
        private static string CleanPrefabName(string prefabName)
        {
            if (string.IsNullOrWhiteSpace(prefabName))
            {
                return string.Empty;
            }

            string clean = prefabName.Trim();
            if (clean.EndsWith("(Clone)", System.StringComparison.OrdinalIgnoreCase))
            {
                clean = clean.Substring(0, clean.Length - "(Clone)".Length).Trim();
            }

            return clean;
        }
    }
}
