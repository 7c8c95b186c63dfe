/*
 * This class also persists the registry. On save-game load it replays the stored snapshot through
 * Upsert, and every later change rewrites the whole snapshot under one save-data key. Registry
 * changes skip the movement throttle and reach each tracked player at once. Per-player state lives
 * in TrackedPlayer, which is created when a player starts playing and dropped on disconnect. The
 * periodic check runs every 2000 ms.
 */
namespace Seamarks.Beacon.Server;

using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

// Owns a BeaconRegistry and synchronizes it to each connected client.
// Tracks each player's eye position and currently-visible beacon set; on each
// (throttled) tick, recomputes the set and diffs it against what the client
// already knows — new beacons are sent as add packets, beacons that have
// left the combined range get a remove packet. Re-checks are throttled with a
// movement threshold so stationary (or barely-moving) players are skipped.
public sealed class BeaconServer : IDisposable
{
    private readonly ICoreServerAPI sapi;
    private readonly IServerNetworkChannel channel;
    private readonly BeaconRegistry registry = new();
    /// <summary>
    /// Keyed by PlayerUID, so a rejoin replaces the earlier entry and resets its visible set.
    /// </summary>
    private readonly Dictionary<string, TrackedPlayer> trackedPlayers = new();
    /// <summary>
    /// Measured in blocks of eye movement since the last recompute.
    /// </summary>
    private const double RecheckMoveThreshold = 16.0;
    private const string SaveDataKey = "seamarks:beaconregistry";

    public BeaconRegistry Registry => this.registry;

    public BeaconServer(ICoreServerAPI sapi)
    {
        this.sapi = sapi;
        this.channel = sapi.Network.GetChannel(SeamarksModSystem.ChannelName);

        sapi.Event.PlayerNowPlaying += this.OnPlayerNowPlaying;
        sapi.Event.PlayerDisconnect += this.OnPlayerDisconnect;
        this.registry.BeaconAddedOrChanged += this.NotifyBeaconChanged;
        this.registry.BeaconRemoved += this.NotifyBeaconRemoved;
        sapi.Event.SaveGameLoaded += this.OnSaveGameLoaded;

        sapi.Event.RegisterGameTickListener(this.OnTick, 2000);
    }

    private void OnSaveGameLoaded()
    {
        // When nothing is stored yet, the empty packet yields no beacons.
        var persisted = this.sapi.WorldManager.SaveGame.GetData<BeaconFullSyncPacket>(
            SaveDataKey, new BeaconFullSyncPacket());
        foreach (var packet in persisted.Beacons)
        {
            // Each Upsert raises the change event, so loading N beacons rewrites the snapshot N
            // times and checks every tracked player for each one.
            this.registry.Upsert(packet.ToBeaconInfo());
        }
    }

    private void PersistSnapshot()
    {
        // The snapshot holds every registered beacon, not just the visible ones.
        var packet = new BeaconFullSyncPacket
        {
            Beacons = this.registry.All.Values.Select(BeaconAddPacket.From).ToArray(),
        };
        this.sapi.WorldManager.SaveGame.StoreData(SaveDataKey, packet);
    }

    private void OnPlayerNowPlaying(IServerPlayer player)
    {
        var tracked = new TrackedPlayer { Player = player };
        this.trackedPlayers[player.PlayerUID] = tracked;

        // Tuning is sent before the beacon sync.
        this.channel.SendPacket(BeaconTuningPacket.FromCurrent(), player);

        // Without an entity, the visible set is empty. The full sync below is still sent, which
        // clears the client's registry.
        var eyePos = player.Entity?.Pos.XYZ.Add(player.Entity.LocalEyePos);
        var visible = eyePos != null ? this.ComputeVisibleSet(eyePos) : new HashSet<BlockPos>();

        var initialSync = new BeaconFullSyncPacket
        {
            Beacons = visible
                .Select(p => this.registry.TryGet(p, out var info) ? info : null)
                .Where(info => info != null)
                .Select(info => BeaconAddPacket.From(info!))
                .ToArray(),
        };
        this.channel.SendPacket(initialSync, player);

        // LastCheckedEyePos stays null, so the first tick always recomputes for this player.
        foreach (var pos in visible)
        {
            tracked.VisibleBeacons.Add(pos);
        }
    }

    private void OnPlayerDisconnect(IServerPlayer player)
    {
        this.trackedPlayers.Remove(player.PlayerUID);
    }

    private HashSet<BlockPos> ComputeVisibleSet(Vec3d eyePos)
    {
        // In-game hours, used for the burning check of every beacon.
        var nowHours = this.sapi.World.Calendar.TotalHours;
        var visible = new HashSet<BlockPos>();
        foreach (var info in this.registry.All.Values)
        {
            if (this.IsVisible(info, eyePos, nowHours))
            {
                visible.Add(info.Pos);
            }
        }
        return visible;
    }

