/*
 * Mirrors the server-sent beacon set, keyed by block position and changed only by network
 * messages. An add upserts one entry, a remove drops the listed positions, a full sync replaces
 * the whole map, and tuning rewrites the shared archetype values.
 */
namespace Seamarks.Beacon.Client;

using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

public sealed class BeaconClientRegistry
{
    private readonly Dictionary<BlockPos, BeaconInfo> beacons = new();

    public IReadOnlyDictionary<BlockPos, BeaconInfo> All => this.beacons;

    public BeaconClientRegistry(ICoreClientAPI capi)
    {
        var channel = capi.Network.GetChannel(SeamarksModSystem.ChannelName);

        channel.SetMessageHandler<BeaconAddPacket>(this.OnAdd);
        channel.SetMessageHandler<BeaconRemovePacket>(this.OnRemove);
        channel.SetMessageHandler<BeaconFullSyncPacket>(this.OnFullSync);
        channel.SetMessageHandler<BeaconTuningPacket>(this.OnTuning);
    }

    /// <summary>
    /// Tuning leaves the stored beacon entries untouched.
    /// </summary>
    private void OnTuning(BeaconTuningPacket packet) => packet.ApplyToArchetypes();

    private void OnAdd(BeaconAddPacket packet)
    {
        var info = packet.ToBeaconInfo();
        // The indexer overwrites, so a repeated add for the same position replaces the old info.
        this.beacons[info.Pos] = info;
    }

    private void OnRemove(BeaconRemovePacket packet)
    {
        foreach (var pos in packet.Positions)
        {
            // Positions that are not present are ignored.
            this.beacons.Remove(pos.ToBlockPos());
        }
    }

    private void OnFullSync(BeaconFullSyncPacket packet)
    {
        // Clearing first makes beacons absent from the snapshot disappear, including when an empty
        // snapshot arrives.
        this.beacons.Clear();
        foreach (var addPacket in packet.Beacons)
        {
            var info = addPacket.ToBeaconInfo();
            this.beacons[info.Pos] = info;
        }
    }
}
