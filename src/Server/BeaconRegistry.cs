namespace Seamarks.Beacon.Server;

using System;
using System.Collections.Generic;
using Vintagestory.API.MathTools;

/// <summary>
/// Server-side source of truth for all beacons, keyed by block position; at most one beacon per
/// position.
/// </summary>
public sealed class BeaconRegistry
{
    private readonly Dictionary<BlockPos, BeaconInfo> beacons = new();

    public IReadOnlyDictionary<BlockPos, BeaconInfo> All => this.beacons;

    // Every change is reported via Upsert/Remove so the registry
    // stays a pure dictionary of current state (no diffing at this layer).
    public event Action<BeaconInfo>? BeaconAddedOrChanged;
    public event Action<BlockPos>? BeaconRemoved;

    public void Upsert(BeaconInfo info)
    {
        // Overwrites any beacon already at this position, so re-adding the same position is an
        // update, not a duplicate.
        this.beacons[info.Pos] = info;
        // Raised for both new and changed beacons; listeners cannot tell which.
        this.BeaconAddedOrChanged?.Invoke(info);
    }

    public void Remove(BlockPos pos)
    {
        // The event fires only if something was actually removed, so removing an unknown position
        // is silent.
        if (this.beacons.Remove(pos))
        {
            this.BeaconRemoved?.Invoke(pos);
        }
    }

    public bool TryGet(BlockPos pos, out BeaconInfo info) => this.beacons.TryGetValue(pos, out info!);
}