    // Server-side counterpart of the renderer's range math (BeaconBlipRenderer.FadeNearMaxRange),
    // so "not drawn" and "not synced" agree.
    private bool IsVisible(BeaconInfo info, Vec3d eyePos, double nowHours)
    {
        // A beacon that is not burning counts as invisible at any distance.
        if (!info.IsBurning(nowHours)) return false;

        // Altitude is measured from sea level. For example, eye Y 150 with sea level 110 gives 40.
        var playerAltitude = (float)eyePos.Y - this.sapi.World.SeaLevel;
        var maxRange = BeaconVisibility.MaxRange(info, this.sapi.World.SeaLevel, playerAltitude);
        // This is a straight-line distance from the block position to the eye.
        return info.Pos.DistanceTo(eyePos) <= maxRange;
    }

    private void OnTick(float dt)
    {
        foreach (var tracked in this.trackedPlayers.Values)
        {
            this.UpdateVisibleSetForPlayer(tracked);
        }
    }

    private void UpdateVisibleSetForPlayer(TrackedPlayer tracked)
    {
        var player = tracked.Player;
        var eyePos = player.Entity?.Pos.XYZ.Add(player.Entity.LocalEyePos);
        if (eyePos == null) return;

        // Example: after moving 10 blocks the player is skipped, and after 20 blocks the visible
        // set is recomputed and the new point stored.
        if (tracked.LastCheckedEyePos != null
            && tracked.LastCheckedEyePos.DistanceTo(eyePos) < RecheckMoveThreshold)
        {
            return; // hasn't moved far enough since last recompute to matter
        }
        // A clone keeps the stored reference point independent of the freshly computed vector.
        tracked.LastCheckedEyePos = eyePos.Clone();

        var nowVisible = this.ComputeVisibleSet(eyePos);

        // Both differences are materialized before VisibleBeacons is changed, so mutating the set
        // below does not disturb them.
        var toAdd = nowVisible.Where(p => !tracked.VisibleBeacons.Contains(p)).ToArray();
        var toRemove = tracked.VisibleBeacons.Where(p => !nowVisible.Contains(p)).ToArray();
        if (toAdd.Length == 0 && toRemove.Length == 0) return;

        // Each addition goes out as its own packet, while removals below are batched into one.
        foreach (var pos in toAdd)
        {
            if (this.registry.TryGet(pos, out var info))
            {
                this.channel.SendPacket(BeaconAddPacket.From(info), player);
            }
            tracked.VisibleBeacons.Add(pos);
        }
        if (toRemove.Length > 0)
        {
            this.channel.SendPacket(new BeaconRemovePacket
            {
                Positions = toRemove.Select(BeaconPosRef.From).ToArray(),
            }, player);
            foreach (var pos in toRemove)
            {
                tracked.VisibleBeacons.Remove(pos);
            }
        }
    }

    public void NotifyBeaconChanged(BeaconInfo info)
    {
        // The snapshot is written before any player is notified, once for each change.
        this.PersistSnapshot();
        var nowHours = this.sapi.World.Calendar.TotalHours;
        foreach (var tracked in this.trackedPlayers.Values)
        {
            var eyePos = tracked.Player.Entity?.Pos.XYZ.Add(tracked.Player.Entity.LocalEyePos);
            if (eyePos == null) continue;

            // A visible beacon is re-sent even if the client already knows it, so changed info
            // replaces the client's entry through its upsert.
            var nowVisible = this.IsVisible(info, eyePos, nowHours);
            if (nowVisible)
            {
                this.channel.SendPacket(BeaconAddPacket.From(info), tracked.Player);
                tracked.VisibleBeacons.Add(info.Pos);
            }
            else if (tracked.VisibleBeacons.Remove(info.Pos))
            {
                // A remove is sent only to players that had this beacon in their tracked set.
                this.channel.SendPacket(new BeaconRemovePacket
                {
                    Positions = new[] { BeaconPosRef.From(info.Pos) },
                }, tracked.Player);
            }
        }
    }

    public void NotifyBeaconRemoved(BlockPos pos)
    {
        this.PersistSnapshot();
        foreach (var tracked in this.trackedPlayers.Values)
        {
            // Only players who were tracking the position receive a remove.
            if (tracked.VisibleBeacons.Remove(pos))
            {
                this.channel.SendPacket(new BeaconRemovePacket
                {
                    Positions = new[] { BeaconPosRef.From(pos) },
                }, tracked.Player);
            }
        }
    }

    public void Dispose()
    {
        this.sapi.Event.PlayerNowPlaying -= this.OnPlayerNowPlaying;
        this.sapi.Event.PlayerDisconnect -= this.OnPlayerDisconnect;
        this.registry.BeaconAddedOrChanged -= this.NotifyBeaconChanged;
        this.registry.BeaconRemoved -= this.NotifyBeaconRemoved;
        this.sapi.Event.SaveGameLoaded -= this.OnSaveGameLoaded;
    }

    /// <summary>
    /// Server-side record of what one client has been sent.
    /// </summary>
    private sealed class TrackedPlayer
    {
        public required IServerPlayer Player { get; init; }
        /// <summary>
        /// Null until the first recompute, which forces that recompute to run.
        /// </summary>
        public Vec3d? LastCheckedEyePos;
        public readonly HashSet<BlockPos> VisibleBeacons = new();
    }
}
