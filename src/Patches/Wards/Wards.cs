/*
 * Adds ward rules on top of the game's PrivateArea: timed decay, recharging with items, a
 * permitted-player list edited with the F key, admin wards, and farmer wards that guard pickables.
 * Each ward keeps a start time as UTC ticks under the ZDO key "decaytimer". The owner's
 * UpdateStatus postfix sets that time when it is missing and switches the ward off once WardConfig
 * says the decay period has passed, and the hover text reads the same value to show the expiry.
 * Ward types come from the object name with "(Clone)" stripped, and admin status is cached per
 * instance id. Admin wards open containers and doors inside them: the door patch raises a static
 * flag for the length of Door.Interact, and the CheckAccess postfix reads that flag.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using VRPCore.Constants;
using VRPCore.Data;
using VRPCore.Patches.RPC;

namespace VRPCore.Patches.Wards;

/// <summary>
/// Decay timing shared by the hover text and the status patch; every time passed in and out is UTC.
/// </summary>
public static class WardConfig
{
    /// <summary>
    /// Falls back to 10 days whenever the config entry is null.
    /// </summary>
    public static int DefaultDecayDays =>
        VRPMod._wardDecayDays == null ? 10 : VRPMod._wardDecayDays.Value;

    /// <summary>
    /// Expiry is the base time plus the decay days, so with 10 days a timer set at noon expires at
    /// noon ten days later.
    /// </summary>
    public static DateTime GetExpirationDate(DateTime baseUtc)
        => baseUtc.AddDays(DefaultDecayDays);

    /// <summary>
    /// Only a time strictly after expiry counts, so the exact expiry instant is still alive;
    /// callers in this file pass their own now, and it otherwise defaults to the current UTC time.
    /// </summary>
    public static bool IsExpired(DateTime baseUtc, DateTime? nowUtc = null)
        => (nowUtc ?? DateTime.UtcNow) > GetExpirationDate(baseUtc);

}

/// <summary>
/// Holds shared ward helpers and state; the Harmony patch classes nested inside it use its private
/// members directly.
/// </summary>
internal class WardHarmony
{
    
    /// <summary>
    /// Maps a ward game object's instance id to whether its prefab is an admin ward; entries are
    /// never removed and are only cleared by the first Init call.
    /// </summary>
    private static readonly Dictionary<int, bool> _adminWardCache =
        new Dictionary<int, bool>();
    
    /// <summary>
    /// Raised for the span of a Door.Interact call on a door inside an enabled admin ward;
    /// wardaccess reads it to grant PrivateArea.CheckAccess during that call.
    /// </summary>
    private static bool t_DoorAccessBypass = false;
    private static bool s_registered = false;

    /// <summary>
    /// Runs once per load from Patcher.Loader; a second call changes nothing. The admin-ward cache
    /// is keyed by instance ids, so it starts empty.
    /// </summary>
    internal static void Init()
    {
        if (s_registered) return;
        s_registered = true;
        _adminWardCache.Clear();
    }

    /// <summary>
    /// Sent to everybody after a ward's ZDO changed; each side refreshes that ward's status.
    /// </summary>
    internal static void RPC_MarkDirty(PrivateArea ward, long sender)
    {
        if (ward) ward.UpdateStatus();
    }

        // Shared helper used by both paths
        private static bool IsInsideEnabledAdminWard(Vector3 point)
        {
            var areas = PrivateArea.m_allAreas;
            if (areas == null) return false;

            foreach (var pa in areas)
            {
                // The Unity bool check skips destroyed wards still in the list, and disabled admin
                // wards grant nothing.
                if (!pa || !pa.IsEnabled()) continue;

                // Bounds check first
                if (!pa.IsInside(point, 0f)) continue;

                // Then the admin ward check
                if (WardHarmony.IsAdminWard(pa)) return true;
            }

            return false;
        }
    
        [CanBeNull]
        private static string GetWardId(PrivateArea? ward)
        {
            if (ward == null || ward.gameObject == null)
                return null;

            return ward.gameObject.name.Replace("(Clone)", "").Trim();
        }

        /// <summary>
        /// Gives the recharge cost per ward type: the large ward takes 5 amber pearls and the three
        /// ordinary ward types take 5 coins. Any other id, including null, falls to default and
        /// cannot be recharged.
        /// </summary>
        private static bool TryGetRecharge(string wardId, out string itemName, out int amount)
        {
            itemName = null;
            amount = 0;

            switch (wardId)
            {
                case "WardLarge":
                    itemName = "$item_amberpearl";
                    amount = 5;
                    return true;

                case "guard_stone":
                case "WardSmall":
                case "WardFarmer":
                    itemName = "$item_coins";
                    amount = 5;
                    return true;

                default:
                    return false;
            }
        }
    
        [CanBeNull]
        public static string SafeGetCreatorName(PrivateArea? pa)
        {
            try { return pa ? (pa.GetCreatorName() ?? string.Empty) : string.Empty; }
            catch { return string.Empty; }
        }

        /// <summary>
        /// The first call for a ward object compares its prefab name against both admin prefabs and
        /// caches the answer; later calls return the cached value without looking at the name
        /// again.
        /// </summary>
        private static bool IsAdminWard(PrivateArea? pa)
        {
            if (pa == null) return false;
            int id = pa.gameObject.GetInstanceID();

            if (_adminWardCache.TryGetValue(id, out var cached))
                return cached;

            bool isAdmin = GetWardId(pa) == "WardAdmin" || GetWardId(pa) == "WardAdminLarge";
            _adminWardCache[id] = isAdmin;
            return isAdmin;
        }
        
        /// <summary>
        /// Wraps IsAdminWard for the status postfix, turning a destroyed ward or any exception into
        /// false.
        /// </summary>
        private static bool IsAdminWardSafe(PrivateArea? pa)
        {
            try
            {
                if (!pa) return false;
                return IsAdminWard(pa);
            }
            catch { return false; }
        }
        
        /// <summary>
        /// Not cached; compares the prefab name on every call.
        /// </summary>
        private static bool IsFarmerWard(PrivateArea pa)
        {
            if (pa == null) return false;
            return GetWardId(pa) == "WardFarmer";
        }

    /// <summary>
    /// On each ward's Awake, hooks this mod's RPC handlers onto its network view and sizes the
    /// ward's visuals to its radius.
    /// </summary>
    [HarmonyPatch(typeof(PrivateArea), "Awake")]
    class wardrange
    {
        [UsedImplicitly]
        private static void Postfix(ref PrivateArea __instance)
        {
            if (!__instance)
                return;

            // RPCs are only registered for a live network view; a ward without one still gets its
            // visuals adjusted below.
            if (__instance.m_nview != null && __instance.m_nview.IsValid())
            {
                // Lambdas cannot capture the ref parameter __instance, so the ward is copied into
                // a local first.
                PrivateArea localWard = __instance;
                // Each name is unregistered before it is registered, so the view keeps just one
                // handler per name from this hook.
                __instance.m_nview.Unregister("RPC_RechargeWard");
                __instance.m_nview.Register<long>("RPC_RechargeWard", (long sender, long playerID) =>
                {
                    RechargeWardRPC.RPC_RechargeWard(localWard, sender, playerID);
                });
                
                __instance.m_nview.Unregister("RPC_AddPermittedPlayer");
                __instance.m_nview.Register<long, string>("RPC_AddPermittedPlayer", (long sender, long playerID, string playerName) =>
                {
                    RechargeWardRPC.RPC_AddPermitted(localWard, sender, playerID, playerName);
                });
                
                __instance.m_nview.Unregister(nameof(WardHarmony.RPC_MarkDirty));
                // RPC_MarkDirty carries no payload beyond the sender; the status patch broadcasts
                // it after writing the decay timer or changing the ward's state.
                __instance.m_nview.Register(nameof(WardHarmony.RPC_MarkDirty), (long sender) => WardHarmony.RPC_MarkDirty(localWard, sender));

                __instance.m_nview.Unregister("RPC_RemovePermittedPlayer");
                __instance.m_nview.Register<long, string>("RPC_RemovePermittedPlayer", (long sender, long playerID, string playerName) =>
                {
                    RechargeWardRPC.RPC_RemovePermitted(localWard, sender, playerID, playerName);
                });
            }

            // Matches the drawn area circle to the protection radius.
            if (__instance.m_areaMarker != null)
                __instance.m_areaMarker.m_radius = __instance.m_radius;

            if (__instance.m_flashEffect != null && __instance.m_flashEffect.m_effectPrefabs != null && __instance.m_flashEffect.m_effectPrefabs.Length != 0)
            {
                // Edits the first flash effect prefab itself, so later flashes spawned from it use
                // the new size; start size is the diameter, so a radius of 32 gives 64.
                ParticleSystem flashParticles = __instance.m_flashEffect.m_effectPrefabs[0].m_prefab.transform.GetComponentInChildren<ParticleSystem>();
                if (flashParticles != null)
                {
                    // MainModule is a struct view onto the particle system; assigning through the
                    // local copy still changes the system.
                    ParticleSystem.MainModule main = flashParticles.main;
                    main.startSize = __instance.m_radius * 2f;
                }
            }
        }
    }

    [HarmonyPatch(typeof(PrivateArea), "GetHoverText")]
    class wardText
    {
        [UsedImplicitly]
        private static void Postfix(ref string __result, ref PrivateArea __instance)
        {            
            // Leaves the vanilla text unchanged when there is no local player, no text, or no
            // network data to read.
            if (Player.m_localPlayer == null)
                return;
            if (string.IsNullOrWhiteSpace(__result))
                return;
            if (__instance == null || __instance.m_nview == null || !__instance.m_nview.IsValid())
                return;
            var zdo = __instance.m_nview.GetZDO();
            if (zdo == null) return;
            Player player = Player.m_localPlayer;
            long id = player.GetPlayerID();
            string playerName = player.GetHoverName().ToUpperInvariant();
            string creator = WardHarmony.SafeGetCreatorName(__instance).ToUpperInvariant();
            // 123 marks a missing key; both 123 and 0 mean no timer, so no expiry line is shown
            // and a deactivated ward never reads as dead.
            long ticks = zdo.GetLong("decaytimer", 123L);

            DateTime? decayUtcNullable = null;
            if (ticks != 0L && ticks != 123L)
            {
                // The ticks are read back as UTC, matching the DateTime.UtcNow.Ticks that the
                // status patch writes.
                decayUtcNullable = new DateTime(ticks, DateTimeKind.Utc);
            }

            DateTime now = DateTime.UtcNow;

            // Admin wards replace the vanilla text entirely and return early, so none of the
            // decay, join or recharge lines below apply to them.
            if (WardHarmony.IsAdminWard(__instance))
            {
                __result =
                    $"ADMIN WARD{Environment.NewLine}" +
                    $"[<color=red><b>BUILD/DESTRUCTION NOT ALLOWED</b></color>]{Environment.NewLine}" +
                    $"[<color=green><b>LOOTING BOXES IS ALLOWED (open ticket)</b></color>]";

                if (Constants.ClientState.isAdmin())
                {
                    // Only admins see the permitted list, one line per entry with the name and the
                    // player id; blank names show as Unknown.
                    var permitted = __instance.GetPermittedPlayers();
                    if (permitted.Count > 0)
                    {
                        __result += $"{Environment.NewLine}<color=yellow><b>Permitted:</b></color>";

                        foreach (var kvp in permitted)
                        {
                            string name = string.IsNullOrWhiteSpace(kvp.Value) ? "Unknown" : kvp.Value;
                            __result += $"{Environment.NewLine} • {name} <color=orange>({kvp.Key})</color>";
                        }
                    }
                }

                return;
            }
            
            // The creator match uses upper-cased hover names, so the creator counts as permitted
            // here even when not on the permitted list.
            bool isPermitted = __instance.IsPermitted(id) || creator == playerName;
            // Outsiders get a short status in place of the vanilla text: active, dead (deactivated
            // and past decay), or deactivated with a join hint.
            if (!Constants.ClientState.isAdmin() && !isPermitted)
            {
                if (__instance.IsEnabled())
                {
                    __result = "unauthorized - active";
                }
                else
                {
                    // A ward is only dead when it is disabled and has a real timer past expiry; a
                    // disabled ward with no timer reads as deactivated.
                    if (decayUtcNullable.HasValue && WardConfig.IsExpired(decayUtcNullable.Value, now))
                    {
                        __result = "unauthorized - dead" + Environment.NewLine +
                                   $"{creator}'s ward is dead" + Environment.NewLine +
                                   "[<color=green><b>RAID ALLOWED (open ticket)</b></color>]";
                    }
                    else
                    {
                        __result = "unauthorized - deactivated" + Environment.NewLine +
                                   "[<color=red><b>RAID NOT ALLOWED</b></color>]" + Environment.NewLine +
                                   "[<color=yellow><b>F</b></color>] Join ward";
                    }
                }
                return;
            }

            // === Decay time display (UTC <-> local) for admins/permitted ===
            if (decayUtcNullable.HasValue)
            {
                // Expiry is computed in UTC and only converted to local time for display.
                DateTime expiresUtc = WardConfig.GetExpirationDate(decayUtcNullable.Value);
                var expiresLocal = expiresUtc.ToLocalTime();

                // Takes a fresh UtcNow rather than the now captured above, and clamps a negative
                // remainder so an overdue ward shows 0m.
                TimeSpan remaining = expiresUtc - DateTime.UtcNow;
                if (remaining < TimeSpan.Zero) remaining = TimeSpan.Zero;

                // Picks the largest unit: 2 days 5 hours 30 minutes gives "2d 5h", 3 hours 20
                // minutes gives "3h 20m", and 45 minutes gives "45m".
                string remainingText = remaining.TotalDays >= 1.0
                    ? $"{Math.Floor(remaining.TotalDays)}d {remaining.Hours}h"
                    : remaining.TotalHours >= 1.0
                        ? $"{Math.Floor(remaining.TotalHours)}h {remaining.Minutes}m"
                        : $"{remaining.Minutes}m";

                __result +=
                    $"\n[<color=purple><b>{expiresLocal.ToShortDateString()} {expiresLocal.ToShortTimeString()}</b></color>] expires • {remainingText} left" +
                    $"{Environment.NewLine}";
            }

            // Join or Leave depends on the permitted list alone, so a creator not on the list sees
            // Join; the F key handler makes the same test.
            if (!__instance.IsEnabled())
            {
                if (!__instance.IsPermitted(id))
                    __result += $"{Environment.NewLine}[<color=yellow><b>F</b></color>] Join ward";
                else 
                    __result += $"{Environment.NewLine}[<color=yellow><b>F</b></color>] Leave ward";
                __result += $"{Environment.NewLine}[<color=yellow><b>E</b></color>] Activate ward";
            }
            else
            {
                __result += $"{Environment.NewLine}[<color=yellow><b>E</b></color>] Deactivate ward";
            }

            // Recharge hints
            var wardId = WardHarmony.GetWardId(__instance);
            // These hints repeat the costs in TryGetRecharge, so a change in one needs the same
            // change in the other.
            if (wardId != null)
            {
                if (wardId == "WardLarge")
                    __result += $"{Environment.NewLine}use 5 pearls to recharge this ward!";
                else if (wardId == "guard_stone" || wardId == "WardSmall" || wardId == "WardFarmer")
                    __result += $"{Environment.NewLine}use 5 coins to recharge this ward!";
            }
        }
    }

    [HarmonyPatch(typeof(PrivateArea), "UseItem")]
    class wardupdate
    {
        [UsedImplicitly]
        private static bool Prefix(Humanoid user, ItemDrop.ItemData item, PrivateArea __instance, ref bool __result)
        {
            // Returning true lets vanilla UseItem run; that happens for missing arguments, for
            // wards without a recharge cost, and for any other item.
            if (__instance == null || user == null || item == null || item.m_shared == null) return true;
            var wardId = WardHarmony.GetWardId(__instance);
            if (!WardHarmony.TryGetRecharge(wardId, out var itemName, out var amount))
                return true;

            if (item.m_shared.m_name != itemName) return true;
            // From here the item is the recharge item, so vanilla is always skipped, and the
            // result stays false unless the recharge goes through.
            __result = false;

            // Without a valid ZNetView there is no ward to recharge; the RPC below reaches the owner
            if (__instance.m_nview == null || !__instance.m_nview.IsValid())
                return false;

            var inv = user.GetInventory();
            // The full amount must be in the inventory; with 4 coins against a cost of 5, nothing
            // is removed.
            if (inv == null || inv.CountItems(itemName) < amount)
            {
                user.Message(MessageHud.MessageType.Center, $"need {amount} {itemName} to recharge this ward");
                return false;
            }

            // Consume once (client-side), then ask owner to handle decay reset/update
            inv.RemoveItem(itemName, amount);

            // Include who recharged
            long playerID = (user as Player)?.GetPlayerID() ?? 0L;

            // Ask the owner to reset the decay timer
            __instance.m_nview.InvokeRPC("RPC_RechargeWard", new object[] { playerID });

            // The confirmation is shown locally as soon as the RPC is sent, before the owner has
            // handled it.
            user.Message(MessageHud.MessageType.Center, $"the ward is recharged");

            __result = true;
            return false;
        }
    }
    
    /// <summary>
    /// Stops players from picking inside a farmer ward that gives them no rights; admins and
    /// non-players pass straight through.
    /// </summary>
    [HarmonyPatch(typeof(Pickable), nameof(Pickable.Interact))]
    private static class Ward_Pickable_Interact
    {
        [UsedImplicitly]
        private static bool Prefix(Pickable __instance, Humanoid character, bool repeat, bool alt, ref bool __result)
        {
            if (__instance == null || character == null)
                return true;

            if (Constants.ClientState.isAdmin())
                return true;
            // Only players use wards
            Player player = character as Player;
            if (player == null)
                return true;

            long playerID = player.GetPlayerID();
            Vector3 itemPos = __instance.transform.position;

            // Inside enabled private areas, if not permitted, block
            var areas = PrivateArea.m_allAreas;
            if (areas == null) return true;

            // Wards are checked in list order. The first enabled ward holding the pickable that is
            // an admin ward or grants the player access ends the loop, and vanilla then runs even
            // if an overlapping farmer ward later in the list would deny.
            foreach (PrivateArea pa in areas)
            {
                if (pa == null) continue;
                if (!pa.IsEnabled()) continue;
                if (!pa.IsInside(itemPos, 0f)) continue;

                // Admin wards allow interaction
                if (WardHarmony.IsAdminWard(pa))
                    return true;

                // Creator (owner) allowed
                if (pa.m_piece != null && pa.m_piece.m_creator == player.GetPlayerID())
                    return true;

                // Permitted players allowed
                if (pa.IsPermitted(playerID))
                    return true;

                // Farmer ward protection
                if (WardHarmony.IsFarmerWard(pa))
                {
                    // The flash is cosmetic, and any exception from it is ignored so the block and
                    // message still happen.
                    try { pa.FlashShield(false); } catch { }
                    character.Message(MessageHud.MessageType.Center, MessageData.GetFarmerWardMessage());
                    // Reports the pickable's interact-animation flag as the result while vanilla
                    // is skipped.
                    __result = __instance.m_useInteractAnimation;
                    return false; // block vanilla interact
                }
            }

            // Wards that deny access but are not farmer wards do not block picking.
            return true;
        }
    }
    
        /// <summary>
        /// Lets the local player add or remove themselves on a deactivated ward's permitted list by
        /// pressing F while hovering it.
        /// </summary>
        [HarmonyPatch(typeof(Player), "Update")]
        public static class WardFKeyInteractPatch
        {
            [UsedImplicitly]
            private static void Postfix(Player __instance)
            {
                // Update runs for every player object, but only the local one reads input.
                if (__instance != Player.m_localPlayer)
                    return;

                if (!Input.GetKeyDown(KeyCode.F))
                    return;

                // Don't fight chat typing
                if (Chat.instance != null && Chat.instance.HasFocus())
                    return;

                // Don't fight menus/textinput
                if (TextInput.IsVisible() || (Menu.instance != null && Menu.IsVisible()))
                    return;

                // What are we looking at?
                GameObject? hover = __instance.GetHoverObject();
                if (hover == null)
                    return;

                // Find the PrivateArea on the hovered object or its parents
                PrivateArea? pa = hover.GetComponentInParent<PrivateArea>();
                if (pa == null && hover.transform.parent != null)
                    pa = hover.transform.parent.GetComponentInParent<PrivateArea>();

                if (pa == null || pa.m_nview == null || !pa.m_nview.IsValid())
                    return;

                // Admin wards remain special-case
                if (WardHarmony.IsAdminWard(pa))
                    return;

                long playerId = __instance.GetPlayerID();
                string playerName = __instance.GetPlayerName();

                // Membership decides the direction: a player not on the list is added and one
                // already on it is removed.
                bool isPermitted = pa.IsPermitted(playerId);

                // Require deactivated ward
                if (pa.IsEnabled())
                {
                    __instance.Message(MessageHud.MessageType.Center, "Ward must be deactivated to edit permitted players.");
                    return;
                }

                if (!isPermitted)
                {
                    // Add and remove requests go to the ward's owner through the handlers
                    // registered in wardrange; the message appears at once, before the owner acts.
                    pa.m_nview.InvokeRPC("RPC_AddPermittedPlayer", new object[] { playerId, playerName });
                    __instance.Message(MessageHud.MessageType.Center, $"Added {playerName} to ward.");
                }
                else
                {
                    pa.m_nview.InvokeRPC("RPC_RemovePermittedPlayer", new object[] { playerId, playerName });
                    __instance.Message(MessageHud.MessageType.Center, $"Removed {playerName} from ward.");
                }
            }
        }

    
    /// <summary>
    /// On a plain press, admins and permitted players toggle the ward through the vanilla
    /// ToggleEnabled RPC and vanilla Interact is skipped.
    /// </summary>
    [HarmonyPatch(typeof(PrivateArea), "Interact")]
    public static class wardinteract
    {
        [UsedImplicitly]
        private static bool Prefix(ref Humanoid human, ref bool hold, PrivateArea __instance)
        {
            if ((VRPCore.Constants.ClientState.isAdmin() || __instance.IsPermitted(Player.m_localPlayer.GetPlayerID())) && !hold)
            {
                // The piece creator's id is sent as the player id argument rather than the
                // presser's.
                __instance.m_nview.InvokeRPC("ToggleEnabled", __instance.m_piece.m_creator);
                return false;
            }
            return true; // Continue vanilla behavior otherwise
        }
    }

    [HarmonyPatch(typeof(PrivateArea), "CheckAccess")]
    public static class wardaccess
    {
        private static void Postfix(Vector3 point, float radius, bool flash, ref bool __result)
        {
            // Admins always pass, whatever vanilla or the door flag decided.
            if (VRPCore.Constants.ClientState.isAdmin()) __result = true;
            // The door flag only turns a denial into a grant, and only while AdminWardDoorInteract
            // has it raised.
            if (!__result && WardHarmony.t_DoorAccessBypass)
                __result = true;
        }
    }

        [HarmonyPatch(typeof(Container), nameof(Container.CheckAccess))]
        public static class AdminWardContainerAccess
        {
            [UsedImplicitly]
            private static void Postfix(Container __instance, long playerID, ref bool __result)
            {
                // Don't override denial reasons
                if (__result) return;

                // A container inside any enabled admin ward opens for everyone, in line with the
                // looting line in the admin ward hover text.
                if (__instance != null && WardHarmony.IsInsideEnabledAdminWard(__instance.transform.position))
                    __result = true;
            }
        }

        [HarmonyPatch(typeof(Door), nameof(Door.Interact))]
        static class AdminWardDoorInteract
        {
            [UsedImplicitly]
            private static void Prefix(Door __instance, Humanoid character, bool hold, bool alt)
            {
                try
                {
                    // Only player presses raise the flag; other characters use doors under normal
                    // access rules.
                    if (!(character is Player)) return;

                    // IMPORTANT: door position
                    if (WardHarmony.IsInsideEnabledAdminWard(__instance.transform.position))
                        WardHarmony.t_DoorAccessBypass = true;
                }
                catch (Exception e)
                {
                    // An error only logs a warning, and vanilla Interact still runs under normal
                    // access rules.
                    ZLog.LogWarning(e.Message);
                }
            }

            [UsedImplicitly]
            private static void Postfix()
            {
                // Clears the flag after vanilla Interact so no later CheckAccess call sees it.
                WardHarmony.t_DoorAccessBypass = false;
            }
        }
        
        /// <summary>
        /// Drives ward decay on the owner: it starts a missing timer, repairs unreadable ticks and
        /// switches off wards past their decay period.
        /// </summary>
        [HarmonyPatch(typeof(PrivateArea), nameof(PrivateArea.UpdateStatus))]
        [UsedImplicitly]
        public static class WardStatus
        {
            /// <summary>
            /// Runs after other UpdateStatus postfixes, so its switch-off is the last change to the
            /// ward in that call.
            /// </summary>
            [HarmonyPostfix]
            [UsedImplicitly]
            [HarmonyPriority(Priority.Last)]
            private static void Postfix(PrivateArea __instance)
            {
                try
                {
                    if (!__instance) return;

                    var nview = __instance.m_nview;
                    // Only the ZDO owner writes the timer and the enabled state, so one client
                    // decides decay for each ward.
                    if (!nview || !nview.IsValid() || !nview.IsOwner()) return;

                    // Admin wards never decay.
                    if (WardHarmony.IsAdminWardSafe(__instance)) return;

                    var zdo = nview.GetZDO();
                    if (zdo == null) return;

                    // Here a missing key reads as 0; a stored 123 is a valid time near year 1 and
                    // counts as long expired.
                    long ticks = zdo.GetLong("decaytimer", 0L);

                    // Safe creator name
                    string creatorName = WardHarmony.SafeGetCreatorName(__instance);

                    // Safe position: prefer transform position, then fallback to ZDO position
                    Vector3 wardPos;
                    try
                    {
                        if (__instance && __instance.transform)
                            wardPos = __instance.transform.position;
                        else
                            wardPos = zdo.GetPosition();
                    }
                    catch
                    {
                        wardPos = zdo.GetPosition();
                    }

                    // Uses one decimal per axis, so (12.345, 30, -7.86) becomes pos=(12.3, 30.0,
                    // -7.9).
                    string wardPosText = $"pos=({wardPos.x:0.0}, {wardPos.y:0.0}, {wardPos.z:0.0})";

                    // Safe prefab name
                    string wardPrefabName = __instance.gameObject.name.Replace("(Clone)", "").Trim();

                    // Initialize if missing
                    if (ticks == 0L)
                    {
                        // A new ward's timer starts now. It is stored, broadcast so every client
                        // refreshes, and logged as a new ward, and the expiry check waits for a
                        // later update.
                        long nowTicks = DateTime.UtcNow.Ticks;

                        // Re-check before writing
                        if (!nview || !nview.IsValid()) return;

                        zdo.Set("decaytimer", nowTicks);

                        if (nview && nview.IsValid())
                            nview.InvokeRPC(ZNetView.Everybody, "RPC_MarkDirty");

                        ClientState.SendModerationLog(
                            creatorName,
                            "",
                            wardPrefabName,
                            "new ward",
                            creatorName,
                            wardPosText,
                            "pos: " + wardPosText,
                            0
                        );
                        return;
                    }

                    // Safe DateTime conversion (zdo may return junk)
                    DateTime last;
                    try
                    {
                        // The DateTime constructor throws for ticks outside its range, such as
                        // negatives; such values are overwritten with now, which restarts the
                        // decay period.
                        last = new DateTime(ticks, DateTimeKind.Utc);
                    }
                    catch
                    {
                        // Repair corrupted ticks
                        long nowTicks = DateTime.UtcNow.Ticks;
                        zdo.Set("decaytimer", nowTicks);

                        if (nview && nview.IsValid())
                            nview.InvokeRPC(ZNetView.Everybody, "RPC_MarkDirty");

                        return;
                    }

                    // Expired wards are only switched off while still enabled, so the log and
                    // broadcast happen once per switch-off; a ward turned back on while still
                    // expired is switched off again on a later update.
                    if (WardConfig.IsExpired(last, DateTime.UtcNow))
                    {
                        // Wards can be destroyed this frame; re-check Unity null
                        if (!__instance || !nview || !nview.IsValid()) return;

                        bool wasEnabled = false;
                        try { wasEnabled = __instance.IsEnabled(); }
                        catch { wasEnabled = false; }

                        // Only log once (when it was enabled and becomes disabled)
                        if (wasEnabled)
                        {
                            DateTime expiresUtc = WardConfig.GetExpirationDate(last);
                            string expiresAtText = "Expired on " + expiresUtc.ToString("dddd, MMMM d 'at' h:mmtt 'UTC'") +
                                                   " UTC " + wardPosText;

                            ClientState.SendModerationLog(
                                creatorName,
                                "",
                                wardPrefabName,
                                "ward expired",
                                creatorName,
                                expiresAtText,
                                wardPosText,
                                0
                            );

                            // MarkDirty then makes every client rerun UpdateStatus; on the owner
                            // that rerun finds the ward disabled, so nothing is logged again.
                            try { __instance.SetEnabled(false); }
                            catch { /* swallow to avoid cascading */ }

                            if (nview && nview.IsValid())
                                nview.InvokeRPC(ZNetView.Everybody, "RPC_MarkDirty");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure is logged here, so no exception leaves the postfix.
                    ZLog.LogError($"[WardStatusPatch] Exception in postfix: {e}");
                }
            }
        }
    }
